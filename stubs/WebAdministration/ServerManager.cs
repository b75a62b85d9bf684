// Stand-in for IIS's management library (Microsoft.Web.Administration). IIS is a host and is not
// rebuilt: this keeps the sites, applications, virtual directories, bindings, application pools
// and configuration sections that the configuration tool reads and changes in one XML file, laid
// out as IIS's applicationHost.config is. The environment variable IIS_APPLICATIONHOST names the
// file (default: applicationHost.xml beside this assembly). Starting and stopping only record the
// state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public enum StartMode
    {
        OnDemand,
        AlwaysRunning
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem,
        LocalService,
        NetworkService,
        SpecificUser,
        ApplicationPoolIdentity
    }

    public enum AuthenticationLogonMethod
    {
        Interactive,
        Batch,
        Network,
        ClearText
    }

    /// <summary>Reads an enum attribute, or its default when absent.</summary>
    internal static class Attr
    {
        internal static T Enum<T>(XElement element, string name, T missing) where T : struct
        {
            T value;
            return System.Enum.TryParse((string)element.Attribute(name), out value) ? value : missing;
        }
    }

    public class ConfigurationAttribute
    {
        private readonly XElement _element;

        internal ConfigurationAttribute(XElement element, string name)
        {
            _element = element;
            Name = name;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return (string)_element.Attribute(Name); }
            set { ConfigurationElement.Set(_element, Name, value); }
        }
    }

    /// <summary>An element of the configuration: its attributes, and its children as a collection.</summary>
    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; private set; }

        public string ElementTagName
        {
            get { return Element.Name.LocalName; }
        }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        public IList<ConfigurationAttribute> Attributes
        {
            get { return Element.Attributes().Select(a => new ConfigurationAttribute(Element, a.Name.LocalName)).ToList(); }
        }

        /// <summary>
        /// Gives the stored text, or null when the attribute is absent. The real library returns
        /// values typed by its schema, such as bool or long, and the schema default for an absent
        /// attribute.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            return (string)Element.Attribute(attributeName);
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Set(Element, attributeName, value);
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }

        /// <summary>
        /// Any attribute name is accepted and written as text: bools as "true" or "false", other
        /// values in the invariant culture. The real library checks names and values against its
        /// schema and throws for ones it does not recognize.
        /// </summary>
        internal static void Set(XElement element, string name, object value)
        {
            string text = value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            element.SetAttributeValue(name, text);
        }

        internal XElement Child(string name)
        {
            XElement child = Element.Element(name);
            if (child == null)
                Element.Add(child = new XElement(name));
            return child;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }
    }

    /// <summary>The child elements of an element.</summary>
    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement parent) : base(parent)
        {
        }

        /// <summary>A new element of the collection's kind; Add puts it in.</summary>
        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public ConfigurationElement Add(ConfigurationElement element)
        {
            Element.Add(element.Element);
            return element;
        }

        /// <summary>
        /// Every child element counts as an item, whatever its tag, and enumeration walks a list
        /// copied at this moment. The real collection holds only its item elements.
        /// </summary>
        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            return Element.Elements().Select(e => new ConfigurationElement(e)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        /// <summary>The section at a path such as "system.applicationHost/sites", made when missing.</summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            return Section(_root, sectionPath);
        }

        /// <summary>The section as set for one site or application ("Site/app"), in its location element.</summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement location = _root.Elements("location").FirstOrDefault(l => String.Equals((string)l.Attribute("path"), locationPath, StringComparison.OrdinalIgnoreCase));
            if (location == null)
                _root.Add(location = new XElement("location", new XAttribute("path", locationPath)));
            return Section(location, sectionPath);
        }

        private static ConfigurationSection Section(XElement root, string sectionPath)
        {
            XElement element = root;
            foreach (string name in sectionPath.Split('/'))
            {
                XElement child = element.Element(name);
                if (child == null)
                    element.Add(child = new XElement(name));
                element = child;
            }
            return new ConfigurationSection(element);
        }
    }

    public class ServerManager : IDisposable
    {
        private readonly string _path;
        private readonly XDocument _document;

        public ServerManager()
        {
            _path = ConfigurationPath;
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
        }

        public static string ConfigurationPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST");
                return String.IsNullOrEmpty(path) ? Path.Combine(Path.GetDirectoryName(typeof(ServerManager).Assembly.Location), "applicationHost.xml") : path;
            }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_document.Root);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(GetApplicationHostConfiguration().GetSection("system.applicationHost/sites").Element); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools").Element); }
        }

        /// <summary>
        /// Rewrites the whole file on every call, so calling it again on the same manager saves
        /// again. The real ServerManager makes its configuration read only after the first commit
        /// and throws on further changes.
        /// </summary>
        public void CommitChanges()
        {
            _document.Save(_path);
        }

        /// <summary>
        /// Releases nothing here. Edits that were not committed live only in this object's document
        /// and are lost with it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        public long Id
        {
            get { return (long?)Element.Attribute("id") ?? 0; }
            set { Element.SetAttributeValue("id", value); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Child("bindings")); }
        }

        public ApplicationDefaults ApplicationDefaults
        {
            get { return new ApplicationDefaults(Child("applicationDefaults")); }
        }

        public ObjectState State
        {
            get { return StateOf(Element); }
        }

        public ObjectState Start()
        {
            Element.SetAttributeValue("state", ObjectState.Started);
            return State;
        }

        public ObjectState Stop()
        {
            Element.SetAttributeValue("state", ObjectState.Stopped);
            return State;
        }

        /// <summary>
        /// A site or pool with no recorded or parsable state counts as Started. The real library
        /// asks the running server for the state.
        /// </summary>
        internal static ObjectState StateOf(XElement element)
        {
            ObjectState state;
            return Enum.TryParse((string)element.Attribute("state"), out state) ? state : ObjectState.Started;
        }
    }

    public class ApplicationDefaults : ConfigurationElement
    {
        internal ApplicationDefaults(XElement element) : base(element)
        {
        }

        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool"); }
            set { Element.SetAttributeValue("applicationPool", value); }
        }
    }

    /// <summary>The child elements of one tag, as objects, with the name or path that finds one.</summary>
    public abstract class ElementCollection<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string _tag;
        private readonly Func<XElement, T> _make;
        private readonly Func<T, string> _key;

        internal ElementCollection(XElement parent, string tag, Func<XElement, T> make, Func<T, string> key)
        {
            Parent = parent;
            _tag = tag;
            _make = make;
            _key = key;
        }

        internal XElement Parent { get; private set; }

        private IEnumerable<T> All
        {
            get { return Parent.Elements(_tag).Select(_make); }
        }

        public int Count
        {
            get { return All.Count(); }
        }

        public T this[int index]
        {
            get { return All.ElementAt(index); }
        }

        public T this[string key]
        {
            get { return All.FirstOrDefault(e => String.Equals(_key(e), key, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        /// <summary>A new element of the collection, put in with its attributes.</summary>
        internal T AddElement(params XAttribute[] attributes)
        {
            var element = new XElement(_tag, attributes);
            Parent.Add(element);
            return _make(element);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return All.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site", e => new Site(e), s => s.Name)
        {
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            long id = this.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
            Site site = AddElement(new XAttribute("name", name), new XAttribute("id", id));
            site.Applications.Add("/", physicalPath);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            return site;
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
            set { Element.SetAttributeValue("path", value); }
        }

        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool"); }
            set { Element.SetAttributeValue("applicationPool", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", e => new Application(e), a => a.Path)
        {
        }

        public Application Add(string path, string physicalPath)
        {
            Application application = AddElement(new XAttribute("path", path));
            application.VirtualDirectories.Add("/", physicalPath);
            return application;
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
            set { Element.SetAttributeValue("path", value); }
        }

        public string PhysicalPath
        {
            get { return (string)Element.Attribute("physicalPath"); }
            set { Element.SetAttributeValue("physicalPath", value); }
        }

        public AuthenticationLogonMethod LogonMethod
        {
            get { return Attr.Enum(Element, "logonMethod", AuthenticationLogonMethod.ClearText); }
            set { Element.SetAttributeValue("logonMethod", value); }
        }
    }

    public class VirtualDirectoryCollection : ElementCollection<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement application) : base(application, "virtualDirectory", e => new VirtualDirectory(e), v => v.Path)
        {
        }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            return AddElement(new XAttribute("path", path), new XAttribute("physicalPath", physicalPath ?? ""));
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
            set { Element.SetAttributeValue("protocol", value); }
        }

        /// <summary>"address:port:host", e.g. "*:80:" or "127.0.0.1:8080:www.example".</summary>
        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
            set { Element.SetAttributeValue("bindingInformation", value); }
        }

        public string Host
        {
            get { return Part(2); }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                IPAddress address;
                int port;
                if (!IPAddress.TryParse(Part(0), out address))
                    address = IPAddress.Any;
                return int.TryParse(Part(1), out port) ? new IPEndPoint(address, port) : null;
            }
        }

        private string Part(int index)
        {
            string[] parts = (BindingInformation ?? "").Split(':');
            return index < parts.Length ? parts[index] : "";
        }
    }

    public class BindingCollection : ElementCollection<Binding>
    {
        internal BindingCollection(XElement bindings) : base(bindings, "binding", e => new Binding(e), b => b.BindingInformation)
        {
        }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            return AddElement(new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation));
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        public string ManagedRuntimeVersion
        {
            get { return (string)Element.Attribute("managedRuntimeVersion") ?? ""; }
            set { Element.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return Attr.Enum(Element, "managedPipelineMode", ManagedPipelineMode.Integrated); }
            set { Element.SetAttributeValue("managedPipelineMode", value); }
        }

        public StartMode StartMode
        {
            get { return Attr.Enum(Element, "startMode", StartMode.OnDemand); }
            set { Element.SetAttributeValue("startMode", value); }
        }

        public ProcessModel ProcessModel
        {
            get { return new ProcessModel(Child("processModel")); }
        }

        /// <summary>Takes the pool out of the configuration; CommitChanges saves it.</summary>
        public void Delete()
        {
            Element.Remove();
        }

        public ObjectState State
        {
            get { return Site.StateOf(Element); }
        }

        public ObjectState Start()
        {
            Element.SetAttributeValue("state", ObjectState.Started);
            return State;
        }

        public ObjectState Stop()
        {
            Element.SetAttributeValue("state", ObjectState.Stopped);
            return State;
        }
    }

    public class ProcessModel : ConfigurationElement
    {
        internal ProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get { return Attr.Enum(Element, "identityType", ProcessModelIdentityType.ApplicationPoolIdentity); }
            set { Element.SetAttributeValue("identityType", value); }
        }
    }

    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add", e => new ApplicationPool(e), p => p.Name)
        {
        }
    }
}
