using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

namespace AlbeLix.Internet
{
    /// <summary>
    /// Opening, downloading and checking addresses.
    /// </summary>
    public static class InternetTools
    {
        /// <summary>
        /// Domains of throwaway mailboxes.
        /// </summary>
        private static readonly string[] SpamDomains = { "mailinator.com", "trashmail.com", "wegwerfmail.de", "spam.la", "guerrillamail.com" };

        /// <summary>
        /// Opens the url with the program the system has for it; a failure is ignored.
        /// </summary>
        public static void OpenURL(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The text behind the url, or null when it can't be downloaded.
        /// </summary>
        public static string DownloadURL(string url)
        {
            try
            {
                using (var webClient = new WebClientGzip())
                {
                    return webClient.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsEmailValidRegex(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[a-zA-Z]{2,}$");
        }

        /// <summary>
        /// True for an address at a throwaway mailbox domain.
        /// </summary>
        public static bool IsEmailSpam(string email)
        {
            var at = email == null ? -1 : email.LastIndexOf('@');
            return at >= 0 && Array.IndexOf(SpamDomains, email.Substring(at + 1).Trim().ToLowerInvariant()) >= 0;
        }

        /// <summary>
        /// True when the url answers within timeoutMs; outside quietMode a failure is written to the trace.
        /// </summary>
        public static bool IsReachable(string url, int timeoutMs, bool quietMode = true)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = timeoutMs;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (!quietMode)
                    Trace.WriteLine("Not reachable: " + url + " " + ex.Message);
                return false;
            }
        }
    }
}
