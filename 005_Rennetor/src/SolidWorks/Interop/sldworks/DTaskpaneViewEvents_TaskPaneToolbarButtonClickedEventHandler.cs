namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  /// <summary>
  /// ButtonIndex tells which task pane toolbar button was clicked.
  /// </summary>
  [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DTaskpaneViewEvents_TaskPaneToolbarButtonClickedEventHandler")]
  public delegate int DTaskpaneViewEvents_TaskPaneToolbarButtonClickedEventHandler(int ButtonIndex);
}
