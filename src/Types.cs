/*
 * Supporting types for a Windows Forms tool: a rounded-panel control, a small message record,
 * settings read from environment variables, a table of per-user folders and registry keys, and
 * display names for step keys used in the log. Paths.Make reads Env.Box to choose between sandbox
 * folders and the real profile folders.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;

namespace TellaLio
{
public class LogHost : Surface
{
  protected override void OnPaint(PaintEventArgs e)
  {
    Graphics g = Prep(e);
    // Insetting by half a pixel and shrinking by 1.5 keeps the 1-pixel outline inside the control,
    // so its right and bottom edges are not clipped.
    RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
    // The fill is drawn before the stroke so the outline stays visible on top.
    Theme.FillRR(g, Theme.Panel, r, Theme.Px(12));
    Theme.StrokeRR(g, Theme.Line, r, Theme.Px(12), 1f);
  }
}

/// <summary>
/// Kind labels the message and A to C carry optional text; the shorter constructors set the fields
/// they don't take to null.
/// </summary>
public class Msg
{ public string Kind, A, B, C; public Msg(string kind, string a, string b, string c) { Kind = kind; A = a; B = b; C = c; }
  public Msg(string kind, string a, string b) : this(kind, a, b, null) { }
  public Msg(string kind, string a) : this(kind, a, null, null) { } }

public static class Env
{
  public static string Get(string k) { return Environment.GetEnvironmentVariable(k); }
  /// <summary>
  /// True in dry-run mode or when a non-empty sandbox is set; for example, TELLALIO_SANDBOX set and
  /// TELLALIO_DRYRUN unset still gives true.
  /// </summary>
  public static bool Test { get { return Dry || !String.IsNullOrEmpty(Box); } }
  public static bool IsAdmin()
  { try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); } catch { return false; } }
  public static string LogFile = Path.Combine(Path.GetTempPath(), "tellalio_log.txt");
  /// <summary>
  /// These are read once when the class is first used, and only the exact value "1" turns on
  /// dry-run mode.
  /// </summary>
  public static bool Dry = Environment.GetEnvironmentVariable("TELLALIO_DRYRUN") == "1";
  public static string Box = Environment.GetEnvironmentVariable("TELLALIO_SANDBOX");
}

// ---------------------------------------------------------------------------
// Redirectable path table: with TELLALIO_SANDBOX set every per-user root
// resolves inside the sandbox instead of the real profile. The normal table
// is the OS's own folder providers.
// ---------------------------------------------------------------------------
public class Paths
{
  public string Local, Roam, Docs, Desk, Start, PF, PF86, RegCfx, RegLayers;
  public static Paths Make()
  {
    Paths p = new Paths();
    // An empty TELLALIO_SANDBOX is treated as unset, matching the check in Env.Test.
    if (!String.IsNullOrEmpty(Env.Box))
    {
      string b = Env.Box;
      // With a sandbox root of C:\sb, Local becomes C:\sb\Local and Roam becomes C:\sb\Roaming.
      p.Local = Path.Combine(b, "Local"); p.Roam = Path.Combine(b, "Roaming"); p.Docs = Path.Combine(b, "Documents");
      p.Desk = Path.Combine(b, "Desktop"); p.PF = Path.Combine(b, "ProgramFiles"); p.PF86 = Path.Combine(b, "ProgramFilesX86");
      p.RegCfx = @"Software\TellaLioSandbox\CitizenFX"; p.RegLayers = @"Software\TellaLioSandbox\Layers";
    }
    else
    {
      p.Local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      p.Roam = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      p.Docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      p.Desk = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
      p.PF = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
      p.PF86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
      p.RegCfx = @"Software\CitizenFX"; p.RegLayers = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
    }
    // Start is built from Roam after either branch, so it moves into the sandbox along with it.
    p.Start = Path.Combine(p.Roam, @"Microsoft\Windows\Start Menu\Programs");
    return p;
  }
}

// step key -> display name for the log
public static class Names
{
  /// <summary>
  /// An unknown key is returned unchanged, so a log line always has a label; a null key makes the
  /// dictionary lookup throw.
  /// </summary>
  public static string Of(string k) { string s; return Step.TryGetValue(k, out s) ? s : k; }
  public static readonly Dictionary<string, string> Step = new Dictionary<string, string>
  { { "CloseAll", "ปิด FiveM / Steam / Rockstar" }, { "CloseFiveM", "ปิด FiveM" }, { "CloseRockstar", "ปิด Rockstar" },
    { "OpenSteam", "เปิด Steam" }, { "ChannelLatest", "ตั้ง Update Channel = Latest" }, { "ChannelRelease", "ตั้ง Update Channel = Release" },
    { "UninstallRockstar", "ถอนติดตั้ง Rockstar" }, { "Time", "ตั้งเวลาไทย" }, { "Dns", "ล้าง DNS" }, { "FixRunAs", "เอา Run as admin ออก" },
    { "WipeFiveM", "ล้าง FiveM" }, { "WipeRockstar", "ล้าง Rockstar" }, { "InstallRockstar", "ลง Rockstar Launcher" }, { "InstallFiveM", "ลง FiveM" } };
}
}
