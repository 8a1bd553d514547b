/*
 * Connects a SOLIDWORKS model view to the CsCommands renderer, using one render mode to choose
 * what each side draws. UpdateRendering sets the view display mode and a set of flags for the
 * chosen mode, and handles rendering events between redraws. The handlers read those flags and
 * pass the desktop tag to CsCommands to draw the scene or its decorations, or to report repaints
 * and destruction. In MIXED mode, display-mode changes made in the view are stored and sent on as
 * a mesh view state. The static _SuspendRedraw flag is shared by every instance and stops redraws
 * and world-scale updates.
 */
using System;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.Communication;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ZalviTia.UserSettings;
using Rennetor.LiveLink.SOLIDWORKS.Core;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SwConst = SolidWorks.Interop.swconst;

namespace Rennetor.ComAddIn.ZalviTia
{
   /// <summary>
   /// Renders the additional graphics for the mesh view.
   /// </summary>
   internal partial class RenderingHandler : Base
   {
      /// <summary>
      /// The values 0, 1 and 2 are compared as plain ints against _renderMode, so any other int
      /// matches no mode.
      /// </summary>
      public enum RenderModeEnum
      {
         NOCOMSOLGEOM = 0,
         MIXED = 1,
         NOHOSTGEOM = 2
      }

      #region Public Variables

      /// <summary>
      /// Static, so setting it on one handler suspends redraws and SetRenderMode's scale update in
      /// all of them.
      /// </summary>
      public static bool _SuspendRedraw;

      #endregion Public Variables

      #region Private Variables

      private readonly IModelDoc2 _rennetorModelDoc;

      private IModelView _iModelView;

      private int _renderMode;

      private bool _renderPhysicsSymbols = true;

      private bool _symbolsRenderMode;

      private bool _renderSWSelections = true;

      /// <summary>
      /// Display mode to restore when MIXED is entered again, kept in step by
      /// setRennetorModelViewState and by dynamic-push repaints in MIXED mode.
      /// </summary>
      private int _lastMeshViewState;

      private readonly string _desktopTag;

      private bool _renderMeshAndSWgeometry;

      private bool _renderSWgeometry = true;

      private bool _renderEventsAttached;

      private bool renderResult;

      private GeomHandler _geomHandler;

      private bool disposed;

      #endregion Private Variables

      #region Constructors

      public RenderingHandler(IModelDoc2 rennetorModelDoc, string desktopTag, bool loadSystemFonts, int viewState, GeomHandler geomHandler)
      {
         try
         {
            _desktopTag = desktopTag;
            _rennetorModelDoc = rennetorModelDoc;

            // If ActiveView is null or any step throws, the exception is logged and the fields
            // after that step, including _geomHandler, keep their defaults.
            _iModelView = (IModelView) _rennetorModelDoc.ActiveView;
            _iModelView.DisplayMode = viewState;

            _renderMode = (int)RenderModeEnum.NOCOMSOLGEOM;

            // Read back from the view after setting it, so the stored state is whatever the view
            // reports rather than the raw viewState argument.
            _lastMeshViewState = _iModelView.DisplayMode;
            _geomHandler = geomHandler;
         }
         catch (Exception ex)
         {
            DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.Warning);
         }
      }

      #endregion Constructors

      #region Public Methods

      public void SetRenderMode(int renderMode)
      {
         _renderMode = renderMode;

         // Only the two modes that show SOLIDWORKS geometry refresh the world scale. NOHOSTGEOM
         // skips it.
         if (_renderMode == (int)RenderModeEnum.NOCOMSOLGEOM || _renderMode == (int)RenderModeEnum.MIXED)
         {
            if(!_SuspendRedraw)
               UpdateWorldScale();
         }

         UpdateRendering();
      }

      public void UpdateWorldScale()
      {
         try
         {
            var scale1 = _geomHandler.GetSolidWorksDocScale();
            // GetSolidWorksDocScale can return null, and the SetWorldScale delegate may not be
            // set. Either case leaves the scale unchanged.
            if (CsCommands.SetWorldScale != null && scale1 != null)
            {
               CsCommands.SetWorldScale((float)Convert.ToSingle(scale1.Value));
            }
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }
      }

      /// <summary>
      /// The new value is read at the next post-notify render. A later UpdateRendering copies it
      /// again only in NOCOMSOLGEOM mode and resets it to false in the other two modes.
      /// </summary>
      public void SetSymbolsRenderMode(bool symbolsRenderMode)
      {
         _symbolsRenderMode = symbolsRenderMode;
         _renderPhysicsSymbols = _symbolsRenderMode;
         return;
      }

      public void OnDocChange(int docCategory)
      {
         // Category 0 brings the rendering up to date. Any other category calls
         // DetachRenderingEvents, so this view stops drawing until the next update.
         if (docCategory == 0)
            UpdateRendering();
         else
            DetachRenderingEvents();
      }

      #endregion Public Methods

      #region Private Methods

      private void UpdateRendering()
      {
         try
         {
            // The first redraw runs between detach and attach, before the flags below change. The
            // final redraw then runs with the handlers attached and the new flags in place.
            DetachRenderingEvents();

            RedrawActiveView();

            AttachRenderingEvents();

            // Example: mode 1 (MIXED) restores the stored display mode, and the layer-0 handler
            // draws the scene under the SOLIDWORKS geometry. An unknown mode leaves all flags and
            // the display mode as they were but still redraws.
            switch (_renderMode)
            {
               case (int) RenderModeEnum.NOCOMSOLGEOM:
                  _iModelView.DisplayMode = (int) SwConst.swViewDisplayMode_e.swViewDisplayMode_ShadedWithEdges;
                  _renderSWSelections = true;
                  _renderMeshAndSWgeometry = false;
                  _renderSWgeometry = true;
                  _renderPhysicsSymbols = _symbolsRenderMode;
                  _geomHandler.ToggleCurveGeometry(true);
                  break;
               case (int) RenderModeEnum.MIXED:
                  _iModelView.DisplayMode = _lastMeshViewState;
                  _renderSWSelections = true;
                  _renderMeshAndSWgeometry = true;
                  _renderSWgeometry = false;
                  _renderPhysicsSymbols = false;
                  _geomHandler.ToggleCurveGeometry(true);
                  break;
               case (int) RenderModeEnum.NOHOSTGEOM:
                  _iModelView.DisplayMode = (int) SwConst.swViewDisplayMode_e.swViewDisplayMode_Wireframe;
                  _renderSWSelections = false;
                  _renderMeshAndSWgeometry = false;
                  _renderSWgeometry = false;
                  _renderPhysicsSymbols = false;
                  _geomHandler.ToggleCurveGeometry(false);
                  break;
            }

            RedrawActiveView();
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }
      }

      /// <summary>
      /// Draws the scene and decorations after the SOLIDWORKS pass, but only while physics symbols
      /// are on. This means only NOCOMSOLGEOM after an update, or any mode after
      /// SetSymbolsRenderMode(true).
      /// </summary>
      private int _dModeEventsGraphicsRenderPostNotify()
      {
         try
         {
            if (_renderPhysicsSymbols)
            {
               renderResult = CsCommands.RenderScene(_desktopTag);
               CsCommands.RenderDecorations(_desktopTag);
            }
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }

         return 0;
      }

      private int _dModeEventsBufferSwapNotify()
      {
         return 0;
      }

      /// <summary>
      /// Three cases. MIXED draws the scene only and returns 0. NOHOSTGEOM, where neither flag is
      /// set, draws the scene and decorations and returns 1. NOCOMSOLGEOM draws nothing here and
      /// returns 0.
      /// </summary>
      private int _dModeEventsRenderLayer0Notify()
      {
         try
         {
            if (_renderMeshAndSWgeometry)
            {
               renderResult = CsCommands.RenderScene(_desktopTag);
            }
            else if (!_renderSWgeometry)
            {
               renderResult = CsCommands.RenderScene(_desktopTag);

               CsCommands.RenderDecorations(_desktopTag);

               return 1;
            }
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }

         return 0;
      }

      private int _dModeEventsRepaintPostNotify()
      {
         try
         {
            CsCommands.RepaintNotify(_desktopTag);
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }

         return 0;
      }

      private int _dModeEventsDestroyNotify2(int DestroyType)
      {
         int ret = 0;
         try
         {
            CsCommands.DestroyNotify(_desktopTag);
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }

         return ret;
      }

      /// <summary>
      /// Reports every repaint to CsCommands, then lets UpdateMeshViewState decide whether the
      /// display mode is passed on.
      /// </summary>
      private int _dModeEventsRepaintNotify(int paintType)
      {
         try
         {
            CsCommands.RepaintNotify(_desktopTag);

            UpdateMeshViewState(paintType);
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }

         return 0;
      }

      private void UpdateMeshViewState(int paintType)
      {
         try
         {
            // Only dynamic-push passes in MIXED mode record a display mode. Other passes and modes
            // leave _lastMeshViewState untouched.
            if (_renderMode != (int)RenderModeEnum.MIXED)
               return;

            if (paintType != (int)SwConst.swPaintPasses_e.swPaintPassDynamicPush)
               return;

            _lastMeshViewState = _iModelView.DisplayMode;

            String viewState = String.Empty;
            // Example: ShadedWithEdges and HiddenLinesGrayed both map to "SHEETSLINES". Any
            // display mode not listed returns before ChangeMeshViewState, although
            // _lastMeshViewState has already been updated.
            switch (_iModelView.DisplayMode)
            {
               case (int)SwConst.swViewDisplayMode_e.swViewDisplayMode_Shaded:
                  viewState = "SHEETS";
                  break;
               case (int)SwConst.swViewDisplayMode_e.swViewDisplayMode_ShadedWithEdges:
                  viewState = "SHEETSLINES";
                  break;
               case (int)SwConst.swViewDisplayMode_e.swViewDisplayMode_HiddenLinesGrayed:
                  viewState = "SHEETSLINES";
                  break;
               case (int)SwConst.swViewDisplayMode_e.swViewDisplayMode_HiddenLinesRemoved:
                  viewState = "LINES";
                  break;
               case (int)SwConst.swViewDisplayMode_e.swViewDisplayMode_Wireframe:
                  viewState = "LINES";
                  break;
               default:
                  return;
            }

            CsCommands.ChangeMeshViewState(viewState);
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }
      }

      /// <summary>
      /// Sets the view and the remembered MIXED display mode together, so a later switch to MIXED
      /// restores this value.
      /// </summary>
      public void setRennetorModelViewState(int displayMode)
      {
         try
         {
            _iModelView.DisplayMode = displayMode;
            _lastMeshViewState = displayMode;
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }
      }

      private int _dModeEventsPrintNotify(long pDC)
      {
         int ret = 0;

         return ret;
      }

      /// <summary>
      /// Returns 1 whenever SOLIDWORKS selections are off, which happens only after an update into
      /// NOHOSTGEOM, and returns 0 otherwise.
      /// </summary>
      private int _UserSelectionPreNotify(int seltype)
      {
         if (!_renderSWSelections)
            return 1;
         else
            return 0;
      }

      public void RedrawActiveView()
      {
         // Callers such as UpdateRendering still change flags and display modes while redraws are
         // suspended. Only the window redraw is skipped.
         if (_SuspendRedraw)
            return;

         try
         {
            _rennetorModelDoc.WindowRedraw();
         }
         catch (Exception ex)
         {
            DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
         }
      }

      #endregion Private Methods

      #region IDisposable

      protected override void Dispose(bool disposing)
      {
         // The flag ensures events are detached only once, even if Dispose runs more than once.
         // The base Dispose is still called on every call.
         if (!disposed)
         {
            DetachRenderingEvents();

            disposed = true;
         }

         base.Dispose(disposing);
      }

      #endregion IDisposable
   }
}
