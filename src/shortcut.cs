/*
 * Resolves a Windows shortcut file to the path it points at, using the Shell link COM object. The
 * object is created, loaded from the file through IPersistFile and then asked for its path with
 * IShellLinkW.GetPath. A missing file or any COM failure gives null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TellaLio
{
    public static class Shortcut
    {
        // อ่าน .lnk ( ShellLink ) ด้วย COM
        public static string Target(string lnk)
        {
            // Checking the file first avoids creating the COM object for a path that does not
            // exist.
            if (!System.IO.File.Exists(lnk)) return null;
            object oLink = null;
            try
            {
                oLink = new ShellLinkCo();
                ((System.Runtime.InteropServices.ComTypes.IPersistFile)oLink).Load(lnk, 0);
                // A link with no file path leaves the buffer empty and returns "", which callers
                // reject through IsNullOrEmpty.
                StringBuilder sb = new StringBuilder(1024);
                ((IShellLinkW)oLink).GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                return sb.ToString();
            }
            catch { return null; }
            finally { if (oLink != null) Marshal.ReleaseComObject(oLink); }
        }
    }

    // The Windows Shell's link object; Mono has no COM, so creating it throws there.
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    internal class ShellLinkCo { }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLinkW
    {
        /// <summary>
        /// GetPath is the first method after IUnknown, which is why it can be the only one
        /// declared; any added member must keep the interface's method order.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, int fFlags);
    }
}
