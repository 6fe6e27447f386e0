using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace JB.Modules.Update
{
    /// <summary>
    /// One release announced by an update feed. The feed is a plain XML file:
    /// <code>
    /// &lt;Updates&gt;
    ///   &lt;Update&gt;
    ///     &lt;ProductName&gt;telriNo&lt;/ProductName&gt;
    ///     &lt;Edition&gt;Client&lt;/Edition&gt;
    ///     &lt;Version&gt;2.1.0.0&lt;/Version&gt;
    ///     &lt;ReleaseDate&gt;2026-11-30&lt;/ReleaseDate&gt;
    ///     &lt;DownloadUrl&gt;https://host/telriNo-2.1.0.0.msi&lt;/DownloadUrl&gt;
    ///   &lt;/Update&gt;
    /// &lt;/Updates&gt;
    /// </code>
    /// It may list several products, editions and versions; the release date is in ISO form (yyyy-MM-dd).
    /// </summary>
    public class UpdateInfo
    {
        public string ProductName { get; set; }
        public string Edition { get; set; }
        public Version Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public Uri DownloadUrl { get; set; }

        /// <summary>
        /// Reads all releases of a feed.
        /// </summary>
        public static List<UpdateInfo> ReadFeed(string xml)
        {
            XmlDocument document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                document.Load(reader);

            List<UpdateInfo> releases = new List<UpdateInfo>();
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Update"))
            {
                releases.Add(new UpdateInfo
                {
                    ProductName = Text(element, "ProductName"),
                    Edition = Text(element, "Edition"),
                    Version = new Version(Text(element, "Version")),
                    ReleaseDate = DateTime.Parse(Text(element, "ReleaseDate"), CultureInfo.InvariantCulture),
                    DownloadUrl = new Uri(Text(element, "DownloadUrl"))
                });
            }
            return releases;
        }

        private static string Text(XmlElement element, string name)
        {
            XmlNode node = element.SelectSingleNode(name);
            if (node == null)
                throw new FormatException(string.Format("The update feed lacks <{0}>.", name));
            return node.InnerText.Trim();
        }
    }
}
