// Stand-in for the SolidWorks interop assembly SolidWorks.Interop.swpublished: the interfaces an add-in implements
// for the host (the add-in itself and the property manager page handler).
namespace SolidWorks.Interop.swpublished
{
	/// <summary>The add-in class the host creates and connects.</summary>
	public interface ISwAddin
	{
		bool ConnectToSW(object ThisSW, int Cookie);
		bool DisconnectFromSW();
	}

	/// <summary>Callbacks of a property manager page, called by the host when the user works the page.</summary>
	public interface IPropertyManagerPage2Handler9
	{
		void AfterActivation();
		void AfterClose();
		void OnClose(int Reason);
		bool OnHelp();
		bool OnPreviousPage();
		bool OnNextPage();
		bool OnPreview();
		void OnWhatsNew();
		void OnUndo();
		void OnRedo();
		bool OnTabClicked(int Id);
		void OnGroupExpand(int Id, bool Expanded);
		void OnGroupCheck(int Id, bool Checked);
		void OnCheckboxCheck(int Id, bool Checked);
		void OnOptionCheck(int Id);
		void OnButtonPress(int Id);
		void OnTextboxChanged(int Id, string Text);
		void OnNumberboxChanged(int Id, double Value);
		void OnComboboxEditChanged(int Id, string Text);
		void OnComboboxSelectionChanged(int Id, int Item);
		void OnListboxSelectionChanged(int Id, int Item);
		void OnSelectionboxFocusChanged(int Id);
		void OnSelectionboxListChanged(int Id, int Count);
		void OnSelectionboxCalloutCreated(int Id);
		void OnSelectionboxCalloutDestroyed(int Id);
		bool OnSubmitSelection(int Id, object Selection, int SelType, ref string ItemText);
		int OnActiveXControlCreated(int Id, bool Status);
		void OnSliderPositionChanged(int Id, double Value);
		void OnSliderTrackingCompleted(int Id, double Value);
		bool OnKeystroke(int Wparam, int Message, int Lparam, int Id);
		void OnPopupMenuItem(int Id);
		void OnPopupMenuItemUpdate(int Id, ref int retval);
		void OnGainedFocus(int Id);
		void OnLostFocus(int Id);
		int OnWindowFromHandleControlCreated(int Id, bool Status);
		void OnListboxRMBUp(int Id, int PosX, int PosY);
		void OnNumberBoxTrackingCompleted(int Id, double Value);
	}
}
