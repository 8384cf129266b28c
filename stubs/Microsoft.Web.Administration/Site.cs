/*
 * Stand-in for IIS's Microsoft.Web.Administration site objects: the <site> elements under
 * system.applicationHost/sites in the stand-in's XML file (see ServerManager.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> sites;

        internal SiteCollection(ServerManager manager, XElement element)
        {
            sites = element.Elements("site").Select(e => new Site(manager, e)).ToList();
        }

        /// <summary>
        /// The site with this name, ignoring case as IIS does, or null.
        /// </summary>
        public Site this[string name]
        {
            get { return sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return sites.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Site
    {
        private readonly ServerManager manager;
        private readonly XElement element;

        internal Site(ServerManager manager, XElement element)
        {
            this.manager = manager;
            this.element = element;
            Bindings = new BindingCollection(ServerManager.Child(element, "bindings"));
            ApplicationDefaults = new ApplicationDefaults(ServerManager.Child(element, "applicationDefaults"));
            Applications = new ApplicationCollection(element);
        }

        public string Name
        {
            get { return (string)element.Attribute("name"); }
        }

        /// <summary>
        /// The state attribute; without one the site is in the state IIS leaves it in at boot:
        /// Started when it starts automatically, else Stopped.
        /// </summary>
        public ObjectState State
        {
            get
            {
                ObjectState state;
                if (Enum.TryParse((string)element.Attribute("state"), out state))
                    return state;
                return ServerAutoStart ? ObjectState.Started : ObjectState.Stopped;
            }
        }

        public bool ServerAutoStart
        {
            get { return (string)element.Attribute("serverAutoStart") != "false"; }
            set { element.SetAttributeValue("serverAutoStart", value ? "true" : "false"); }
        }

        public BindingCollection Bindings { get; }

        public ApplicationDefaults ApplicationDefaults { get; }

        public ApplicationCollection Applications { get; }

        public void Start()
        {
            manager.WriteState(element, ObjectState.Started);
        }

        public void Stop()
        {
            manager.WriteState(element, ObjectState.Stopped);
        }
    }

    public class ApplicationDefaults
    {
        private readonly XElement element;

        internal ApplicationDefaults(XElement element)
        {
            this.element = element;
        }

        public string EnabledProtocols
        {
            get { return (string)element.Attribute("enabledProtocols") ?? "http"; }
            set { element.SetAttributeValue("enabledProtocols", value); }
        }
    }

    /// <summary>
    /// The site's &lt;application path="..."&gt; elements; callers only look one up by path.
    /// </summary>
    public class ApplicationCollection
    {
        private readonly XElement site;

        internal ApplicationCollection(XElement site)
        {
            this.site = site;
        }

        public Application this[string path]
        {
            get
            {
                XElement application = site.Elements("application").FirstOrDefault(e => (string)e.Attribute("path") == path);
                return application == null ? null : new Application(application);
            }
        }
    }

    public class Application
    {
        internal Application(XElement element)
        {
            VirtualDirectories = new VirtualDirectoryCollection(element);
        }

        public VirtualDirectoryCollection VirtualDirectories { get; }
    }

    /// <summary>
    /// The application's &lt;virtualDirectory path="..." physicalPath="..."&gt; elements; callers
    /// only look one up by path.
    /// </summary>
    public class VirtualDirectoryCollection
    {
        private readonly XElement application;

        internal VirtualDirectoryCollection(XElement application)
        {
            this.application = application;
        }

        public VirtualDirectory this[string path]
        {
            get
            {
                XElement directory = application.Elements("virtualDirectory").FirstOrDefault(e => (string)e.Attribute("path") == path);
                return directory == null ? null : new VirtualDirectory(directory);
            }
        }
    }

    /// <summary>
    /// Callers read no member of a virtual directory; the stand-in finds a site's web.config
    /// through its physical path.
    /// </summary>
    public class VirtualDirectory
    {
        internal VirtualDirectory(XElement element)
        {
            PhysicalPath = (string)element.Attribute("physicalPath");
        }

        internal string PhysicalPath { get; }
    }
}
