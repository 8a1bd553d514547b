namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// Raised without arguments when the part writes to its storage store.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_SaveToStorageStoreNotifyEventHandler")]
  public delegate int DPartDocEvents_SaveToStorageStoreNotifyEventHandler();
}
