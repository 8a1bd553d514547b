namespace Rennetor.ComAddIn.ZalviTia
{
	/// <summary>
	/// Handed to SOLIDWORKS as the add-in callback object, so every public method here must keep
	/// its exact name and signature for the string callbacks to find it.
	/// </summary>
	public class LiveLinkCallbackHandler
	{
		private zalvitia.UIinitializer.ParameterAndSelectionsInitializer _ParameterAndSelectionsUI;

		SolidWorks.Interop.sldworks.ISldWorks SwApp
		{
			// Read through the static add-in property on each use, so it must be set before this
			// handler is constructed.
			get { return SwAddin.SwApp; }
		}

		public LiveLinkCallbackHandler( int addinId
			,zalvitia.UIinitializer.ParameterAndSelectionsInitializer parameterAndSelectionTransferUI
			)
		{
			// Assigned before registering the callback so no callback can reach a null field.
			_ParameterAndSelectionsUI = parameterAndSelectionTransferUI;

			// Set the callback object
			SwApp.SetAddinCallbackInfo (0, this, addinId);
		}


		// Callback for opening parameter transfer PM page
		public void ShowParametersPMPageCallback ()
		{
			_ParameterAndSelectionsUI.ShowParametersPMPageCallback();
		}


		// Callback for adding selected dimensions to the transfer list
		public void AddDimensionsToTransferListCallback ()
		{
			_ParameterAndSelectionsUI.AddDimensionsToTransferListCallback();
		}


		// Enable state for opening the parameters PM page (through top menu)
		public int EnableOpenParametersPMPageTopMenuItem ()
		{
			// Returns the value SOLIDWORKS reads as the menu item's enable state; this class
			// passes it through unchanged.
			return _ParameterAndSelectionsUI.EnableOpenParametersPMPageTopMenuItem();
		}


		// Enable state for showing the parameters PM page
		public int EnableShowParametersPMPageItem ()
		{
			return _ParameterAndSelectionsUI.EnableShowParametersPMPageItem();
		}


		// Enable state for adding a dimension to the transfer list
		// Controls when the context menu item "Add dimension to transfer list" is enabled.
		public int EnableAddDimensionToTransferListItem ()
		{
			return _ParameterAndSelectionsUI.EnableAddDimensionToTransferListItem();
		}


		// Callback for opening the selections PM page
		public void ShowSelectionsPMPageCallback ()
		{
			_ParameterAndSelectionsUI.ShowSelectionsPMPageCallback();
		}


		// Enable state for opening the selections PM page (through top menu)
		public int EnableOpenSelectionsPMPageTopMenuItem ()
		{
			return _ParameterAndSelectionsUI.EnableOpenSelectionsPMPageTopMenuItem();
		}

	}
}
