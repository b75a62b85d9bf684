/*
 * Helpers for reading a row layout held in XML, built on a case-insensitive attribute lookup. A
 * row dimension's attribute or name is resolved by a fallback chain: the element itself, then the
 * same-named element in earlier sibling rows, then a row-options entry whose DimName matches. No
 * state is shared, so the methods can be called in any order. Two string helpers escape and decode
 * entities, and a recursive search finds a named element anywhere below a node.
 */
namespace RenneNia
{
	using System;
	using System.Xml;

	public static class XMLUtils
    {
        /// <summary>
        /// Returns null for a null node or a node with no attribute collection, such as a text
        /// node. Otherwise it tries three lookups in turn, each only if the one before found
        /// nothing.
        /// </summary>
        public static XmlAttribute XmlGetAttribute(XmlNode xmlNode, string attrName)
        {
            XmlAttribute attr = null;

            if (xmlNode == null)
            {
                return null;
            }

            if (xmlNode.Attributes == null)
            {
                return null;
            }

            attr = xmlNode.Attributes[attrName];
            if (attr == null)
            {
                // Second try: the same name in the node's own namespace, for attributes written
                // with a namespace.
                attr = xmlNode.Attributes[attrName, xmlNode.NamespaceURI];
            }
            if (attr == null)
            {
                // Last try: compare local names case-insensitively, so "dimname" matches an
                // attribute named "DimName".
                foreach(XmlAttribute a in xmlNode.Attributes)
                {
                    if (a.LocalName.ToLower() == attrName.ToLower())
                    {
                        return a;
                    }
                }
            }
            return attr;
        }

        /// <summary>
        /// Resolves in order: rowDimNode's own non-empty attribute, then earlier sibling rows, then
        /// the options entry for dimName. Returns "" if none gives a value. xmlRowSetNode is only
        /// checked against null, as a switch for the sibling search, and rowDimNode must then have
        /// a parent.
        /// </summary>
        public static string XmlGetRowDimensionAttributeValue(
                string dimName,
                string attrName,
                XmlNode rowDimNode,
                XmlNode xmlRowSetNode,
                XmlNode rowOptionsNode)
        {
            XmlAttribute attr;
            XmlNode prevSibling;

            attr = XmlGetAttribute(rowDimNode, attrName);
            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                return attr.Value;
            }

            if (xmlRowSetNode != null)
            {
                // Walks back through the rows before rowDimNode's parent, so a row inherits a
                // value from the nearest earlier row that sets it.
                for (prevSibling = rowDimNode.ParentNode.PreviousSibling;
                        prevSibling != null;
                        prevSibling = prevSibling.PreviousSibling)
                {
                    foreach (XmlNode rowDim in prevSibling.ChildNodes)
                    {
                        if (rowDimNode.LocalName.ToLower() == rowDim.LocalName.ToLower())
                        {
                            attr = XmlGetAttribute(rowDim, attrName);
                            if (attr != null && !String.IsNullOrEmpty(attr.Value))
                            {
                                return attr.Value;
                            }
                            // Only the first child with the same local name is checked in each
                            // row. If it has no value, the search moves on to the row before.
                            break;
                        }
                    }
                }
            }
            if (rowOptionsNode != null)
            {
                foreach (XmlNode rowOption in rowOptionsNode.ChildNodes)
                {
                    if (rowOption.Attributes == null)
                    {
                        continue;
                    }
                    // GetNamedItem matches the name exactly, in the option's namespace, unlike the
                    // case-insensitive XmlGetAttribute.
                    XmlAttribute rowDimAttr = (XmlAttribute)rowOption.Attributes.GetNamedItem("DimName", rowOption.NamespaceURI);
                    // Both names are lowercased and passed through TextUtils.CleanName before
                    // comparing, so the match ignores case.
                    if (rowDimAttr != null && TextUtils.CleanName(rowDimAttr.Value.ToLower())
                        == TextUtils.CleanName(dimName.ToLower()))
                    {
                        attr = (XmlAttribute)rowOption.Attributes.GetNamedItem(attrName, rowOption.NamespaceURI);
                        if (attr == null)
                        {
                            // The first matching option ends the search even if it lacks the
                            // attribute, and "" is returned.
                            break;
                        }
                        // An empty value is returned as it is here, whereas the earlier steps skip
                        // empty values.
                        return attr.Value;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Does the same as the last step of XmlGetRowDimensionAttributeValue, with no element or
        /// sibling lookup. It returns "" when rowOptionsNode is null, no option matches, or the
        /// first matching option lacks the attribute.
        /// </summary>
        public static string XmlGetRowOption(
                string dimName,
                string option,
                XmlNode rowOptionsNode)
        {
            if (rowOptionsNode != null)
            {
                foreach (XmlNode rowOption in rowOptionsNode.ChildNodes)
                {
                    XmlAttribute rowDimAttr = (XmlAttribute)rowOption.Attributes.GetNamedItem("DimName", rowOption.NamespaceURI);
                    if (rowDimAttr != null && TextUtils.CleanName(rowDimAttr.Value.ToLower())
                        == TextUtils.CleanName(dimName.ToLower()))
                    {
                        XmlAttribute attr = (XmlAttribute)rowOption.Attributes.GetNamedItem(option, rowOption.NamespaceURI);
                        if (attr == null)
                        {
                            break;
                        }
                        return attr.Value;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the same element-then-earlier-rows chain for DimName. If none is found, the
        /// element's own local name is used, so a bare &lt;Region&gt; element gives "Region".
        /// </summary>
        public static string XmlGetDimensionNameFromElement(
            XmlNode rowDimNode,
            XmlNode xmlRowSetNode)
        {
            XmlAttribute attr;
            XmlNode prevSibling;

            attr = XmlGetAttribute(rowDimNode, "DimName");
            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                return attr.Value;
            }

            if (xmlRowSetNode != null)
            {
                for (prevSibling = rowDimNode.ParentNode.PreviousSibling;
                        prevSibling != null;
                        prevSibling = prevSibling.PreviousSibling)
                {
                    foreach (XmlNode rowDim in prevSibling.ChildNodes)
                    {
                        if (rowDimNode.LocalName.ToLower() == rowDim.LocalName.ToLower())
                        {
                            attr = XmlGetAttribute(rowDim, "DimName");
                            if (attr != null && !String.IsNullOrEmpty(attr.Value))
                            {
                                return attr.Value;
                            }
                            break;
                        }
                    }
                }
            }
            return rowDimNode.LocalName;
        }

        public static string GetLegalXMLString(string str)
        {
            // Escapes text that may already be partly escaped, so it is not escaped twice. First
            // "&amp;" is collapsed to "&", and then every "&" is escaped again. For example, "a
            // &amp; b & c" becomes "a &amp; b &amp; c". "&lt;" and "&gt;" are decoded to "<" and
            // ">", and only the exact pair "<>" is escaped back. A lone "<" or ">" stays raw.
            return str.Replace("&amp;", "&").Replace("&", "&amp;").
                Replace("&lt;", "<").Replace("&gt;", ">").
                Replace("<>", "&lt;&gt;");
        }

        public static string XmlDecode(string str)
        {
            // "&amp;" is decoded first, so "&amp;lt;" becomes "<" and not "&lt;".
            return str.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">");
        }

        /// <summary>
        /// Searches depth-first, testing the node itself before its children, so the first match in
        /// document order is returned. Names match case-insensitively, and only element children
        /// are searched. Returns null for a null node or when no match is found.
        /// </summary>
        public static XmlNode FindChildRecursive(
            XmlNode xmlNode,
            string localName)
        {
            if (xmlNode == null)
            {
                return null;
            }
            if (xmlNode.LocalName.ToLower() == localName.ToLower())
            {
                return xmlNode;
            }
            foreach(XmlNode child in xmlNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    if (child.LocalName.ToLower() == localName.ToLower())
                    {
                        return child;
                    }
                    else
                    {
                        XmlNode found = FindChildRecursive(child, localName);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }                
            }
            return null;
        }
    }
}
