// Stand-in for the Autoupdater.NET.Official library, which NuGet does not serve here.
// Only what CheckForUpdateService calls: Start fetches the update XML, compares its version with
// InstalledVersion and raises CheckForUpdateEvent with the result, or with Error set.
using System;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class Mandatory
    {
        public bool Value { get; set; }

        public string MinimumVersion { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public bool IsUpdateAvailable { get; set; }

        public string DownloadURL { get; set; }

        public Mandatory Mandatory { get; set; } = new Mandatory();
    }

    public static class AutoUpdater
    {
        public static Version InstalledVersion { get; set; }

        public static bool ReportErrors { get; set; }

        public static bool RunUpdateAsAdmin { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Reads &lt;item&gt; with &lt;version&gt;, &lt;url&gt; and
        /// &lt;mandatory minVersion="..."&gt;true|false&lt;/mandatory&gt;. Runs on the calling thread.
        /// </summary>
        public static void Start(string appCast)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                string xml;
                using (var client = new HttpClient())
                {
                    xml = client.GetStringAsync(appCast).GetAwaiter().GetResult();
                }
                var document = XDocument.Parse(xml);
                var item = document.Root.Name.LocalName == "item" ? document.Root : document.Root.Descendants("item").First();
                var version = new Version(item.Element("version").Value.Trim());
                var mandatory = item.Element("mandatory");
                args.DownloadURL = item.Element("url")?.Value.Trim();
                args.Mandatory.Value = mandatory != null && bool.Parse(mandatory.Value.Trim());
                args.Mandatory.MinimumVersion = mandatory?.Attribute("minVersion")?.Value;
                args.IsUpdateAvailable = InstalledVersion == null || version > InstalledVersion;
            }
            catch (Exception e)
            {
                args.Error = e;
            }
            CheckForUpdateEvent?.Invoke(args);
        }
    }
}
