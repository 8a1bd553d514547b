/*
 * Handler signature that takes the edited feature and its sketch, both as IDispatch objects, and
 * returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_FeatureSketchEditPreNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object EditFeature, [MarshalAs(UnmanagedType.IDispatch)] object featureSketch);
}
