/*
 * Converts a SolidWorks object into a SelectionEntity type number by testing its interfaces in a
 * fixed order, with the first match deciding the result.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Different representations of a SolidWorks entity type.
    /// </summary>
    public static class EntityTypeHandler
    {
        /// <summary>
        /// Maps a SolidWorks entity to SelectionEntity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static int GetEntityType(object entity)
        {
           
            // Faces, edges and vertices are tested before the general IEntity case, so they get
            // their SelectionEntity constants.
            if (entity is IFace2)
            {
                return SelectionEntity.FACE;
            }
            else if (entity is IEdge)
            {
                return SelectionEntity.EDGE;
            }
            else if (entity is IVertex)
            {
                return SelectionEntity.VERTEX;
            }
            else if (entity is Surface)
            {
                // A Surface object is classed as a surface body without inspecting a body.
                return SelectionEntity.SURFACEBODY;
            }
            else if (entity is IBody2)
            {
                // The int returned by IBody2.GetType decides the class: a sheet body counts as a
                // surface body, and any other body type counts as a solid body.
                if ((entity as IBody2).GetType() == (int)swBodyType_e.swSheetBody)
                {
                    return SelectionEntity.SURFACEBODY;
                }
                return SelectionEntity.SOLIDBODY;
            }
            else if (entity is IFeature)
            {
                return SelectionEntity.BODYFEATURE;
            }
            else if (entity is IComponent2)
            {
                return SelectionEntity.COMPONENT;
            }
            else if (entity is IEntity)
            {
                // Objects that are only IEntity return the number IEntity.GetType reports, not a
                // SelectionEntity constant.
                return (entity as IEntity).GetType();
            }

            // Reached for null or for any unmatched object.
            return -1;
        }

    }
}
