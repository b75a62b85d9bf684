using System.Diagnostics.CodeAnalysis;

namespace ESDynamicWCFService.Core.Mapping
{
    /// <summary>
    /// Lets a property be addressed by position in a flattened reader as well as by name.
    /// </summary>
    internal interface IFlattenedPropertyIndex
    {
        /// <summary>
        /// Set the index to be used for Get in the flattened reader
        /// </summary>
        /// <param name="indexOf">Indexer to flattened property list</param>
        void SetPropertyIndex(int indexOf);
        /// <summary>
        /// Define the indexer of the property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        void SetPropertyName(string propertyName);
    }
}
