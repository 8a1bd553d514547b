using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Reads model archives and checks whether each one can serve as a CAD-link model.
    /// </summary>
    public class CsMphModels
    {

        /// <summary>
        /// Writes one line per model and then a summary; a model passes only with exactly one 3D
        /// geom node, one model node, at least one feature other than Finalize, and no LiveLinkCAD
        /// feature mixed with other features.
        /// </summary>
        public static void ParseAllModelsInModelLibraryAndWriteInfo(DirectoryInfo modelsFolderDirectoryInfo, FileInfo outPutFile, bool overWriteIfExist)
        {
            // check if outPutFile allready exists, delete if wanted or do nothing if not
            if (outPutFile.Exists)
            {
                if (overWriteIfExist)
                {
                    // Without overwrite, an existing file is still replaced, because CreateText
                    // truncates it.
                    outPutFile.Delete();
                }
            }

            using (TextWriter tw = outPutFile.CreateText())
            {
                // get index of the last occurrence of "models" in the full name
                int lastIndexOfModels = modelsFolderDirectoryInfo.FullName.LastIndexOf("models");

                // get mph files
                FileInfo[] mphFileInfos = modelsFolderDirectoryInfo.GetFiles("*.mph", SearchOption.AllDirectories);

                // positive candidates counter
                int mphFilesCount = 0;

                // list with positive candidates
                List<string> posCandidatesList = new List<string>();

                // loop all files in models folder
                foreach (FileInfo fileInfo in mphFileInfos)
                {
                    // A model that fails to read (ReadMphModelInfo returns null) ends up here and
                    // is logged as an exception instead of stopping the scan.
                    try
                    {
                        // if it's a mph file read model info
                        if (fileInfo.Extension.ToLower().CompareTo(".mph") == 0)
                        {
                            // increment mph files counter
                            mphFilesCount++;

                            // read the model info
                            MphModelInfo mphModelInfo = ReadMphModelInfo(fileInfo);

                            // flag to indicate positive candidate
                            bool flagPosCandidate = true;

                            // string builder for possible notes to be written to file
                            StringBuilder sbNotes = new StringBuilder();

                            // check for geometries
                            if (mphModelInfo.GeomsNodes.Count == 0)
                            {
                                // Notes are collected together, so one model may list several
                                // reasons.
                                sbNotes.Append("\tContains no geom node.");

                                // add notes and flag
                                flagPosCandidate = false;
                            }

                            // check feature other than Finalize
                            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureOtherThanFinalize) == null)
                            {
                                sbNotes.Append("\tContains no other geometry feature other than Finalize.");

                                // add notes and flag
                                flagPosCandidate = false;
                            }

                            // check for space dimension 3
                            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.IsNotSpaceDimThree) != null)
                            {
                                // A geom node without a geomnative element keeps SpaceDim 0 and so
                                // counts as not 3D.
                                sbNotes.Append("\tContains geometry which isn't 3 Dimensional.");

                                // add notes and flag
                                flagPosCandidate = false;
                            }

                            if (mphModelInfo.GeomsNodes.Count > 1)
                            {
                                // add notes and flag
                                flagPosCandidate = false;

                                sbNotes.Append("\tContains more than one geom node.");
                            }

                            // notify if found geometry features not LiveLinkCAD and not Finalize
                            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureOtherThanFinalizeOrLiveLinkFeature) != null)
                            {
                                // add notes
                                sbNotes.Append("\tContains geometry feature other than LiveLinkCAD and Finalize.");
                            }

                            // warn if found liveLinkCAD feature and at least one other feature than finalize AND LiveLink
                            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureOtherThanFinalizeOrLiveLinkFeature) != null &&
                                mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureIsLiveLinkCAD) != null)
                            {
                                // add notes and flag
                                sbNotes.Append("\tContains LiveLinkCAD geometry feature and geometry feature other than LiveLinkCAD and Finalize.");

                                flagPosCandidate = false;
                            }

                            // check/warn if LiveLinkCAD has non compatible cadconnection
                            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureIsLiveLinkCAD) != null)
                            {
                                // Only the first LiveLinkCAD geom node and its first feature with
                                // a cadconnection are reported.
                                GeomsNode geomsNode = mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureIsLiveLinkCAD);
                                FeatureNode featureNode = geomsNode.FeatureNodes.Find(MphModelInfo.FeatureHasCadConnection);
                                if (featureNode != null)
                                {
                                    sbNotes.Append("\tContains LiveLinkCAD geometry feature has cadconnection = " + featureNode.CadConnection + ".");
                                }
                            }

                            // check for modelNodesCount
                            if (mphModelInfo.ModelNodesCount != 1)
                            {
                                // add notes and flag
                                sbNotes.Append("\tContains " + mphModelInfo.ModelNodesCount.ToString() + " model nodes.");

                                flagPosCandidate = false;
                            }

                            // if all checks succeded add to list of positive candidates
                            // and add notes if there's any
                            if (flagPosCandidate)
                            {
                                // Candidate paths are kept so the summary can list them again
                                // after all models are read.
                                posCandidatesList.Add(fileInfo.FullName.Remove(0, lastIndexOfModels));
                                tw.WriteLine("Possible Candidate : " + fileInfo.FullName.Remove(0, lastIndexOfModels) + " Notes: " + sbNotes.ToString());
                            }
                            else
                            {
                                tw.WriteLine("Non compatible     : " + fileInfo.FullName.Remove(0, lastIndexOfModels) + " Notes: " + sbNotes.ToString());
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        tw.WriteLine();
                        tw.WriteLine("Exception while parsing model " + fileInfo.FullName.Remove(0, lastIndexOfModels));
                        tw.WriteLine();
                    }
                }

                // write to the file
                tw.WriteLine();
                tw.WriteLine("Number of mph files in model library root = " + mphFilesCount);
                tw.WriteLine("");
                tw.WriteLine("Summary of Possible Candidates (#" + posCandidatesList.Count + "):");

                // loop the list of candidates and write the paths
                foreach (string possibleCandidate in posCandidatesList)
                {
                    tw.WriteLine(possibleCandidate);
                }
            }
        }

        /// <summary>
        /// Returns null on any failure, including a corrupt archive or bad XML, so callers must
        /// check the result.
        /// </summary>
        public static MphModelInfo ReadMphModelInfo(FileInfo mphFile)
        {
            try
            {
                // create MphModelInfo instance
                MphModelInfo mphModelInfo = new MphModelInfo();

                // get the files from the compressed zip
                List<ZipFile.CompressedFileEntry> compressedFilesEntries = ZipFile.ReadZipCompressedFile(mphFile);

                // loop compressed files entries
                foreach (ZipFile.CompressedFileEntry compressedFileEntry in compressedFilesEntries)
                {
                    // if we have the model.xml read it
                    if (compressedFileEntry.FileName.CompareTo("model.xml") == 0)
                    {
                        using (MemoryStream memoryStreamReader = new MemoryStream(ZipFile.GetZipFileEntry(compressedFileEntry)))
                        {
                            // create and load the xml document
                            XmlDocument xmlDocument = new XmlDocument();
                            // With no resolver, external entities and DTDs named in the archive
                            // XML are not fetched.
                            xmlDocument.XmlResolver = null;
                            xmlDocument.Load(memoryStreamReader);

                            // get the document element
                            XmlNode xmlNode = xmlDocument.DocumentElement;

                            // check if it's not empty
                            if (xmlNode != null)
                            {
                                // The version is taken from characters 7 to 10; text shorter than
                                // 11 characters leaves it null.
                                if (xmlNode.Attributes != null && xmlNode.Attributes.GetNamedItem("rennetorVersion") != null &&
                                    xmlNode.Attributes.GetNamedItem("rennetorVersion").InnerText.Length >= 11)
                                {
                                    mphModelInfo.RennetorVersion = xmlNode.Attributes.GetNamedItem("rennetorVersion").InnerText.Substring(7, 4);
                                }


                                // get the geom element
                                XmlNode geomXmlNode = xmlNode.SelectSingleNode("./geom");

                                // check if it's not empty
                                if (geomXmlNode != null)
                                {
                                    // get the geoms nodes
                                    XmlNodeList geomXmlNodeList = geomXmlNode.SelectNodes("./geoms");

                                    // check if it's not empty
                                    if (geomXmlNodeList != null)
                                    {
                                        // loop the geoms nodes
                                        foreach (XmlNode geomXmlNodeItem in geomXmlNodeList)
                                        {
                                            // create an instance of geoms node 
                                            GeomsNode geomsNode = new GeomsNode();

                                            // check if the attribute key value is null check for the value
                                            if (geomXmlNodeItem.SelectSingleNode("./value") == null)
                                            {
                                                // here we have a case which value node is the empty

                                                // get the attribute key and assign
                                                if (geomXmlNodeItem.Attributes != null && geomXmlNodeItem.Attributes.GetNamedItem("tag") != null)
                                                {
                                                    // In this layout the geom node is identified by its
                                                    // "tag" attribute.
                                                    geomsNode.Key = geomXmlNodeItem.Attributes.GetNamedItem("tag").Value;
                                                }

                                                // get the nodes which have the selection features
                                                XmlNodeList geomFeatureXmlNodeList = geomXmlNodeItem.SelectNodes(".//features");

                                                // check if it's not empty
                                                if (geomFeatureXmlNodeList != null)
                                                {
                                                    // loop the selection features nodes
                                                    foreach (XmlNode geomFeatureXmlNode in geomFeatureXmlNodeList)
                                                    {
                                                        // create an instance of feature node
                                                        FeatureNode featureNode = new FeatureNode();

                                                        // check if the operationID is not null
                                                        if (geomFeatureXmlNode.Attributes != null &&
                                                            geomFeatureXmlNode.Attributes.GetNamedItem("operationID") != null)
                                                        {
                                                            // get the value and assign
                                                            featureNode.GeometryOperationId = geomFeatureXmlNode.Attributes.GetNamedItem("operationID").Value;

                                                            // now check if the feature is LiveLinkCAD
                                                            if (featureNode.GeometryOperationId.CompareTo("LiveLinkCAD") == 0)
                                                            {
                                                                // check if has cadconnection
                                                                if (geomFeatureXmlNode.SelectSingleNode("./properties[@tag=\"cadconnection\"]") != null)
                                                                {
                                                                    // Throws if the cadconnection element has no "value"
                                                                    // attribute; the outer catch then makes the whole
                                                                    // read return null.
                                                                    featureNode.CadConnection = geomFeatureXmlNode.SelectSingleNode("./properties[@tag=\"cadconnection\"]").Attributes.GetNamedItem("value").Value;
                                                                }
                                                            }
                                                        }

                                                        // add the node to the list
                                                        geomsNode.FeatureNodes.Add(featureNode);
                                                    }
                                                }

                                                // check for geomnative
                                                XmlNode geomNativeXmlNode = geomXmlNodeItem.SelectSingleNode("./geomnative");

                                                // check if it's not empty
                                                if (geomNativeXmlNode != null)
                                                {
                                                    // initiate the spacedim value to zero
                                                    int spaceDim = 0;

                                                    // check if the attribute is not null
                                                    if (geomNativeXmlNode.Attributes != null)
                                                    {
                                                        // get the attribute value and parse it
                                                        System.Int32.TryParse(geomNativeXmlNode.Attributes.GetNamedItem("spaceDim").Value, out spaceDim);
                                                    }

                                                    // assign the value
                                                    geomsNode.SpaceDim = spaceDim;
                                                }
                                            }
                                            else
                                            {
                                                // here we have a case which value node is not empty so we must get the node which has tag=key in 
                                                // to value attribute of the parent node
                                                if (geomXmlNodeItem.Attributes != null && geomXmlNodeItem.Attributes.GetNamedItem("key") != null)
                                                {
                                                    // get the attribute value and assign
                                                    geomsNode.Key = geomXmlNodeItem.Attributes.GetNamedItem("key").Value;
                                                }


                                                //
                                                // now try to get the node which has the tag=key
                                                //
                                                if (geomXmlNodeItem.SelectSingleNode("./value[@tag=\"" + geomsNode.Key + "\"]") != null)
                                                {
                                                    // get the selected node
                                                    XmlNode selectedNode = geomXmlNodeItem.SelectSingleNode("./value[@tag=\"" + geomsNode.Key + "\"]");
                                                    // now we have the selected geom node which will hold the geomsnode and geomnative data

                                                    // get the nodes which have the selection features
                                                    XmlNodeList geomFeatureXmlNodeList = selectedNode.SelectNodes(".//features");

                                                    // check if it's not empty
                                                    if (geomFeatureXmlNodeList != null)
                                                    {
                                                        // loop the selection features nodes
                                                        foreach (XmlNode geomFeatureXmlNode in geomFeatureXmlNodeList)
                                                        {
                                                            // create an instance of feature node
                                                            FeatureNode featureNode = new FeatureNode();

                                                            // check if has node value
                                                            XmlNode valueNodeInGeomFeature = geomFeatureXmlNode.SelectSingleNode("./value");

                                                            // check if the operationID is not null
                                                            if (valueNodeInGeomFeature.Attributes != null &&
                                                                (valueNodeInGeomFeature.Attributes.GetNamedItem("operationID") != null))
                                                            {
                                                                // get the value and assign
                                                                featureNode.GeometryOperationId = valueNodeInGeomFeature.Attributes.GetNamedItem("operationID").Value;

                                                                // now check if the feature is LiveLinkCAD
                                                                if (featureNode.GeometryOperationId.CompareTo("LiveLinkCAD") == 0)
                                                                {
                                                                    // check if has cadconnection
                                                                    if (valueNodeInGeomFeature.SelectSingleNode("./properties[@key=\"cadconnection\"]") != null)
                                                                    {
                                                                        // Here the cadconnection value sits in a nested
                                                                        // value element, unlike the flat layout above.
                                                                        XmlNode selectedNodeLiveLinkCAD = valueNodeInGeomFeature.SelectSingleNode("./properties[@key=\"cadconnection\"]").SelectSingleNode("./value");
                                                                        if (selectedNodeLiveLinkCAD != null && selectedNodeLiveLinkCAD.Attributes != null &&
                                                                            selectedNodeLiveLinkCAD.Attributes.GetNamedItem("value") != null)
                                                                        {
                                                                            featureNode.CadConnection = selectedNodeLiveLinkCAD.Attributes.GetNamedItem("value").Value;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // add the node to the list
                                                            geomsNode.FeatureNodes.Add(featureNode);
                                                        }
                                                    }

                                                    // check for geomnative
                                                    XmlNode geomNativeXmlNode = selectedNode.SelectSingleNode("./geomnative");

                                                    // check if it's not empty
                                                    if (geomNativeXmlNode != null)
                                                    {
                                                        // initiate the spacedim value to zero
                                                        int spaceDim = 0;

                                                        // check if the attribute is not null
                                                        if (geomNativeXmlNode.Attributes != null)
                                                        {
                                                            // get the attribute value and parse it
                                                            System.Int32.TryParse(geomNativeXmlNode.Attributes.GetNamedItem("spaceDim").Value, out spaceDim);
                                                        }

                                                        // assign the value
                                                        geomsNode.SpaceDim = spaceDim;
                                                    }
                                                }
                                            }

                                            // add to the geometry node list
                                            mphModelInfo.GeomsNodes.Add(geomsNode);
                                        }
                                    }
                                }

                                // get the model nodes count
                                XmlNode modelXmlNode = xmlNode.SelectSingleNode("./modelNode");

                                // check if it's not empty
                                if (modelXmlNode != null)
                                {
                                    // get the model nodes
                                    XmlNodeList modelNodesXMlNodeList = modelXmlNode.SelectNodes("./modelNodes");

                                    // check if it's not empty
                                    if (modelNodesXMlNodeList != null)
                                    {
                                        // assign the list item counter
                                        mphModelInfo.ModelNodesCount = modelNodesXMlNodeList.Count;
                                    }
                                }
                            }
                        }
                    }
                }

                // return the object
                return mphModelInfo;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True only when the first geom node with a LiveLinkCAD feature has a cadconnection of
        /// exactly "LiveLinkSolidWorks"; a null model throws.
        /// </summary>
        public static bool HasModelLiveLinkForSolidWorksFeature(MphModelInfo mphModelInfo)
        {
            if (mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureIsLiveLinkCAD) != null)
            {
                GeomsNode geomsNode = mphModelInfo.GeomsNodes.Find(MphModelInfo.FeatureIsLiveLinkCAD);
                FeatureNode featureNode = geomsNode.FeatureNodes.Find(MphModelInfo.FeatureHasCadConnection);
                if (featureNode != null && featureNode.CadConnection.CompareTo("LiveLinkSolidWorks") == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ReadMphModelInfo plus two checks made before opening a model: canNotEdit is true when
        /// another user holds the model's lock file (&lt;mph&gt;.lock, holding the user name), and
        /// isPasswordProtected is set when an entry of the archive is encrypted.
        /// </summary>
        public static MphModelInfo ReadMphModelInfo2(FileInfo mphFile, out bool canNotEdit)
        {
            string lockFile = mphFile.FullName + ".lock";
            canNotEdit = File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != System.Environment.UserName;
            bool encrypted = false;
            try
            {
                using (FileStream stream = mphFile.OpenRead())
                {
                    byte[] header = new byte[8];
                    foreach (ZipFile.CompressedFileEntry entry in ZipFile.ReadZipCompressedFile(mphFile))
                    {
                        // Local file header: signature (4), version (2), flags (2); flag bit 0 = encrypted.
                        stream.Seek(entry.RelativeOffset64 != 0L ? entry.RelativeOffset64 : (long)(uint)entry.RelativeOffset, SeekOrigin.Begin);
                        if (stream.Read(header, 0, 8) == 8 && System.BitConverter.ToUInt32(header, 0) == 0x04034b50 && (header[6] & 1) != 0)
                        {
                            encrypted = true;
                            break;
                        }
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            MphModelInfo mphModelInfo = ReadMphModelInfo(mphFile);
            if (mphModelInfo == null && encrypted)
            {
                mphModelInfo = new MphModelInfo();
            }
            if (mphModelInfo != null)
            {
                mphModelInfo.isPasswordProtected = encrypted;
            }
            return mphModelInfo;
        }

        public static bool HasModelLiveLinkForSolidWorksFeature(FileInfo mphFile)
        {
            // The extension check ignores case, so ".MPH" is accepted.
            if (mphFile.Extension.ToLower().CompareTo(".mph") != 0)
            {
                return false;
            }

            // read the model info
            MphModelInfo mphModelInfo = ReadMphModelInfo(mphFile);
            return HasModelLiveLinkForSolidWorksFeature(mphModelInfo);
        }
    }

    public class MphModelInfo
    {
        public string RennetorVersion { get; set; }
        public int ModelNodesCount { get; set; }
        public bool isPasswordProtected { get; set; }
        public List<GeomsNode> GeomsNodes { get; set; }

        public MphModelInfo()
        {
            GeomsNodes = new List<GeomsNode>();
        }

        /// <summary>
        /// Predicates for List.Find; a null GeometryOperationId in a feature makes the feature
        /// checks throw.
        /// </summary>
        public static bool IsNotSpaceDimThree(GeomsNode geomsNode)
        {
            if (geomsNode.SpaceDim != 3)
            {
                return true;
            }
            return false;
        }

        public static bool FeatureOtherThanFinalizeOrLiveLinkFeature(GeomsNode geomsNode)
        {
            foreach (FeatureNode featureNode in geomsNode.FeatureNodes)
            {
                if (featureNode.GeometryOperationId.CompareTo("LiveLinkCAD") != 0 &&
                    featureNode.GeometryOperationId.CompareTo("Finalize") != 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool FeatureOtherThanFinalize(GeomsNode geomsNode)
        {
            foreach (FeatureNode featureNode in geomsNode.FeatureNodes)
            {
                if (featureNode.GeometryOperationId.CompareTo("Finalize") != 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool FeatureIsLiveLinkCAD(GeomsNode geomsNode)
        {
            foreach (FeatureNode featureNode in geomsNode.FeatureNodes)
            {
                if (featureNode.GeometryOperationId.CompareTo("LiveLinkCAD") == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty CadConnection counts as no connection.
        /// </summary>
        public static bool FeatureHasCadConnection(FeatureNode featureNode)
        {
            if (featureNode.CadConnection != null && featureNode.CadConnection.Length > 0)
            {
                return true;
            }
            return false;
        }
    }

    public class GeomsNode
    {
        public int SpaceDim { get; set; }
        public List<FeatureNode> FeatureNodes { get; set; }
        public string Key { get; set; }

        public GeomsNode()
        {
            FeatureNodes = new List<FeatureNode>();
        }
    }

    public class FeatureNode
    {
        public string GeometryOperationId { get; set; }
        public string CadConnection { get; set; }
    }
}
