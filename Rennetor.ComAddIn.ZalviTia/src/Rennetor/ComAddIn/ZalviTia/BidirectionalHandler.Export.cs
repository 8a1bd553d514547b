using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using Rennetor.LiveLink.Core;
using Settings55;
using zalvitia;
using zalvitia.Associativity;
using zalvitia.SelectionTransfer;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The geometry export of the simulation program's service: the bodies of the active part, or
    /// of each component of the active assembly, with the associativity labels on their faces,
    /// edges and vertices, and a text file per export with the length unit, transform, instance
    /// id, body ids and the named and material selections.
    /// </summary>
    public partial class BidirectionalHandler
    {
        private const string GeometryFileExtension = ".x_t";
        private const string TextFileExtension = ".txt";

        /// <summary>
        /// The selection transfer handler of the add-in; the named and material selections are read
        /// from it.
        /// </summary>
        internal SwSelectionTransferHandler SelectionTransferHandler { get; set; }

        /// <summary>
        /// Progress of the labelling (0..1) and its description; not set, nothing is reported.
        /// </summary>
        public SynchronizationProgressUpdateHandler SynchronizationProgressUpdate;

        public SynchronizationProgressDescriptionUpdateHandler SynchronizationProgressDescriptionUpdate;

        /// <summary>
        /// Exports every visible body; the label map is kept in assocFileName between exports.
        /// </summary>
        public override List<string> exportModel2(string assocFileName)
        {
            return ExportModel(assocFileName, true);
        }

        /// <summary>
        /// As exportModel2, with the label map (persistent CAD ids to labels) in cadIdsFile. With
        /// needAllBodies 0 only the bodies changed since the last export are written; the others
        /// are listed as unchanged in the text file.
        /// </summary>
        public override List<string> exportModel3(string cadIdsFile, int needAllBodies)
        {
            return ExportModel(cadIdsFile, needAllBodies != 0);
        }

        /// <summary>
        /// Returns the written files, geometry file then text file for each part or component with
        /// bodies to write (only the text file when none of its bodies changed); an empty list with
        /// getLastError set when there is nothing to export.
        /// </summary>
        private List<string> ExportModel(string assocFileName, bool allBodies)
        {
            var files = new List<string>();
            var solidWorksDoc = SwApp == null ? null : SwApp.ActiveDoc as IModelDoc2;
            int docType = solidWorksDoc == null ? -1 : solidWorksDoc.GetType();
            if (docType != (int)swDocumentTypes_e.swDocPART && docType != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                _lastError = "No_valid_current_file_is_open_in_SOLIDWORKS";
                return files;
            }
            try
            {
                ModelDocExtension extension = solidWorksDoc.Extension;
                AssocGlobalMap assocGlobalMap = string.IsNullOrEmpty(assocFileName) ? new AssocGlobalMap() : AssocHelper.GetAssocMap(assocFileName);
                AssocAttribTranslator translator = AssocAttribTranslator.TryCreateAssocAttribTranslator(solidWorksDoc);
                if (translator != null)
                {
                    // New labels must not repeat the labels the document's attributes carry.
                    assocGlobalMap.nextAvailableLabel = Math.Max(assocGlobalMap.nextAvailableLabel, translator.GetHighestLabel());
                }
                bool progressReported = SynchronizationProgressUpdate != null;
                var associativityHandler = new PartAndComponentAssociativityHandler(true, true, true, true, true, true, false,
                    progressReported, assocGlobalMap.getBodyCount() == 0 && translator == null, false, 0,
                    solidWorksDoc, extension, assocGlobalMap, translator);
                string lengthUnit = getGeomUnit(1);
                int sendMaterialProps = SettingsRW.GenerateMaterialSelections ? 1 : 0;
                var edgeDictionary = new WireFrameEntityDictionary<object>();
                var customSelections = new zalvitia.SelectionTransferOutputLogic.CustomSelections(solidWorksDoc, SelectionTransferHandler, assocGlobalMap);
                var emptySelections = new Dictionary<IComponent2, List<string>>();
                var foundSelections = new List<string>();
                string firstTextFile = null;
                double progress = 0;
                bool anyBodies = false;

                var units = new List<IComponent2>();
                if (docType == (int)swDocumentTypes_e.swDocPART)
                {
                    units.Add(null);
                }
                else
                {
                    foreach (IComponent2 component in (object[])((AssemblyDoc)solidWorksDoc).GetComponents(false))
                    {
                        var componentDoc = component.GetModelDoc2() as IModelDoc2;
                        if (!component.IsSuppressed() && !component.IsHidden(true) && componentDoc != null && componentDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
                        {
                            units.Add(component);
                        }
                    }
                }

                foreach (IComponent2 component in units)
                {
                    object[] bodies = component == null
                        ? (object[])((PartDoc)solidWorksDoc).GetBodies2((int)swBodyType_e.swAllBodies, false)
                        : (object[])component.GetBodies2((int)swBodyType_e.swAllBodies);
                    var unchangedBodyIds = new List<string>();
                    int visibleBodies = associativityHandler.UpdateAssociativityOnBodies(bodies, allBodies, ref unchangedBodyIds, component, ref progress, 0.001,
                        ref SynchronizationProgressUpdate, ref SynchronizationProgressDescriptionUpdate, component == null);
                    // Curve features (3D curves, helices, composite and imported curves): their
                    // edges and vertices are labelled as virtual wire bodies.
                    Feature firstFeature = component == null ? solidWorksDoc.FirstFeature() : component.FirstFeature();
                    if (firstFeature != null && WireframeAssociativity.CheckGeometryForCurveFeatures(firstFeature))
                    {
                        Dictionary<byte[], int> curveStamps;
                        Dictionary<byte[], List<object>> curveEdges = WireframeAssociativity.ProcessGeometryCurveFeatureEdges(firstFeature, extension, out curveStamps);
                        Dictionary<byte[], List<object>> curveVertices = WireframeAssociativity.ProcessGeometryCurveFeatureVertices(curveEdges);
                        WireframeAssociativity.ProcessGeometryCurveFeatureAssociativity(curveEdges, curveVertices, assocGlobalMap, extension, ref visibleBodies, component, curveStamps, true);
                        foreach (KeyValuePair<byte[], List<object>> curve in curveEdges)
                        {
                            foreach (object edge in curve.Value)
                            {
                                edgeDictionary.Add(curve.Key, edge);
                            }
                        }
                    }
                    if (visibleBodies == 0)
                    {
                        continue;
                    }
                    anyBodies = true;

                    var cadProperty = new CADProperty();
                    if (component == null)
                    {
                        var empty = new List<string>();
                        customSelections.GetCustomSelectionPart(ref empty, cadProperty);
                        if (SelectionTransferHandler != null)
                        {
                            MaterialSelections.GetMaterialSelectionPart(solidWorksDoc, (PartDoc)solidWorksDoc, SelectionTransferHandler, assocGlobalMap, edgeDictionary, cadProperty, sendMaterialProps);
                        }
                    }
                    else
                    {
                        var empty = new List<string>();
                        customSelections.GetCustomSelectionAssembly(component, ref empty, ref foundSelections, cadProperty);
                        emptySelections[component] = empty;
                        if (SelectionTransferHandler != null)
                        {
                            MaterialSelections.GetMaterialSelectionAssembly(solidWorksDoc, component, SelectionTransferHandler, assocGlobalMap, bodies, edgeDictionary, cadProperty, sendMaterialProps);
                        }
                    }

                    // The bodies written: all visible ones, or only those not reported unchanged.
                    var exported = new List<IBody2>();
                    var unchanged = new List<string>();
                    foreach (IBody2 body in bodies)
                    {
                        if (!body.Visible)
                        {
                            continue;
                        }
                        if (allBodies || !unchangedBodyIds.Contains(BodyId(assocGlobalMap, body, extension)))
                        {
                            exported.Add(body);
                        }
                        else
                        {
                            unchanged.Add(BodyId(assocGlobalMap, body, extension));
                        }
                    }

                    string geometryFile;
                    string textFile;
                    // Numbered by the text files, which every part or component gets.
                    GetTempFileName(TextFileExtension, out textFile, GeometryFileExtension, out geometryFile);
                    if (exported.Count > 0)
                    {
                        ExportBodies(component == null ? solidWorksDoc : (IModelDoc2)component.GetModelDoc2(), bodies, exported, geometryFile);
                        files.Add(geometryFile);
                    }

                    var text = new StringBuilder();
                    text.AppendLine("Version: 1");
                    text.AppendLine("LengthUnit: " + lengthUnit);
                    text.AppendLine("Transform: " + string.Join(",", (component == null ? new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 } : (double[])component.Transform2.ArrayData)
                        .Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
                    text.AppendLine("InstanceID: " + (component == null ? solidWorksDoc.GetTitle() : component.Name2));
                    foreach (IBody2 body in exported)
                    {
                        text.AppendLine("BodyId: " + BodyId(assocGlobalMap, body, extension));
                    }
                    foreach (string bodyId in unchanged)
                    {
                        text.AppendLine("UnchangedBodyId: " + bodyId);
                    }
                    // In an assembly the selections found in no component are reported once, below.
                    cadProperty.WriteText(text, component == null ? null : component.Name2, component == null);
                    File.WriteAllText(textFile, text.ToString());
                    files.Add(textFile);
                    if (firstTextFile == null)
                    {
                        firstTextFile = textFile;
                    }
                }

                if (!anyBodies)
                {
                    _lastError = "No_geometry_to_export";
                    return new List<string>();
                }
                if (docType == (int)swDocumentTypes_e.swDocASSEMBLY && emptySelections.Count > 0)
                {
                    List<string> notFound = SwUtils.GetAssemblyEmptySelectionsList(emptySelections, foundSelections);
                    if (notFound.Count > 0)
                    {
                        var text = new StringBuilder(File.ReadAllText(firstTextFile));
                        SwUtils.AddEmptySelectionsToStrBuildr(ref text, notFound, null, solidWorksDoc, "");
                        text.AppendLine();
                        File.WriteAllText(firstTextFile, text.ToString());
                    }
                }

                assocGlobalMap.removeUnMatchedBodyMaps();
                if (!string.IsNullOrEmpty(assocFileName))
                {
                    AssocHelper.StoreAssocMap(assocFileName, assocGlobalMap);
                }

                int errorCount;
                int warningCount;
                SwUtils.RetrieveNumberOfErrorsAndWarnings(extension, out errorCount, out warningCount);
                _lastError = errorCount > 0 || warningCount > 0
                    ? string.Format("The_document_has_rebuild_errors_or_warnings: {0} error(s), {1} warning(s)", errorCount, warningCount)
                    : string.Empty;
                return files;
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
                _lastError = "Geometry_export_failed: " + ex.Message;
                return new List<string>();
            }
        }

        /// <summary>
        /// "BodyMin&lt;type&gt;$&lt;label&gt;", the id the selections use for a body.
        /// </summary>
        private static string BodyId(AssocGlobalMap assocGlobalMap, IBody2 body, ModelDocExtension extension)
        {
            AssocBodyMap assocBodyMap = assocGlobalMap.getBodyAssocMap(body, extension, new byte[0], false);
            return string.Format("BodyMin{0}${1}", assocBodyMap.BodyMinLabelType, assocBodyMap.BodyMinLabel);
        }

        /// <summary>
        /// Writes the document's shown bodies to the geometry file; the bodies not to be written are
        /// hidden for the time of the export. The entity names (the labels) go with the bodies.
        /// </summary>
        private static void ExportBodies(IModelDoc2 document, object[] bodies, List<IBody2> exported, string geometryFile)
        {
            var hidden = new List<IBody2>();
            foreach (IBody2 body in bodies)
            {
                if (body.Visible && !exported.Contains(body))
                {
                    body.HideBody(true);
                    hidden.Add(body);
                }
            }
            try
            {
                int errors = 0;
                int warnings = 0;
                if (!document.Extension.SaveAs(geometryFile, 0, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
                {
                    throw new IOException("Export to " + geometryFile + " failed (error " + errors + ")");
                }
            }
            finally
            {
                foreach (IBody2 body in hidden)
                {
                    body.HideBody(false);
                }
            }
        }
    }
}
