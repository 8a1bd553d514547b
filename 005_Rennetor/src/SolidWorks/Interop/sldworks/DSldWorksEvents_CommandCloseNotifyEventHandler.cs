namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Receives the command id and the reason for closing as ints.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_CommandCloseNotifyEventHandler")]
  public delegate int DSldWorksEvents_CommandCloseNotifyEventHandler(int Command, int reason);
}
