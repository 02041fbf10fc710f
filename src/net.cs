/*
 * Sends HTTP HEAD requests with HttpWebRequest and reduces each outcome to one value: Head returns
 * the status code, and ServerTime returns the server's Date header as UTC. Both handle an error
 * response carried by a WebException like a normal response, so a 404 or a 500 still gives a code
 * or a date. Only a failure with no response gives -1 or null, and neither method throws.
 */
using System;
using System.Net;

namespace TellaLio
{
    public static class Net
    {
        // HEAD แล้วคืนสถานะ; <=0 = ต่อไม่ได้/หมดเวลา (ต่อผ่าน = status ต่ำกว่า 500)
        public static int Head(string url, int timeout)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = timeout;
                // Redirects are followed, so the returned code belongs to the final response.
                req.AllowAutoRedirect = true;
                req.UserAgent = "GalraNexFix/1.0";
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    return (int)res.StatusCode;
            }
            catch (WebException ex)
            {
                HttpWebResponse r = ex.Response as HttpWebResponse;
                // Non-success statuses arrive here with a response attached. Its code is returned
                // and the response is closed so the connection is released. With no response, as
                // on a DNS failure or time-out, the result is -1.
                if (r != null) { int s = (int)r.StatusCode; r.Close(); return s; }
                return -1;
            }
            catch { return -1; }
        }

        // วันที่ของเซิร์ฟเวอร์ (UTC) จาก HTTP 'Date' header (ไม่ต้องใช้ NTP)
        public static DateTime? ServerTime(string url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                // The eight-second timeout is fixed, unlike Head, which takes its timeout from the
                // caller.
                req.Timeout = 8000;
                req.UserAgent = "GalraNexFix/1.0";
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    string d = res.Headers["Date"];
                    if (d != null)
                    {
                        DateTime dt;
                        // AssumeUniversal together with AdjustToUniversal keeps the parsed GMT
                        // header in UTC, so RunAll can subtract it directly from DateTime.UtcNow.
                        if (DateTime.TryParse(d, System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out dt))
                            return dt;
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse r = ex.Response as HttpWebResponse;
                if (r != null)
                {
                    string d = r.Headers["Date"];
                    r.Close();
                    if (d != null)
                    {
                        DateTime dt;
                        if (DateTime.TryParse(d, System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out dt))
                            return dt;
                    }
                }
            }
            catch { }
            // Reached when there is no Date header, the header cannot be parsed or the request
            // fails with no response.
            return null;
        }
    }
}
