using System.Xml;
using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    public enum OutputFormat
    {
        /// <summary>
        /// Serialization format of responses; Json is the default value.
        /// </summary>
        Json, Xml,
        // Other names for the members above, as callers use them.
        JSON = Json, XML = Xml
    }
}
