using System;
using System.Globalization;
using System.Xml;
using AlbeLix.Internet;

namespace MalwareTerminator.Utils
{
    /// <summary>
    /// Reads the update information (UpdateInfo.xml) the update address serves.
    /// </summary>
    public static class UpdateInfo
    {
        /// <summary>
        /// True when UpdateInfo.xml names a LatestApplicationVersion above currentVersion, null when it
        /// can't be downloaded or read.
        /// </summary>
        public static bool? IsNewerVersionAvailable(string updateUrl, float currentVersion)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(InternetTools.DownloadURL(updateUrl));
                var latest = doc.GetElementsByTagName("LatestApplicationVersion");
                if (latest.Count < 1)
                    return null;
                return float.Parse(latest[0].InnerText, new CultureInfo("en-US").NumberFormat) > currentVersion;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
