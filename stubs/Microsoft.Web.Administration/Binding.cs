/*
 * Stand-in for IIS's Microsoft.Web.Administration bindings: the <binding protocol="..."
 * bindingInformation="ip:port:host" certificateHash="hex" certificateStoreName="..."> elements
 * of a site in the stand-in's XML file (see ServerManager.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly XElement element;

        internal BindingCollection(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Adds a copy of a binding, which may come from another site or ServerManager.
        /// </summary>
        public void Add(Binding binding)
        {
            element.Add(new XElement(binding.Element));
        }

        /// <summary>
        /// Adds an https binding using the certificate with this hash in the named store.
        /// </summary>
        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            XElement binding = new XElement("binding",
                new XAttribute("protocol", "https"),
                new XAttribute("bindingInformation", bindingInformation),
                new XAttribute("certificateHash", BitConverter.ToString(certificateHash).Replace("-", "")),
                new XAttribute("certificateStoreName", certificateStoreName));
            element.Add(binding);
            return new Binding(binding);
        }

        public void Remove(Binding binding)
        {
            if (binding.Element.Parent == element)
                binding.Element.Remove();
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return element.Elements("binding").Select(e => new Binding(e)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Binding
    {
        internal readonly XElement Element;

        internal Binding(XElement element)
        {
            Element = element;
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
            set { Element.SetAttributeValue("protocol", value); }
        }

        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
        }

        /// <summary>
        /// http and https bindings are "ip:port:host"; other protocols keep their own format.
        /// </summary>
        public bool IsIPPortHostBinding
        {
            get { return string.Equals(Protocol, "http", StringComparison.OrdinalIgnoreCase) || string.Equals(Protocol, "https", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The address and port of an ip:port:host binding ("*" is any address), or null.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                string information = BindingInformation;
                if (!IsIPPortHostBinding || information == null)
                    return null;
                int hostStart = information.LastIndexOf(':');
                int portStart = hostStart > 0 ? information.LastIndexOf(':', hostStart - 1) : -1;
                if (portStart < 0)
                    return null;
                string address = information.Substring(0, portStart).Trim('[', ']');
                IPAddress ip;
                int port;
                if (address == "*" || address == "")
                    ip = IPAddress.Any;
                else if (!IPAddress.TryParse(address, out ip))
                    return null;
                if (!int.TryParse(information.Substring(portStart + 1, hostStart - portStart - 1), out port) || port < 1 || port > 65535)
                    return null;
                return new IPEndPoint(ip, port);
            }
        }

        public byte[] CertificateHash
        {
            get
            {
                string hex = (string)Element.Attribute("certificateHash");
                if (string.IsNullOrEmpty(hex))
                    return null;
                byte[] hash = new byte[hex.Length / 2];
                for (int i = 0; i < hash.Length; i++)
                    hash[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                return hash;
            }
        }
    }
}
