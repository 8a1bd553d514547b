/*
 * Handler signature that takes the stop feature as an IDispatch object after regeneration and
 * returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DPartDocEvents_RegenPostNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object stopFeature);
}
