/*
 * Stand-in for IIS's Microsoft.Web.Administration (ServerManager), with only the members the
 * project calls. As IIS keeps its sites in applicationHost.config, this keeps sites, bindings,
 * their state and the server-level configuration sections in one XML file: the path in the
 * environment variable IIS_STANDIN_CONFIG, else the appSettings key of that name in the running
 * program's config, else applicationHost.xml in the current directory. As IIS does, a site's own
 * sections are in web.config in the physicalPath of its "/" application's "/" virtual directory.
 * The files are read when first needed by a ServerManager and written by CommitChanges;
 * Site.Start and Site.Stop write the site's state at once, as IIS changes a site's state without
 * a commit.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4,
    }

    public class ServerManager : IDisposable
    {
        private readonly string path;
        internal readonly XDocument Document;
        private readonly Dictionary<string, XDocument> webConfigs = new Dictionary<string, XDocument>();

        public ServerManager()
        {
            path = Environment.GetEnvironmentVariable("IIS_STANDIN_CONFIG");
            if (string.IsNullOrEmpty(path))
                path = ConfigurationManager.AppSettings["IIS_STANDIN_CONFIG"];
            if (string.IsNullOrEmpty(path))
                path = "applicationHost.xml";
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
                throw new FileNotFoundException("The IIS configuration file " + path + " does not exist.", path);
            Document = XDocument.Load(path);
            Sites = new SiteCollection(this, Child(Child(Document.Root, "system.applicationHost"), "sites"));
        }

        public SiteCollection Sites { get; }

        /// <summary>
        /// The site's configuration: the server-level sections at the top of the file merged with
        /// those in the site's web.config.
        /// </summary>
        public Configuration GetWebConfiguration(string siteName)
        {
            return new Configuration(this, siteName);
        }

        public void CommitChanges()
        {
            Document.Save(path);
            foreach (KeyValuePair<string, XDocument> webConfig in webConfigs)
                webConfig.Value.Save(webConfig.Key);
        }

        /// <summary>
        /// The site's web.config as this ServerManager holds it: read from the physical path of the
        /// site's root virtual directory, or an empty configuration when there is no file yet.
        /// </summary>
        internal XDocument WebConfig(string siteName)
        {
            string file = Path.GetFullPath(Path.Combine(Sites[siteName].Applications["/"].VirtualDirectories["/"].PhysicalPath, "web.config"));
            XDocument document;
            if (!webConfigs.TryGetValue(file, out document))
            {
                document = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
                webConfigs.Add(file, document);
            }
            return document;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Records a site's new state in memory and in the file, leaving other uncommitted changes
        /// out of the file.
        /// </summary>
        internal void WriteState(XElement site, ObjectState state)
        {
            site.SetAttributeValue("state", state.ToString());
            XDocument onDisk = XDocument.Load(path);
            XElement stored = Child(Child(onDisk.Root, "system.applicationHost"), "sites").Elements("site")
                .FirstOrDefault(s => (string)s.Attribute("name") == (string)site.Attribute("name"));
            if (stored == null)
                return;
            stored.SetAttributeValue("state", state.ToString());
            onDisk.Save(path);
        }

        /// <summary>
        /// The first child element with this name, added when there is none.
        /// </summary>
        internal static XElement Child(XElement parent, string name)
        {
            XElement child = parent.Element(name);
            if (child == null)
            {
                child = new XElement(name);
                parent.Add(child);
            }
            return child;
        }
    }
}
