/*
 * Holds a published view (its definition, its results and the CLR type of its response) and stores
 * it as a .view file in a folder named after the cube. Save writes the file with
 * DataContractSerializer. Load reads it back by hand, using XPath and XmlSerializer to find the
 * Results and ViewDefn elements in the root's namespace. SetPackageStream and GetRow form a
 * separate pull reader over a streamed response: SetPackageStream resets the reader, and each
 * later GetRow call reads records until it can return one row. Delete and a relative Save build
 * the file name from ViewDefn.CubeName and ViewDefn.GetMethodName, so they need ViewDefn set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace ESObjects
{
    [DataContract]
    [KnownType(typeof(ESView))]
    public class ESPublishedView : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESViewDefn ViewDefn { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESResponse Results { get; set; }

        /// <summary>
        /// Has no DataMember, so Save does not write it. GetTitleNames reads it.
        /// </summary>
        public Type ResponseType { get; set; }

        /// <summary>
        /// The name a SQL query gives the view as its table: its method name.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public string Id
        {
            get { return ViewDefn == null ? null : ViewDefn.GetMethodName(); }
        }

        /// <summary>
        /// The reader over the current package, or null when none is set. ReadPackageRecord treats
        /// null as an ended package, so GetRow then returns null.
        /// </summary>
        private StreamReader _package;
        /// <summary>
        /// Stays false until the record ending in "Rows":[ has been read. Only SetPackageStream
        /// resets it, so each new package needs its own SetPackageStream call.
        /// </summary>
        private bool _packageRowsStarted;

        /// <summary>
        /// Hands the view the stream of its response as the web service streams it: the part
        /// before the rows, each row, then the rest, one record each, ended by a carriage return.
        /// GetRow reads it.
        /// </summary>
        public void SetPackageStream(Stream stream)
        {
            // StreamReader defaults to UTF-8 and detects a byte order mark.
            _package = stream == null ? null : new StreamReader(stream);
            _packageRowsStarted = false;
        }

        public Stream GetPackageStream()
        {
            // Returns the reader's base stream, which is the stream passed to SetPackageStream.
            // The reader may already have buffered bytes past the last row GetRow returned.
            return _package == null ? null : _package.BaseStream;
        }

        /// <summary>
        /// The next row of the package as JSON, "]}" once the rows are done, or null when the
        /// package ends. A response that is an error instead of rows throws its message.
        /// </summary>
        public string GetRow()
        {
            string record;
            while ((record = ReadPackageRecord()) != null)
            {
                // The first record is the part before the rows. After trailing whitespace is
                // trimmed it must end with "Rows":[ for rows to follow.
                if (!_packageRowsStarted)
                {
                    if (!record.TrimEnd().EndsWith("\"Rows\":["))
                    {
                        // Any other first record is read as a JSON ESResponse that carries an
                        // error, and a generic message stands in when it has none. Text that isn't
                        // valid JSON makes the deserializer throw instead.
                        var response = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<ESResponse>(record);
                        throw new Exception(response?.ErrorInfo?.Message ?? "The view returned no rows.");
                    }
                    _packageRowsStarted = true;
                    continue;
                }
                // Trim also drops a '\n' left from a "\r\n" separator, since ReadPackageRecord
                // splits on '\r' only.
                record = record.Trim();
                // Any text after the "]" in this record is dropped, and "]}" is returned in its
                // place.
                if (record.StartsWith("]"))
                    return "]}";
                // Empty records are skipped. Leading commas are stripped, so ",{"A":1}" gives
                // {"A":1}.
                if (record.Length > 0)
                    return record.TrimStart(',');
            }
            // Reached only when the package has no more records.
            return null;
        }

        /// <summary>
        /// Reads one record a character at a time, up to but not including the next '\r'. Two
        /// separators in a row give an empty string. Null means the stream ended with nothing read,
        /// so a last record with no '\r' after it is still returned.
        /// </summary>
        private string ReadPackageRecord()
        {
            if (_package == null)
                return null;
            var record = new StringBuilder();
            int c;
            while ((c = _package.Read()) != -1 && c != '\r')
                record.Append((char)c);
            return c == -1 && record.Length == 0 ? null : record.ToString();
        }

        /// <summary>
        /// Removes path/CubeName/methodname.view when it exists. For example, path "views", cube
        /// "Sales" and method "Plan" give views\Sales\Plan.view. An empty path, a missing cube
        /// folder or a missing file changes nothing.
        /// </summary>
        public void Delete(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            string cubeDirPath = Path.Combine(path, ViewDefn.CubeName);
            if (!Directory.Exists(cubeDirPath))
                return;

            string fullPath = Path.Combine(cubeDirPath, ViewDefn.GetMethodName() + ".view");
            if (File.Exists(fullPath))
                File.Delete(fullPath);
        }

        public void Save(string path)
        {
            Save(path, false);
        }

        /// <summary>
        /// When isAbsolutePath is set, path is the file itself and no folder is created. Otherwise
        /// the layout from Delete is used, and the cube folder is created if needed.
        /// FileMode.Create replaces an existing file.
        /// </summary>
        public void Save(string path, bool isAbsolutePath)
        {
            if (string.IsNullOrEmpty(path))
                return;

            string fullPath = path;
            if (!isAbsolutePath)
            {
                string cubeDirPath = Path.Combine(path, ViewDefn.CubeName);
                if (!Directory.Exists(cubeDirPath))
                    Directory.CreateDirectory(cubeDirPath);

                fullPath = Path.Combine(cubeDirPath, ViewDefn.GetMethodName() + ".view");
            }
            using (FileStream writer = new FileStream(fullPath, FileMode.Create))
            {
                // Only data members are written, so ResponseType and the package stream are not
                // saved.
                DataContractSerializer ser = new DataContractSerializer(typeof(ESPublishedView));
                ser.WriteObject(writer, this);
            }
        }

        /// <summary>
        /// Returns null for an empty path or a missing file. Otherwise it returns a view whose
        /// Results is always a new ESResponse, with Results.Results and ViewDefn left null when
        /// their elements are absent. Any failure, including a parse error, is rethrown as a plain
        /// Exception carrying the path and the inner message.
        /// </summary>
        public static ESPublishedView Load(string path)
        {
            ESPublishedView publishedView = null;

            if (string.IsNullOrEmpty(path))
                return publishedView;

            if (!File.Exists(path))
                return publishedView;

            try
            {
                using (var reader = new StreamReader(path))
                {
                    var xmlDocument = XDocument.Parse(reader.ReadToEnd());

                    if (xmlDocument.Root != null)
                    {
                        XmlSerializer Xser = null;
                        XmlNamespaceManager xmlnsManager = null;
                        string nodePath = "";
                        string ns = "";
                        publishedView = new ESPublishedView();
                        publishedView.Results = new ESResponse();
                        // DataContractSerializer writes elements in the contract namespace. When
                        // the root has a namespace, it is bound to the prefix "ns" for the XPath
                        // queries below.
                        var defaultNameSpace = xmlDocument.Root.Name.Namespace;

                        if ((defaultNameSpace != null) && !string.IsNullOrEmpty(defaultNameSpace.NamespaceName))
                        {
                            ns = defaultNameSpace.NamespaceName;
                            xmlnsManager = new XmlNamespaceManager(new NameTable());
                            xmlnsManager.AddNamespace("ns", ns);
                            nodePath = "ns:Results";
                        }
                        else
                            nodePath = "Results";

                        var xResults = xmlDocument.Root.XPathSelectElement(nodePath, xmlnsManager);
                        if (xResults != null)
                        {
                            // The view sits one level further down, in a Results element inside
                            // the outer Results, which mirrors ESResponse's own Results member.
                            xResults = xResults.XPathSelectElement(nodePath, xmlnsManager);
                            // Each element is read by the XmlSerializer that
                            // XmlSerializerCache.Get returns for the type, the element name and
                            // the namespace taken from the file.
                            Xser = RenneNia.XmlSerializerCache.Get(typeof(ESView), "Results", null, ns);
                            publishedView.Results.Results = (ESView)Xser.Deserialize(xResults.CreateReader());
                        }

                        if (!string.IsNullOrEmpty(ns))
                            nodePath = "ns:ViewDefn";
                        else
                            nodePath = "ViewDefn";

                        var xViewDefn = xmlDocument.Root.XPathSelectElement(nodePath, xmlnsManager);

                        if (xViewDefn != null)
                        {
                            Xser = RenneNia.XmlSerializerCache.Get(typeof(ESViewDefn), "ViewDefn", null, ns);
                            publishedView.ViewDefn = (ESViewDefn)Xser.Deserialize(xViewDefn.CreateReader());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading published view from path '{path}'. Error: {ex.Message}");
            }

            return publishedView;
        }

        /// <summary>
        /// Uses reflection to list the public property names of the type of
        /// ResponseType.Results.TitleDimensions. For example, a TitleDimensions type with
        /// properties Year and Region gives Year and Region. The list is empty when ResponseType or
        /// either property is missing.
        /// </summary>
        public List<string> GetTitleNames()
        {
            List<string> newTitleNames = new List<string>();

            if (ResponseType != null)
            {
                var resultsProp = ResponseType.GetProperty("Results");
                if (resultsProp != null)
                {
                    var titleDimsProp = resultsProp.PropertyType.GetProperty("TitleDimensions");
                    if (titleDimsProp != null)
                    {
                        var namedTitleDimProps = titleDimsProp.PropertyType.GetProperties();
                        foreach (var namedTitleProp in namedTitleDimProps)
                            newTitleNames.Add(namedTitleProp.Name);
                    }
                }
            }

            return newTitleNames;
        }
    }
}
