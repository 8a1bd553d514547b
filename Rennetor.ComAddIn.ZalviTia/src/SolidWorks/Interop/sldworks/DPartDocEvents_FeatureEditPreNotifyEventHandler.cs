/*
 * Handler signature that takes the feature about to be edited as an IDispatch object and returns
 * int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_FeatureEditPreNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object EditFeature);
}
