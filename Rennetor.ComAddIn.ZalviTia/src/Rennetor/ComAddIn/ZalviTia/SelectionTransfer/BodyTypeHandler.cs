namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Structure class that handles body type for SelectionTransfer class.
    /// </summary>
    /// <remarks></remarks>
  public static class BodyTypeHandler
  {
    /// <summary>
    /// body tye を取得する
    /// </summary>
    /// <param name="body">body</param>
    /// <returns>body type</returns>
    public static int GetBodyType(object body)
    {
      // A Surface object is treated as a surface body before the IBody2 check.
      if (body is SolidWorks.Interop.sldworks.Surface)
      {
        return SelectionEntity.SURFACEBODY;
      }
      // For upcasting from an ISurface interface reference, use the ISurface::IGetBody method.
      if (body is SolidWorks.Interop.sldworks.IBody2)
      {
        // A body type of 1 means a sheet body, which is classified as a surface body; every other
        // body type is classified as solid.
        return ((SolidWorks.Interop.sldworks.IBody2)body).GetType() == (int)SolidWorks.Interop.swconst.swBodyType_e.swSheetBody
                 ? SelectionEntity.SURFACEBODY
                 : SelectionEntity.SOLIDBODY;
      }
      //  Use the IBodyFeature::GetDefinition method to get the IBody2 object
      //  that contains the definition, or use the IBodyFeature::GetBodies or
      //  IPart2::GetBodies2 method to get an array of solid or sheet body objects.
      if (body is SolidWorks.Interop.sldworks.IFeature)
      {
        // A feature is cast to IEntity here. An entity type of 118 is classified as a body folder,
        // and any other type as a body feature.
        return ((SolidWorks.Interop.sldworks.IEntity)body).GetType() == (int)SolidWorks.Interop.swconst.swSelectType_e.swSelBODYFOLDER
                 ? SelectionEntity.BODYFOLDER
                 : SelectionEntity.BODYFEATURE;
      }
      // Use the IComponent2::IGetModelDoc method to get the specified part
      // document, then use the IPartDoc::GetBodyForFeature method to
      // get the body feature for the feature in the model.
      if (body is SolidWorks.Interop.sldworks.IComponent2)
      {
        return SelectionEntity.COMPONENT;
      }
      // Any other entity returns its raw entity type, and a non-entity returns -1.
      return body is SolidWorks.Interop.sldworks.IEntity
               ? ((SolidWorks.Interop.sldworks.IEntity)body).GetType()
               : -1;
    }
  }
}
