/*
 * Stand-in for IIS's Microsoft.Web.Administration (ServerManager), with only the members the
 * project calls. As IIS keeps its sites in applicationHost.config, this keeps sites, bindings,
 * their state and each site's configuration sections in one XML file: the path in the
 * environment variable IIS_STANDIN_CONFIG, else the appSettings key of that name in the running
 * program's config, else applicationHost.xml in the current directory. The file is read when a
 * ServerManager is made and written by CommitChanges; Site.Start and Site.Stop write the site's
 * state at once, as IIS changes a site's state without a commit.
 */
using System;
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
        /// those under &lt;location path="siteName"&gt;.
        /// </summary>
        public Configuration GetWebConfiguration(string siteName)
        {
            return new Configuration(this, siteName);
        }

        public void CommitChanges()
        {
            Document.Save(path);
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
