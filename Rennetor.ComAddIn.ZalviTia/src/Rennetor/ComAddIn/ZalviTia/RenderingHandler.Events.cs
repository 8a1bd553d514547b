/*
 * Hooks and unhooks one model view's render, buffer-swap, layer-0, repaint, destroy and print
 * notifies, plus the part or assembly document's selection pre-notify, to the handlers held in
 * this class's fields. The flag _renderEventsAttached records whether the set is on, so attach and
 * detach must alternate: each adds or removes the whole set once, and an unmatched call returns
 * without touching any event.
 */
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia
{
   internal partial class RenderingHandler
   {
      /// <summary>
      /// Hooks the view's render events and the document's selection pre-notify; a second call
      /// while attached does nothing.
      /// </summary>
      internal void AttachRenderingEvents()
      {
         // Without a ModelView there is nothing to hook, and the flag stays false.
         var modelView = _iModelView as ModelView;
         if (modelView == null || _renderEventsAttached)
            return;

         modelView.GraphicsRenderPostNotify += _dModeEventsGraphicsRenderPostNotify;
         modelView.BufferSwapNotify += _dModeEventsBufferSwapNotify;
         modelView.RenderLayer0Notify += _dModeEventsRenderLayer0Notify;
         modelView.RepaintPostNotify += _dModeEventsRepaintPostNotify;
         modelView.DestroyNotify2 += _dModeEventsDestroyNotify2;
         modelView.RepaintNotify += _dModeEventsRepaintNotify;
         modelView.PrintNotify += _dModeEventsPrintNotify;

         // Both casts are tried; for a document that is neither a part nor an assembly, only the
         // view events above are hooked.
         var partDoc = _rennetorModelDoc as PartDoc;
         if (partDoc != null)
            partDoc.UserSelectionPreNotify += _UserSelectionPreNotify;
         var assemblyDoc = _rennetorModelDoc as AssemblyDoc;
         if (assemblyDoc != null)
            assemblyDoc.UserSelectionPreNotify += _UserSelectionPreNotify;

         // If this flag were not set, a repeated attach would add every handler again and each
         // notify would run it twice.
         _renderEventsAttached = true;
      }

      internal void DetachRenderingEvents()
      {
         var modelView = _iModelView as ModelView;
         // Nothing was attached, so nothing is removed.
         if (modelView == null || !_renderEventsAttached)
            return;

         modelView.GraphicsRenderPostNotify -= _dModeEventsGraphicsRenderPostNotify;
         modelView.BufferSwapNotify -= _dModeEventsBufferSwapNotify;
         modelView.RenderLayer0Notify -= _dModeEventsRenderLayer0Notify;
         modelView.RepaintPostNotify -= _dModeEventsRepaintPostNotify;
         modelView.DestroyNotify2 -= _dModeEventsDestroyNotify2;
         modelView.RepaintNotify -= _dModeEventsRepaintNotify;
         modelView.PrintNotify -= _dModeEventsPrintNotify;

         var partDoc = _rennetorModelDoc as PartDoc;
         if (partDoc != null)
            partDoc.UserSelectionPreNotify -= _UserSelectionPreNotify;
         var assemblyDoc = _rennetorModelDoc as AssemblyDoc;
         if (assemblyDoc != null)
            assemblyDoc.UserSelectionPreNotify -= _UserSelectionPreNotify;

         // Cleared so that a later AttachRenderingEvents hooks the whole set again.
         _renderEventsAttached = false;
      }
   }
}
