/*
 * Reads integer labels that are stored as the "label" string parameter of SOLIDWORKS attributes.
 * An attribute counts only when its feature is of type "Attribute" and its name contains
 * "RENNETOR". The factory walks the feature tree and keeps the definition of the first such
 * attribute. GetAttribLabel then uses that definition to find a label on any entity.
 * GetHighestLabel scans every matching attribute feature again, independently of the stored
 * definition.
 */
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using SolidWorks.Interop.sldworks;
using System;
namespace Rennetor.ComAddIn.ZalviTia
{
    public class AssocAttribTranslator
    {
        /// <summary>
        /// Document whose feature tree GetHighestLabel walks.
        /// </summary>
        IModelDoc2 _modelDoc2;
        /// <summary>
        /// Definition looked up on entities by GetAttribLabel; all its lookups depend on the first
        /// matching feature found by the factory.
        /// </summary>
        AttributeDef _attributeDef;
        /// <summary>
        /// Parameter name read on every attribute, both in the whole-tree scan and in the
        /// per-entity lookup.
        /// </summary>
        private const string labelParameter = "label";

        private AssocAttribTranslator(IModelDoc2 modelDoc2, AttributeDef attributeDef)
        {
            _modelDoc2 = modelDoc2;
            _attributeDef = attributeDef;
        }

        /// <summary>
        /// Uses the definition of the first attribute feature whose name contains "RENNETOR";
        /// returns null when the document has none, so callers must check.
        /// </summary>
        public static AssocAttribTranslator TryCreateAssocAttribTranslator(IModelDoc2 modelDoc2)
        {
            IFeature swFeature = modelDoc2.FirstFeature();
            while (swFeature != null)
            {
                // Features are visited in feature-tree order and the loop returns on the first
                // match, so later matching features never provide the definition.
                if (swFeature.GetTypeName2() == "Attribute" && swFeature.Name.Contains("RENNETOR"))
                {
                    IAttribute swAttrib = swFeature.GetSpecificFeature2();
                    AttributeDef attribDef = swAttrib.GetDefinition();
                    return new AssocAttribTranslator(modelDoc2, attribDef);
                }
                swFeature = swFeature.GetNextFeature();
            }
            return null;
        }

        public int GetHighestLabel()
        {
            // Starting at 0 means a document without labels returns 0, and negative labels never
            // raise the result.
            int highestLabel = 0;
            IFeature swFeature = _modelDoc2.FirstFeature();
            while (swFeature != null)
            {
                if (swFeature.GetTypeName2() == "Attribute" && swFeature.Name.Contains("RENNETOR"))
                {
                    IAttribute swAttrib = swFeature.GetSpecificFeature2();
                    if (swAttrib != null)
                    {
                        IParameter labelParam = swAttrib.GetParameter(labelParameter);
                        if (labelParam != null)
                        {
                            string labelString = labelParam.GetStringValue();
                            // Int32.Parse throws FormatException or OverflowException on text that
                            // is not a 32-bit integer, and that exception ends the whole scan.
                            if (labelString != null && Int32.Parse(labelString) > highestLabel)
                            {
                                highestLabel = Int32.Parse(labelString);
                            }
                        }
                    }
                }
                swFeature = swFeature.GetNextFeature();
            }
            return highestLabel;
        }

        public int GetAttribLabel(IEntity entity)
        {
            // Instance 0 asks for the first attribute of the stored definition attached to this
            // entity.
            IAttribute swAttrib = entity.IFindAttribute(_attributeDef, 0);
            if (swAttrib != null)
            {
                IParameter parameter = swAttrib.GetParameter(labelParameter);
                if (parameter != null)
                {
                    var labelString = parameter.GetStringValue();
                    if (labelString != null)
                    {
                        return Int32.Parse(labelString);
                    }
                }
            }
            // -1 is returned when the entity has no attribute, no label parameter or a null value,
            // which keeps it apart from the real label 0.
            return -1;
        }
    }
}
