/*
 * Keeps an XML configuration document in memory under a single Configuration root element, and
 * lets callers read and edit it through slash-separated paths such as "Devices/Camera". LoadConfig
 * reads a file, retrying until a time limit runs out, writes it straight back and remembers it as
 * the save target; every later edit stays in memory until SaveToFile writes it out. Path lookups
 * go through GetNode, which walks the segments with GetSubNode, matching a segment first against a
 * child's Name attribute and then as an XPath step. The SetNode overloads walk the same way but
 * create missing segments through SetSubNode, and the attribute helpers build on these two. Most
 * methods catch exceptions and report failure as false, null or an empty result rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace sriConfiger
{
    public class XMLHelper
    {
        /// <summary>
        /// Static, so one lock is shared by every instance; LoadConfig holds it for the whole load,
        /// including the retry sleeps, so loads on other instances wait behind it.
        /// </summary>
        private static readonly object thisLock = new object();

        /// <summary>
        /// The document all lookups and edits work on; LoadConfig replaces it with a new object
        /// each time it gets past the empty-path check.
        /// </summary>
        private XmlDocument mSystemConfigFile;
        /// <summary>
        /// Records the path most recently passed to LoadConfig; the save target is kept separately
        /// in mFilePathName.
        /// </summary>
        private string mConfigFilePathName = "";
        /// <summary>
        /// Target of SaveToFile(); it stays empty, so SaveToFile() returns false, until a load
        /// succeeds or a path is given to SaveToFile(string).
        /// </summary>
        private string mFilePathName = "";

        /// <summary>
        /// Builds the empty document at once, so nodes and attributes can be set and saved to a new
        /// file without loading one first.
        /// </summary>
        public XMLHelper()
        {
            OnInit();
        }

        /// <summary>
        /// Produces a document holding only an XML declaration and an empty Configuration element,
        /// the root that GetNode and SetNode expect.
        /// </summary>
        private bool OnInit()
        {
            mConfigFilePathName = "";
            mSystemConfigFile = new XmlDocument();
            XmlDocument doc = mSystemConfigFile;
            XmlNode node = mSystemConfigFile.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            doc.AppendChild(node);

            XmlNode configurationNode = mSystemConfigFile.CreateElement("Configuration");
            doc.AppendChild(configurationNode);
            return true;
        }

        /// <summary>
        /// Returns false for an empty path without touching the current document. With WaitTimeMs
        /// set to 1000, a file that cannot be read, for example because another process holds it,
        /// is retried about every 100 ms for roughly a second before false is returned.
        /// </summary>
        public bool LoadConfig(string configFilePathName = "", int WaitTimeMs = 0)
        {
            try
            {
                lock (thisLock)
                {
                    string filePathName = "";
                    if (configFilePathName == "")
                    {
                        return false;
                    }
                    mConfigFilePathName = configFilePathName;


                    filePathName = configFilePathName;

                    // The old document is dropped before the load is tried, so if loading fails
                    // the instance is left with an empty document and later path lookups return
                    // null.
                    mSystemConfigFile = new XmlDocument();
                    XmlDocument doc = mSystemConfigFile;
                    DateTime start = DateTime.Now;
                    while (true)
                    {
                        try
                        {
                            mSystemConfigFile.Load(filePathName);
                            break;
                        }
                        catch
                        {
                            // With WaitTimeMs at 0, a failure that takes no measurable time still
                            // leads to one 100 ms sleep and one more attempt, because elapsed time
                            // must exceed the limit before giving up.
                            if ((DateTime.Now - start).TotalMilliseconds > WaitTimeMs)
                            {
                                return false;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // An XPath run from the document node, so it finds the root only when the
                    // document element is named Configuration.
                    XmlNode configurationNode = mSystemConfigFile.SelectSingleNode("Configuration");
                    if (configurationNode == null)
                    {
                        configurationNode = mSystemConfigFile.CreateElement("Configuration");
                        doc.AppendChild(configurationNode);
                    }

                    // The file is written back at once, so a successful load also rewrites the
                    // file in this document's own formatting.
                    mSystemConfigFile.Save(filePathName);
                    // Set only after the load and write-back succeed, which is what makes
                    // SaveToFile() target the loaded file.
                    mFilePathName = filePathName;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        public string GetFilePathName()
        {
            return mFilePathName;
        }
        /// <summary>
        /// The new path is stored before the write is tried, so it stays the save target even when
        /// this save fails.
        /// </summary>
        public bool SaveToFile(string filePathName)
        {
            mFilePathName = filePathName;
            return SaveToFile();
        }
        public bool SaveToFile()
        {
            try
            {
                // Locks on the instance rather than on the static lock used by LoadConfig.
                lock (this)
                {
                    if (mFilePathName == "")
                    {
                        return false;
                    }

                    if (mSystemConfigFile == null)
                    {
                        return false;
                    }

                    mSystemConfigFile.Save(mFilePathName);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Exceptions are caught here as well, though GetNode already turns its own failures into
        /// null.
        /// </summary>
        public bool IsHasNode(string nodePathName)
        {
            try
            {
                if (GetNode(nodePathName) == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Counts every child except comments, so text children count too. For a node with three
        /// elements and one comment, ChildNodes.Count is 4 and subCount becomes 4 - 1 = 3.
        /// </summary>
        public bool GetSubNodeCount(string nodePathName, out int subCount)
        {
            subCount = 0;
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node == null)
                {
                    return false;
                }
                int count = 0;
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Name == "#comment")
                    {
                        count++;
                    }
                }
                subCount = node.ChildNodes.Count - count;

            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// index is zero-based over the non-comment children, the same order GetSubNodeParam and
        /// GetSubNodeKeyName use. An index past the end returns false with subName left empty.
        /// </summary>
        public bool GetSubNodeName(string paramPath, int index, out string subName)
        {
            subName = "";
            try
            {
                XmlNode node = GetNode(paramPath);
                if (node == null)
                {
                    return false;
                }
                int i = 0;
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Name == "#comment")
                    {
                        continue;
                    }
                    if (i == index)
                    {
                        subName = n.Name;
                        return true;
                    }
                    i++;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        public bool GetSubNodeParam(string paramPath, int index, string paramName, out string paramValue)
        {
            paramValue = "";
            try
            {
                XmlNode node = GetNode(paramPath);
                if (node == null)
                {
                    return false;
                }
                int i = 0;
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Name == "#comment")
                    {
                        continue;
                    }
                    if (i == index)
                    {
                        // If the indexed child is a text node, this cast throws and the catch
                        // returns false.
                        XmlElement element = (XmlElement)n;
                        if (element.HasAttribute(paramName))
                        {
                            paramValue = element.GetAttribute(paramName);
                            return true;
                        }
                        // An existing child that lacks the requested attribute also gives false,
                        // with paramValue left empty.
                        return false;
                    }
                    i++;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true for any existing child at that index; when the child has no Name attribute,
        /// subKeyName stays empty, so an empty name does not mean failure.
        /// </summary>
        public bool GetSubNodeKeyName(string paramPath, int index, out string subKeyName)
        {
            subKeyName = "";
            try
            {
                XmlNode node = GetNode(paramPath);
                if (node == null)
                {
                    return false;
                }
                int i = 0;
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Name == "#comment")
                    {
                        continue;
                    }
                    if (i == index)
                    {
                        XmlElement element = (XmlElement)n;
                        if (element.HasAttribute("Name"))
                        {
                            subKeyName = element.GetAttribute("Name");
                        }
                        return true;
                    }
                    i++;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns tag names in document order, repeats included, so a list of Camera elements
        /// gives "Camera" several times. A missing path gives an empty list rather than null,
        /// unlike GetAttributes.
        /// </summary>
        public List<string> GetSubNodeNames(string paramPath)
        {
            List<string> subItems = new List<string>();
            try
            {
                XmlNode node = GetNode(paramPath);
                if (node == null)
                {
                    return subItems;
                }
                foreach (XmlNode n in node.ChildNodes)
                {
                    string key = n.Name;
                    if (key == "#comment")
                    {
                        continue;
                    }
                    subItems.Add(key);
                }
                return subItems;
            }
            catch
            {
                return subItems;
            }
        }
        /// <summary>
        /// Resolves one path segment. A child whose Name attribute equals the segment wins over a
        /// tag match: under &lt;Configuration&gt;&lt;Device
        /// Name="Cam1"/&gt;&lt;Cam1/&gt;&lt;/Configuration&gt;, the segment "Cam1" returns the
        /// Device element.
        /// </summary>
        public XmlNode GetSubNode(XmlNode parentNode, string nodeName)
        {
            try
            {
                if (parentNode == null)
                {
                    return null;
                }
                if (nodeName == "")
                {
                    return null;
                }
                XmlNode nd = null;
                foreach (XmlNode n in parentNode.ChildNodes)
                {
                    XmlElement element = n as XmlElement;
                    if (element != null && element.HasAttribute("Name"))
                    {
                        if (element.GetAttribute("Name") == nodeName)
                        {
                            return n;
                        }
                    }
                }

                // Fallback: the segment is run as an XPath expression relative to the parent, so
                // "Camera" selects the first Camera child. An expression that is not valid XPath
                // throws and is turned into null.
                if (nd == null)
                {
                    try
                    {
                        nd = parentNode.SelectSingleNode(nodeName);
                    }
                    catch
                    {
                        nd = null;
                    }
                }
                return nd;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Unlike the two-argument overload, a child must match both the tag and the Name
        /// attribute, and there is no XPath fallback. A child without a Name attribute never
        /// matches, even when name is empty.
        /// </summary>
        public XmlNode GetSubNode(XmlNode parentNode, string nodeName, string name)
        {
            try
            {
                if (parentNode == null)
                {
                    return null;
                }
                if (nodeName == "")
                {
                    return null;
                }
                foreach (XmlNode n in parentNode.ChildNodes)
                {
                    if (n.Name != nodeName)
                    {
                        continue;
                    }
                    XmlElement element = (XmlElement)n;
                    if (element.HasAttribute("Name"))
                    {
                        if (element.GetAttribute("Name") == name)
                        {
                            return n;
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Always appends a new element and does not check for an existing child of the same name.
        /// A nodeName that is not a valid XML name makes CreateElement throw, which gives null.
        /// </summary>
        public XmlNode SetSubNode(XmlNode parentNode, string nodeName)
        {
            try
            {
                if (mSystemConfigFile == null)
                {
                    return null;
                }
                if (parentNode == null)
                {
                    return null;
                }
                if (nodeName == "")
                {
                    return null;
                }
                XmlNode node = mSystemConfigFile?.CreateElement(nodeName);
                if (node == null)
                {
                    return null;
                }
                // Throws, and so gives null, if parentNode belongs to a different XmlDocument,
                // because the new element is created by this instance's document.
                parentNode.AppendChild(node);
                return node;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Creates the tag-plus-Name pair that the three-argument GetSubNode looks for, and the
        /// Name value also lets the two-argument GetSubNode find the element by name later.
        /// </summary>
        public XmlNode SetSubNode(XmlNode parentNode, string nodeName, string name)
        {
            try
            {
                if (mSystemConfigFile == null)
                {
                    return null;
                }
                if (parentNode == null)
                {
                    return null;
                }
                if (nodeName == "")
                {
                    return null;
                }
                XmlNode node = mSystemConfigFile?.CreateElement(nodeName);
                if (node == null)
                {
                    return null;
                }
                parentNode.AppendChild(node);
                XmlElement element = (XmlElement)node;
                element.SetAttribute("Name", name);
                return node;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// For a one-segment path the parent path is "", which GetNode resolves to the
        /// Configuration root.
        /// </summary>
        public XmlNode GetParentNode(string nodePathName)
        {
            try
            {
                string parentPath = GetParentPath(nodePathName);
                return GetNode(parentPath);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Empty segments are dropped before joining, so "A/B/C" gives "A/B", "/A//B/" gives "A",
        /// and any single-segment path gives "".
        /// </summary>
        public string GetParentPath(string nodePathName)
        {
            if (nodePathName == null)
            {
                return "";
            }
            if (nodePathName == "")
            {
                return "";
            }
            string[] nodePath = nodePathName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (nodePath == null)
            {
                return "";
            }

            if (nodePath.Length <= 1)
            {
                return "";
            }
            string parentPath = nodePath[0];
            for (int i = 1; i < nodePath.Length - 1; i++)
            {
                parentPath = parentPath + "/" + nodePath[i];
            }
            return parentPath;
        }
        /// <summary>
        /// Returns the last non-empty segment, so "A/B/" gives "B"; a path made only of slashes
        /// gives "".
        /// </summary>
        public string GetNameByPath(string nodePathName)
        {
            if (nodePathName == null)
            {
                return "";
            }
            if (nodePathName == "")
            {
                return "";
            }
            string[] nodePath = nodePathName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (nodePath == null)
            {
                return "";
            }

            if (nodePath.Length == 0)
            {
                return "";
            }
            return nodePath[nodePath.Length - 1];
        }
        /// <summary>
        /// A null or empty path returns the root, but "/" splits into no segments, so the loop
        /// never runs and null is returned instead.
        /// </summary>
        public XmlNode GetNode(string nodePathName)
        {
            if (mSystemConfigFile == null)
            {
                return null;
            }
            try
            {
                XmlNode rootNode = mSystemConfigFile.SelectSingleNode("Configuration");
                if (rootNode == null)
                {
                    return null;
                }
                if (nodePathName == "")
                {
                    return rootNode;
                }
                // This check has to come before the Split, which cannot be called on null.
                if (nodePathName == null)
                {
                    return rootNode;
                }
                string[] nodePath = nodePathName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (nodePath == null)
                {
                    return null;
                }
                int nodePathLen = nodePath.Length;
                XmlNode parentNode = rootNode;
                XmlNode nd = null;

                // Each segment is resolved under the node found for the previous one; the first
                // segment that cannot be found ends the walk with null.
                for (int i = 0; i < nodePathLen; i++)
                {
                    nd = GetSubNode(parentNode, nodePath[i]);
                    if (nd == null)
                    {
                        return null;
                    }
                    parentNode = nd;
                }
                return nd;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// A call with one argument binds to this overload, not the one with an optional name,
        /// because C# prefers the candidate that needs no default arguments.
        /// </summary>
        public XmlNode SetNode(string nodePathName)
        {
            if (mSystemConfigFile == null)
            {
                return null;
            }
            try
            {
                if (nodePathName == null)
                {
                    return null;
                }
                if (nodePathName == "")
                {
                    return null;
                }
                XmlNode rootNode = null;
                try
                {
                    rootNode = mSystemConfigFile.SelectSingleNode("Configuration");
                    if (rootNode == null)
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
                string[] nodePath = nodePathName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (nodePath == null)
                {
                    return null;
                }
                int nodePathLen = nodePath.Length;
                XmlNode parentNode = rootNode;
                XmlNode nd = null;

                for (int i = 0; i < nodePathLen; i++)
                {
                    nd = GetSubNode(parentNode, nodePath[i]);
                    if (nd == null)
                    {
                        // Missing segments are created as plain elements named after the segment.
                        // If a later segment cannot be created, the elements already added stay in
                        // the document.
                        nd = SetSubNode(parentNode, nodePath[i]);
                    }
                    if (nd == null)
                    {
                        return null;
                    }
                    parentNode = nd;
                }
                return nd;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Intermediate segments are found or created as in SetNode(string), but the last one must
        /// match both tag and Name. For example, SetNode("Devices/Camera", "Cam1") on an empty root
        /// gives &lt;Devices&gt;&lt;Camera Name="Cam1"/&gt;&lt;/Devices&gt;.
        /// </summary>
        public XmlNode SetNode(string nodePathName, string name = "")
        {
            if (mSystemConfigFile == null)
            {
                return null;
            }
            try
            {
                if (nodePathName == null)
                {
                    return null;
                }
                if (nodePathName == "")
                {
                    return null;
                }
                XmlNode rootNode = null;
                try
                {
                    rootNode = mSystemConfigFile.SelectSingleNode("Configuration");
                    if (rootNode == null)
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
                string[] nodePath = nodePathName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (nodePath == null)
                {
                    return null;
                }
                int nodePathLen = nodePath.Length;
                XmlNode parentNode = rootNode;
                XmlNode nd = null;

                for (int i = 0; i < nodePathLen - 1; i++)
                {
                    nd = GetSubNode(parentNode, nodePath[i]);
                    if (nd == null)
                    {
                        nd = SetSubNode(parentNode, nodePath[i]);
                    }
                    if (nd == null)
                    {
                        return null;
                    }
                    parentNode = nd;
                }
                // A one-segment path skips the loop, so this lookup runs directly under the root.
                nd = GetSubNode(parentNode, nodePath[nodePathLen - 1],name);
                if (nd == null)
                {
                    nd = SetSubNode(parentNode, nodePath[nodePathLen - 1],name);
                }
                return nd;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reports true when the path does not exist, so deleting twice succeeds both times. A null
        /// or empty path resolves to the root, whose parent is the document, so the Configuration
        /// element itself is removed.
        /// </summary>
        public bool DelNode(string nodePathName)
        {
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node == null)
                {
                    return true;
                }
                XmlNode parent = node.ParentNode;
                if (parent == null)
                {
                    return true;
                }
                parent.RemoveChild(node);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The new element takes the last segment of the destination path as its tag, not as a Name
        /// attribute. It is appended beside any existing node of that name, and the destination's
        /// parent path must already exist.
        /// </summary>
        public bool CopyNode(string nodePathNameSrc, string nodePathNameDst)
        {
            if (mSystemConfigFile == null)
            {
                return false;
            }
            try
            {
                XmlNode srcNode = GetNode(nodePathNameSrc);
                if (srcNode == null)
                {
                    return false;
                }
                XmlNode dstParent = GetParentNode(nodePathNameDst);
                if (dstParent == null)
                {
                    return false;
                }
                string dstNodeName = GetNameByPath(nodePathNameDst);
                if (dstNodeName == "")
                {
                    return false;
                }
                XmlNode newDstNode = mSystemConfigFile.CreateElement(dstNodeName);
                XmlElement srcElement = (XmlElement)srcNode;
                XmlElement dstElement = (XmlElement)newDstNode;


                foreach (XmlAttribute attr in srcElement.Attributes)
                {
                    dstElement.SetAttribute(attr.Name, attr.Value);
                }

                // Children are deep-cloned before the new element is attached, so copying a node
                // into its own subtree does not loop over the copy.
                foreach (XmlNode subNode in srcNode.ChildNodes)
                {
                    XmlNode newNode = subNode.CloneNode(true);
                    newDstNode.AppendChild(newNode);
                }
                dstParent.AppendChild(newDstNode);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Moves a node one place up or down among all its parent's children. Comments and text
        /// nodes count as positions, so a node can swap places with a comment.
        /// </summary>
        public bool SwapNode(string path, bool isUp)
        {
            XmlNode srcNode = GetNode(path);
            if (srcNode == null)
            {
                return false;
            }
            XmlNode parentNode = GetParentNode(path);
            if (parentNode == null)
            {
                return false;
            }

            if (parentNode.ChildNodes == null)
            {
                return false;
            }
            int count = parentNode.ChildNodes.Count;
            bool hasNameAttribute = false;
            // A guess at the sibling layout: if the first two children share a tag, they are
            // treated as a list told apart by Name attributes; otherwise children are matched by
            // tag.
            if (count >= 2)
            {
                if (parentNode.ChildNodes[0]?.Name == parentNode.ChildNodes[1]?.Name)
                {
                    hasNameAttribute = true;
                }
            }

            int srcNodeIndexInParent = 0;
            for (int i = 0; i < count; i++)
            {
                if (hasNameAttribute == false)
                {
                    if (parentNode.ChildNodes[i]?.Name == srcNode.Name)
                    {
                        srcNodeIndexInParent = i;
                        break;
                    }
                }
                else
                {
                    if (parentNode.ChildNodes[i] != null)
                    {
                        if ((parentNode.ChildNodes[i]?.Attributes != null) && (srcNode.Attributes != null))
                        {
                            // This compares XmlAttribute references, not values, so it matches the
                            // very node GetNode found or, when that node has no Name attribute,
                            // the first sibling that also lacks one.
                            if (parentNode.ChildNodes[i]?.Attributes?["Name"] == srcNode.Attributes?["Name"])
                            {
                                srcNodeIndexInParent = i;
                                break;
                            }
                        }
                    }
                }
            }
            // When no sibling matched, the index stays 0, so a move up reports success and changes
            // nothing.
            if (isUp && (srcNodeIndexInParent == 0))
            {
                return true;
            }
            if (!isUp && (srcNodeIndexInParent == count - 1))
            {
                return true;
            }
            // Example: children [A, B, C] with B at index 1 moved up gives target 1 and mid 0, and
            // the rebuild below writes B, A, C.
            int targetNodeIndexInParent = srcNodeIndexInParent;
            int midNodeIndexInParent = 1;
            if (isUp)
            {
                midNodeIndexInParent = srcNodeIndexInParent - 1;
            }
            else
            {
                midNodeIndexInParent = srcNodeIndexInParent + 1;
            }
            XmlElement parentElement = (XmlElement)parentNode;
            XmlNode parentClone = parentNode.CloneNode(true);
            // On an element, RemoveAll also strips attributes, which is why they are copied back
            // from the clone just below.
            parentNode.RemoveAll();
            if (parentClone != null)
            {
                if (parentClone.Attributes != null)
                {
                    foreach (XmlAttribute attr in parentClone.Attributes)
                    {
                        parentElement.SetAttribute(attr.Name, attr.Value);
                    }
                }

                // Every child is appended as a fresh clone, so XmlNode references held from
                // earlier, srcNode included, are no longer part of the document after a swap.
                for (int i = 0; i < parentClone.ChildNodes.Count; i++)
                {
                    if (i == targetNodeIndexInParent)
                    {
                        XmlNodeList? nodes = parentClone.ChildNodes;
                        if (nodes != null)
                        {
                            XmlNode? item = nodes[midNodeIndexInParent];
                            if (item != null)
                            {
                                parentNode.AppendChild(item.CloneNode(true));
                            }
                        }
                    }
                    else if (i == midNodeIndexInParent)
                    {
                        XmlNodeList? nodes = parentClone.ChildNodes;
                        if (nodes != null)
                        {
                            XmlNode? item = nodes[targetNodeIndexInParent];
                            if (item != null)
                            {
                                parentNode.AppendChild(item.CloneNode(true));
                            }
                        }
                    }
                    else
                    {
                        XmlNodeList? nodes = parentClone.ChildNodes;
                        if (nodes != null)
                        {
                            XmlNode? item = nodes[i];
                            if (item != null)
                            {
                                parentNode.AppendChild(item.CloneNode(true));
                            }
                        }
                    }
                }
            }
            parentClone = null;
            return true;
        }
        /// <summary>
        /// An empty attributeName asks whether the node has any attribute at all; a missing node
        /// gives false.
        /// </summary>
        public bool IsHasAttribute(string nodePathName, string attributeName = "")
        {
            try
            {
                var node = GetNode(nodePathName);
                if (node != null)
                {
                    XmlElement element = (XmlElement)node;
                    if (attributeName == "")
                    {
                        if (element.HasAttributes)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (element.HasAttribute(attributeName))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// count is the total number of attributes on the node. false is returned only when the
        /// node cannot be found or the cast fails.
        /// </summary>
        public bool GetAttributeCount(string nodePathName, string attributeName, out int count)
        {
            count = 0;
            try
            {
                var node = GetNode(nodePathName);
                if (node != null)
                {
                    XmlElement element = (XmlElement)node;

                    if (element.HasAttributes)
                    {
                        XmlAttributeCollection collections = element.Attributes;
                        count = collections.Count;
                        return true;
                    }
                    else
                    {
                        count = 0;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reading is not free of side effects: a missing path is created through SetNode before
        /// the lookup.
        /// </summary>
        public bool GetAttribute(string nodePathName, string attributeName, out string attributeValue)
        {
            attributeValue = "";
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node == null)
                {
                    node = SetNode(nodePathName);
                }
                if (node == null)
                {
                    return false;
                }
                XmlElement element = (XmlElement)node;
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so a
                // missing attribute still gives true with an empty value.
                attributeValue = element.GetAttribute(attributeName);
                if (attributeValue == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// There is no try block here, so exceptions, such as a failed cast, reach the caller. A
        /// missing node gives null rather than an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetAttributes(string nodePathName)
        {
            XmlNode node = GetNode(nodePathName);
            if (node == null)
            {
                return null;
            }
            Dictionary<string, string> configs = new Dictionary<string, string>();
            XmlElement element = (XmlElement)node;
            foreach (XmlAttribute attr in element.Attributes)
            {
                if (configs.ContainsKey(attr.Name))
                {
                    configs[attr.Name] = attr.Value;
                }
                else
                {
                    configs.Add(attr.Name, attr.Value);
                }
            }
            return configs;
        }
        /// <summary>
        /// Creates the path if it is missing. For example, SetAttribute("Net/Port", "Value", "80")
        /// on an empty root gives &lt;Net&gt;&lt;Port Value="80"/&gt;&lt;/Net&gt;. The change stays
        /// in memory until SaveToFile.
        /// </summary>
        public bool SetAttribute(string nodePathName, string attributeName, string attributeValue)
        {
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node == null)
                {
                    node = SetNode(nodePathName);
                }
                if (node == null)
                {
                    return false;
                }
                XmlElement element = (XmlElement)node;
                element.SetAttribute(attributeName, attributeValue);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Also reports true when the node does not exist.
        /// </summary>
        public bool DelAttributes(string nodePathName)
        {
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node != null)
                {
                    XmlElement element = (XmlElement)node;
                    if (element.HasAttributes)
                    {
                        element.RemoveAllAttributes();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Also reports true when the node or the attribute does not exist.
        /// </summary>
        public bool DelAttribute(string nodePathName, string attributeName)
        {
            try
            {
                XmlNode node = GetNode(nodePathName);
                if (node != null)
                {
                    XmlElement element = (XmlElement)node;
                    if (element.HasAttribute(attributeName))
                    {
                        element.RemoveAttribute(attributeName);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike SetAttribute, the destination must already exist. Attributes with the same name
        /// are overwritten, and other destination attributes are kept.
        /// </summary>
        public bool CopyAttributes(string nodePathNameSrc, string nodePathNameDst)
        {
            try
            {
                XmlNode srcNode = GetNode(nodePathNameSrc);
                if (srcNode == null)
                {
                    return false;
                }
                var dstNode = GetNode(nodePathNameDst);
                if (dstNode == null)
                {
                    return false;
                }
                XmlElement dstElement = (XmlElement)dstNode;
                if (dstElement == null)
                {
                    return false;
                }
                // The source path is resolved a second time here, through GetAttributes, to build
                // the name-to-value map.
                var attrs = GetAttributes(nodePathNameSrc);
                if (attrs == null)
                {
                    return false;
                }
                foreach (var at in attrs)
                {
                    dstElement.SetAttribute(at.Key, at.Value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Built on GetAttribute and SetAttribute, so both paths are created if missing, and a
        /// missing source attribute copies an empty value. An empty attributeNameDst reuses the
        /// source attribute's name.
        /// </summary>
        public bool CopyAttribute(string nodePathNameSrc, string attributeNameSrc, string nodePathNameDst, string attributeNameDst = "")
        {
            try
            {
                string value;
                if (!GetAttribute(nodePathNameSrc, attributeNameSrc, out value))
                {
                    return false;
                }
                if (attributeNameDst != "")
                {
                    if (!SetAttribute(nodePathNameDst, attributeNameDst, value))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!SetAttribute(nodePathNameDst, attributeNameSrc, value))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
