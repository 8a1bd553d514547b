// Stand-in for the SolidWorks interop assembly SolidWorks.Interop.sldworks: members the add-in calls that the first
// commit's own declarations (Rennetor.ComAddIn.ZalviTia/src/SolidWorks/Interop/sldworks) lack, added to those partial interfaces.
namespace SolidWorks.Interop.sldworks
{
	public partial interface IBody2
	{
		Face2 GetFirstFace();
		void HideBody(bool Hide);
	}

	public partial interface ISelectionMgr
	{
		/// <summary>Selection colours per mark, read and set by index.</summary>
		[System.Runtime.CompilerServices.IndexerName("SelectionColor")]
		int this[int PropId] { get; set; }
		int AddSelectionListObjects(object Objects, SelectData Data);
		bool SetSelectedObjectMark(int AtIndex, int Mark, int Action);
	}

	public partial interface IPropertyManagerPageSelectionbox
	{
		/// <summary>The texts of the box's items; the add-in reads ItemText[0].</summary>
		string[] ItemText { get; }
	}
}
