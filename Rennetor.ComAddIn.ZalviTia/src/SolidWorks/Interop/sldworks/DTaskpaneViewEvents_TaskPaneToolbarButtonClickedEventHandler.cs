/*
 * Handler signature that takes the int index of the clicked task-pane toolbar button and returns
 * int.
 */
namespace SolidWorks.Interop.sldworks
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  public delegate int DTaskpaneViewEvents_TaskPaneToolbarButtonClickedEventHandler(int ButtonIndex);
}
