/*
 * Reads an embedded XML resource of toolbar specifications and picks the element named by the
 * version given to the constructor. From that element it keeps a GUID string and fills two
 * dictionaries keyed by child element name: one of integer toolbar user IDs and one of tag
 * strings. All loading happens once in the constructor, and the public methods only look up these
 * results afterwards. An unknown key falls back to the input tag, or -1 for user IDs. Any
 * exception while loading is swallowed, so the handler keeps whatever was filled before the
 * failure, possibly nothing.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Rennetor.ComAddIn.ZalviTia.Common {

    public class MenuTagsHandler {

        /// <summary>
        /// Maps a tag (element name) to its tag text; only non-empty entries are stored.
        /// </summary>
        private Dictionary<string, string> m_ToolbarTagDict = new Dictionary<string, string>();
        /// <summary>
        /// Maps an element name to the integer parsed from its text.
        /// </summary>
        private Dictionary<string, int> m_ToolbarUserIdDict = new Dictionary<string, int>();
        private string m_currentGuid = "";
        private string m_currentVersion = "";

        private XmlDocument xmlToolbarSpecsDoc = new XmlDocument();
        public XmlDocument XmlToolbarSpecsDoc {
            get { return xmlToolbarSpecsDoc; }
            set { xmlToolbarSpecsDoc = value; }
        }

        public MenuTagsHandler(string version) {
            m_currentVersion = version;
            InitializeMenus(m_currentVersion);
        }

        private bool menusAreInitialzed;

        private void LoadResourcesXmlMenu() {

            try {

                var assembly = Assembly.GetExecutingAssembly();

                // The stream is null when no resource has this name; the document then stays empty
                // and the lookup in InitializeMenus throws, which its catch absorbs.
                using (Stream stream = assembly.GetManifestResourceStream("zalvitia.XmlDocuments.XmlToolbarSpecs.xml")) {
                    if (stream != null) {
                        // A null resolver stops the loader from fetching external DTDs or entities
                        // named in the XML.
                        xmlToolbarSpecsDoc.XmlResolver = null;
                        xmlToolbarSpecsDoc.Load(stream);

                        stream.Close();
                        stream.Dispose();
                    }
                }

            } catch (Exception) {
            }
        }

        private void InitializeMenus(string version) {

            try {
                LoadResourcesXmlMenu();
                // The version string is used as a child element name under the root "Versions". A
                // missing element gives null and the next line throws; a string that is not a
                // valid XML name makes SelectSingleNode throw. Both cases end in the catch with no
                // GUID or tags.
                XmlNode VersionNode = xmlToolbarSpecsDoc.SelectSingleNode("/Versions").SelectSingleNode(m_currentVersion);

                XmlNode GUID_Node = VersionNode.SelectSingleNode("GUID");
                m_currentGuid = GUID_Node.InnerText;

                XmlNode ToolbarUserIDNode = VersionNode.SelectSingleNode("ToolbarUserID");
                // An element with empty text is skipped. A non-numeric value or a repeated element
                // name throws, which abandons this loop and the whole tag loop below.
                foreach (XmlNode node in ToolbarUserIDNode.ChildNodes) {

                    if (node.InnerText != "") {
                        m_ToolbarUserIdDict.Add(node.Name, Int32.Parse(node.InnerText));
                    }
                }

                XmlNode ToolbarTagsNode = VersionNode.SelectSingleNode("ToolbarTags");
                foreach (XmlNode node in ToolbarTagsNode.ChildNodes) {

                    if (node.InnerText != "") {
                        m_ToolbarTagDict.Add(node.Name, node.InnerText);
                    }
                }


            } catch (Exception) {
            }

            menusAreInitialzed = true;
        }

        public string getGuid() {
            return m_currentGuid;
        }

        public string getToolbarTag(string menuTag) {

            if (m_ToolbarTagDict.ContainsKey(menuTag)) {
                return m_ToolbarTagDict[menuTag];
            }
            return menuTag;
        }

        public string getRennetorMenuTag(string solidworksMenuTag) {

            // Reverse lookup by a linear scan. If several keys share the same tag value, the first
            // one in enumeration order is returned.
            if (m_ToolbarTagDict.ContainsValue(solidworksMenuTag)) {

                foreach (KeyValuePair<string, string> pair in m_ToolbarTagDict) {

                    if (pair.Value.CompareTo(solidworksMenuTag) == 0) {
                        return pair.Key;
                    }
                }
            }

            // An unknown tag comes back unchanged, the same fallback getToolbarTag uses.
            return solidworksMenuTag;
        }   

        public int getToolbarUserID(string menuTag) {

            if (m_ToolbarUserIdDict.ContainsKey(menuTag)) {
                return m_ToolbarUserIdDict[menuTag];
            }
            return -1;
        }

        public List<int> ToolbarUserIdList {
            // Returns a fresh copy of the IDs, so a caller changing the list does not touch the
            // dictionary.
            get { return new List<int>(m_ToolbarUserIdDict.Values); }
        }
    }

}
