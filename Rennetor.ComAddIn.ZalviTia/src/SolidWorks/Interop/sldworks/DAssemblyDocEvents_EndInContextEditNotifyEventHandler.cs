/*
 * Handler signature for the end of in-context editing: takes the edited document as an IDispatch
 * object and an int type, and returns int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DAssemblyDocEvents_EndInContextEditNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object docBeingEdited, int DocType);
}
