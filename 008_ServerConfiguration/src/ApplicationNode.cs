using System;
using System.Collections.Generic;

namespace ServerConfiguration
{
    /// <summary>
    /// The applications of a site as a tree of their path segments: "/a/b" is the node "b" under
    /// the node "a". A node that no application ends on has no physical path.
    /// </summary>
    public class ApplicationNode
    {
        public Dictionary<string, ApplicationNode> _nodes = new Dictionary<string, ApplicationNode>(StringComparer.OrdinalIgnoreCase);

        public string PhysicalPath { get; set; }

        public void AddPath(string path, string physicalPath)
        {
            ApplicationNode node = this;
            foreach (string segment in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ApplicationNode child;
                if (!node._nodes.TryGetValue(segment, out child))
                    node._nodes.Add(segment, child = new ApplicationNode());
                node = child;
            }
            node.PhysicalPath = physicalPath;
        }
    }
}
