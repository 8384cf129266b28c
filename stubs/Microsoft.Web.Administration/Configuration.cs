/*
 * Stand-in for IIS's Microsoft.Web.Administration configuration objects. A section path such as
 * "system.webServer/staticContent" names elements under the root of the stand-in's XML file (see
 * ServerManager.cs) for the server level, and under the root of the site's web.config for the
 * site. A site's collection lists the server-level entries (inherited) and then the site's own
 * (locally stored); added entries go to the site's web.config.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class Configuration
    {
        private readonly ServerManager manager;
        private readonly string siteName;

        internal Configuration(ServerManager manager, string siteName)
        {
            this.manager = manager;
            this.siteName = siteName;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(manager.Document.Root, manager.WebConfig(siteName).Root, sectionPath.Split('/'));
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement root;
        private readonly XElement siteRoot;
        private readonly string[] path;

        internal ConfigurationSection(XElement root, XElement siteRoot, string[] path)
        {
            this.root = root;
            this.siteRoot = siteRoot;
            this.path = path;
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(this);
        }

        /// <summary>
        /// The section's element at the server level, or null when the file has none.
        /// </summary>
        internal XElement ServerElement()
        {
            XElement element = root;
            foreach (string name in path)
                element = element == null ? null : element.Element(name);
            return element;
        }

        /// <summary>
        /// The section's element in the site's web.config, or null; create adds the missing
        /// elements.
        /// </summary>
        internal XElement SiteElement(bool create)
        {
            XElement element = siteRoot;
            foreach (string name in path)
            {
                if (element.Element(name) == null && !create)
                    return null;
                element = ServerManager.Child(element, name);
            }
            return element;
        }
    }

    public class ConfigurationElementCollection : IEnumerable<ConfigurationElement>
    {
        private readonly ConfigurationSection section;

        internal ConfigurationElementCollection(ConfigurationSection section)
        {
            this.section = section;
        }

        /// <summary>
        /// A new element with this name, not yet in the collection.
        /// </summary>
        public ConfigurationElement CreateElement(string elementName)
        {
            return new ConfigurationElement(new XElement(elementName), true);
        }

        public void Add(ConfigurationElement element)
        {
            section.SiteElement(true).Add(element.Element);
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            List<ConfigurationElement> elements = new List<ConfigurationElement>();
            XElement server = section.ServerElement();
            if (server != null)
                elements.AddRange(server.Elements().Select(e => new ConfigurationElement(e, false)));
            XElement site = section.SiteElement(false);
            if (site != null)
                elements.AddRange(site.Elements().Select(e => new ConfigurationElement(e, true)));
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement Element;

        internal ConfigurationElement(XElement element, bool isLocallyStored)
        {
            Element = element;
            IsLocallyStored = isLocallyStored;
            Attributes = new ConfigurationAttributeCollection(element);
        }

        public object this[string attributeName]
        {
            get { return (string)Element.Attribute(attributeName); }
            set { Element.SetAttributeValue(attributeName, value); }
        }

        /// <summary>
        /// The element's attributes in the order the file gives them.
        /// </summary>
        public ConfigurationAttributeCollection Attributes { get; }

        /// <summary>
        /// True for the site's own entries, false for those inherited from the server level.
        /// </summary>
        public bool IsLocallyStored { get; }
    }

    public class ConfigurationAttributeCollection
    {
        private readonly XElement element;

        internal ConfigurationAttributeCollection(XElement element)
        {
            this.element = element;
        }

        public ConfigurationAttribute this[int index]
        {
            get { return new ConfigurationAttribute(element.Attributes().ElementAt(index)); }
        }
    }

    public class ConfigurationAttribute
    {
        private readonly XAttribute attribute;

        internal ConfigurationAttribute(XAttribute attribute)
        {
            this.attribute = attribute;
        }

        public object Value
        {
            get { return attribute.Value; }
        }
    }
}
