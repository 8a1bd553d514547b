// Stand-in for the SolidWorks interop assembly SolidWorks.Interop.sldworks: the host's object model, only the
// members the add-in calls. Each IX interface has a coclass-style X interface deriving from it (events sit on X),
// so one managed object of the host stand-in (stubs/SolidWorks/Host) can be cast to both. Results the add-in uses
// as typed values have their exact type (arrays as object[]); results it reads late-bound are dynamic.
namespace SolidWorks.Interop.sldworks
{
	using System;

	/// <summary>
	/// Declares signatures only, with no bodies, so nothing here behaves like the host. It pairs
	/// each interface: the I-prefixed one carries methods and properties, and the plain-named one
	/// adds events or nothing. Some plain-named interfaces, such as Body2 and SelectionMgr, add
	/// nothing and take all their members from partial I-interfaces. The delegates return an int to
	/// whoever raises the event, and that caller decides what the value means.
	/// </summary>
	public delegate int DPartDocEvents_FileSaveNotifyEventHandler(string FileName);
	public delegate int DPartDocEvents_LoadFromStorageStoreNotifyEventHandler();
	public delegate int DPartDocEvents_UserSelectionPreNotifyEventHandler(int SelType);
	public delegate int DPartDocEvents_UserSelectionPostNotifyEventHandler();
	public delegate int DPartDocEvents_ClearSelectionsNotifyEventHandler();
	public delegate int DAssemblyDocEvents_FileSaveNotifyEventHandler(string FileName);
	public delegate int DAssemblyDocEvents_LoadFromStorageStoreNotifyEventHandler();
	public delegate int DAssemblyDocEvents_UserSelectionPreNotifyEventHandler(int SelType);
	public delegate int DAssemblyDocEvents_UserSelectionPostNotifyEventHandler();
	public delegate int DAssemblyDocEvents_ClearSelectionsNotifyEventHandler();
	public delegate int DAssemblyDocEvents_RegenPostNotify2EventHandler(object stopFeature);
	public delegate int DAssemblyDocEvents_UndoPostNotifyEventHandler();
	public delegate int DAssemblyDocEvents_FeatureEditPreNotifyEventHandler(object EditFeature);
	public delegate int DAssemblyDocEvents_FeatureSketchEditPreNotifyEventHandler(object EditFeature, object featureSketch);
	public delegate int DModelViewEvents_GraphicsRenderPostNotifyEventHandler();
	public delegate int DModelViewEvents_BufferSwapNotifyEventHandler();
	public delegate int DModelViewEvents_RenderLayer0NotifyEventHandler();
	public delegate int DModelViewEvents_RepaintPostNotifyEventHandler();
	public delegate int DModelViewEvents_DestroyNotify2EventHandler(int DestroyType);
	public delegate int DModelViewEvents_RepaintNotifyEventHandler(int paintType);
	public delegate int DModelViewEvents_PrintNotifyEventHandler(long pDC);

	public interface ISldWorks
	{
		ModelDoc2 ActiveDoc { get; }
		ModelDoc2 ActivateDoc(string Name);
		ModelDoc2 ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors);
		void CloseDoc(string Name);
		bool CloseAllDocuments(bool IncludeUnsaved);
		ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings);
		ModelDoc2 NewDocument(string TemplateName, int PaperSize, double Width, double Height);
		void ExitApp();
		object[] GetDocuments();
		int AddMenu(int DocType, string Menu, int Position);
		int AddMenuItem4(int DocType, int Cookie, string MenuItem, int Position, string MenuCallback, string MenuEnableMethod, string HintString, string BitmapFileName);
		bool AddMenuPopupItem3(int DocType, int Cookie, int SelectType, string PopupItemName, string MenuCallback, string MenuEnableMethod, string HintString, string CustomNames);
		bool RemoveMenuPopupItem2(int DocType, int Cookie, int SelectType, string PopupItemName, string MenuCallback, string MenuEnableMethod, string HintString, string CustomNames);
		bool RemoveMenu(int DocType, string MenuItemString, string CallbackFcnAndModule);
		bool AddFileOpenItem3(int Cookie, string MethodName, string Description, string Extension, string OptionLabel, string OptionMethod);
		bool AddFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType);
		bool RemoveFileOpenItem2(int Cookie, string MethodName, string Description, string Extension);
		bool RemoveFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType);
		object CreatePropertyManagerPage(string Title, int Options, object Handler, ref int Errors);
		TaskpaneView CreateTaskpaneView2(string Bitmap, string ToolTip);
		Frame Frame();
		int FrameHeight { get; set; }
		int FrameWidth { get; set; }
		int FrameLeft { get; set; }
		int FrameTop { get; set; }
		int FrameState { get; set; }
		object GetAddInObject(string clsid);
		bool SetAddinCallbackInfo(long ModuleHandle, object AddinCallbacks, int Cookie);
		int GetCookiex64(string clsid, long ModuleHandle, object AddinCallbacks);
		int LoadAddIn(string FileName);
		int UnloadAddIn(string FileName);
		CommandManager GetCommandManager(int Cookie);
		object GetMaterialDatabases();
		int GetProcessID();
		bool GetSelectionFilter(int SelType);
		void SetSelectionFilter(int SelType, bool State);
		bool GetUserProgressBar(out UserProgressBar ProgressBar);
		string RevisionNumber();
		int GetLatestSupportedFileVersion();
		string GetCurrentLanguage();
	}

	public interface SldWorks : ISldWorks
	{
		event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
		event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
		event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
		event DSldWorksEvents_CommandOpenPreNotifyEventHandler CommandOpenPreNotify;
		event DSldWorksEvents_CommandCloseNotifyEventHandler CommandCloseNotify;
	}

	public interface IFrame
	{
		object GetSubMenus(int DocType, string MenuName);
		long GetMenux64();
	}
	public interface Frame : IFrame { }

	public interface IUserProgressBar
	{
		bool Start(int LowerBound, int UpperBound, string TitleBarMessage);
		int UpdateProgress(int Position);
		bool UpdateTitle(string TitleBarMessage);
		bool End();
	}
	public interface UserProgressBar : IUserProgressBar { }

	public interface ITaskpaneView
	{
		bool DeleteView();
		object AddControl(string ProgId, string LicenseKey);
		bool DisplayWindowFromHandlex64(long Handle);
		bool AddCustomButton(string Bitmap, string Tooltip);
	}
	public interface TaskpaneView : ITaskpaneView
	{
		event DTaskpaneViewEvents_TaskPaneToolbarButtonClickedEventHandler TaskPaneToolbarButtonClicked;
	}

	public interface ICommandManager
	{
		CommandGroup CreateCommandGroup(int UserID, string Title, string ToolTip, string Hint, int Position);
		CommandTab AddCommandTab(int DocType, string Name);
		CommandTab GetCommandTab(int DocType, string Name);
		bool RemoveCommandTab(CommandTab Tab);
		object CommandTabs(int DocType);
		int GetCommandTabCount(int DocType);
	}
	public interface CommandManager : ICommandManager { }

	public interface ICommandTab
	{
		string Name { get; }
		bool Active { get; set; }
		CommandTabBox AddCommandTabBox();
		CommandTabBox AddSeparator(CommandTabBox Box, int CommandID);
	}
	public interface CommandTab : ICommandTab { }

	public interface ICommandTabBox
	{
		bool AddCommands(object CommandIDs, object TextDisplayStyles);
		int GetCommands(out object CommandIDs, out object TextDisplayStyles);
	}
	public interface CommandTabBox : ICommandTabBox { }

	public interface CommandGroup : ICommandGroup { }

	public interface IModelDoc2
	{
		int GetType();
		string GetTitle();
		string GetPathName();
		bool Visible { get; set; }
		int LengthUnit { get; set; }
		string MaterialIdName { get; set; }
		ModelDocExtension Extension { get; }
		dynamic SelectionManager { get; }
		FeatureManager FeatureManager { get; }
		ConfigurationManager ConfigurationManager { get; }
		ModelViewManager ModelViewManager { get; }
		object ActiveView { get; }
		Feature FirstFeature();
		object Parameter(string stringIn);
		EquationMgr GetEquationMgr();
		string GetEntityName(object Entity);
		int GetUserPreferenceIntegerValue(int UserPreferenceValue);
		bool SetUserPreferenceIntegerValue(int UserPreferenceValue, int Value);
		void ClearSelection2(bool All);
		void SetSaveFlag();
		void WindowRedraw();
		bool ForceRebuild3(bool TopOnly);
		object GetDependencies2(bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo);
		int Save();
		bool Save3(int Options, ref int Errors, ref int Warnings);
		void SetSaveAsFileName(string FileName);
		bool SetFeatureManagerWidth(int Width);
		int GetFeatureManagerWidth();
		void EditSketch();
		object GetActiveSketch();
	}
	public interface ModelDoc2 : IModelDoc2 { }

	/// <summary>The older document interface; the document object implements it too.</summary>
	public interface IModelDoc
	{
		int GetType();
		string GetTitle();
		string GetPathName();
		bool Save2(bool Silent);
	}

	public interface IModelDocExtension
	{
		ModelDoc2 Document { get; }
		byte[] GetPersistReference3(object DispatchObject);
		dynamic GetObjectByPersistReference3(object PersistReference, out int ErrorCode);
		dynamic IGet3rdPartyStorageStore(string StreamName, bool IsStoring);
		bool IRelease3rdPartyStorageStore(string StreamName);
		int GetUserPreferenceInteger(int UserPreferenceValue, int UserPreferenceOption);
		bool SetUserPreferenceInteger(int UserPreferenceValue, int UserPreferenceOption, int Value);
		bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption);
		int GetWhatsWrongCount();
		bool GetWhatsWrong(out object Features, out object ErrorCodes, out object Warnings);
		bool DeleteFeatureMgrViewx64(ref long Handle);
		bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);
	}
	public interface ModelDocExtension : IModelDocExtension { }

	public interface IFeatureManager
	{
		object[] GetFeatures(bool TopLevelOnly);
	}
	public interface FeatureManager : IFeatureManager { }

	public interface IConfigurationManager
	{
		Configuration ActiveConfiguration { get; }
	}
	public interface ConfigurationManager : IConfigurationManager { }

	public interface IConfiguration
	{
		Component2 GetRootComponent3(bool Resolve);
	}
	public interface Configuration : IConfiguration { }

	public interface IEquationMgr
	{
		int GetCount();
		string get_Equation(int Index);
		void set_Equation(int Index, string Value);
	}
	public interface EquationMgr : IEquationMgr { }

	public interface IModelViewManager
	{
		object AddControl3(string TabName, string ProgId, string LicenseKey, bool AlwaysShow);
		bool ActivateControlTab(string TabName);
		bool DeleteControlTab(string TabName);
		FeatMgrView CreateFeatureMgrWindowFromHandlex64(string Bitmap, long Handle, string ToolTip, int WhichPane);
	}
	public interface ModelViewManager : IModelViewManager { }

	public interface IFeatMgrView
	{
		bool ActivateView();
		bool DeActivateView();
		bool DeleteView();
		long GetFeatMgrViewWndx64();
	}
	public interface FeatMgrView : IFeatMgrView { }

	public interface IModelView
	{
		int DisplayMode { get; set; }
	}
	public interface ModelView : IModelView
	{
		event DModelViewEvents_GraphicsRenderPostNotifyEventHandler GraphicsRenderPostNotify;
		event DModelViewEvents_BufferSwapNotifyEventHandler BufferSwapNotify;
		event DModelViewEvents_RenderLayer0NotifyEventHandler RenderLayer0Notify;
		event DModelViewEvents_RepaintPostNotifyEventHandler RepaintPostNotify;
		event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
		event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;
		event DModelViewEvents_PrintNotifyEventHandler PrintNotify;
	}

	public interface PartDoc : IPartDoc
	{
		event DPartDocEvents_DestroyNotify2EventHandler DestroyNotify2;
		event DPartDocEvents_FileSaveNotifyEventHandler FileSaveNotify;
		event DPartDocEvents_FileSaveAsNotify2EventHandler FileSaveAsNotify2;
		event DPartDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		event DPartDocEvents_SaveToStorageStoreNotifyEventHandler SaveToStorageStoreNotify;
		event DPartDocEvents_LoadFromStorageStoreNotifyEventHandler LoadFromStorageStoreNotify;
		event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
		event DPartDocEvents_UserSelectionPreNotifyEventHandler UserSelectionPreNotify;
		event DPartDocEvents_UserSelectionPostNotifyEventHandler UserSelectionPostNotify;
		event DPartDocEvents_ClearSelectionsNotifyEventHandler ClearSelectionsNotify;
		event DPartDocEvents_RegenPostNotify2EventHandler RegenPostNotify2;
		event DPartDocEvents_RenameItemNotifyEventHandler RenameItemNotify;
		event DPartDocEvents_UndoPostNotifyEventHandler UndoPostNotify;
		event DPartDocEvents_FeatureEditPreNotifyEventHandler FeatureEditPreNotify;
		event DPartDocEvents_FeatureSketchEditPreNotifyEventHandler FeatureSketchEditPreNotify;
	}

	public interface AssemblyDoc : IAssemblyDoc
	{
		event DAssemblyDocEvents_DestroyNotify2EventHandler DestroyNotify2;
		event DAssemblyDocEvents_FileSaveNotifyEventHandler FileSaveNotify;
		event DAssemblyDocEvents_FileSaveAsNotify2EventHandler FileSaveAsNotify2;
		event DAssemblyDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		event DAssemblyDocEvents_SaveToStorageStoreNotifyEventHandler SaveToStorageStoreNotify;
		event DAssemblyDocEvents_LoadFromStorageStoreNotifyEventHandler LoadFromStorageStoreNotify;
		event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
		event DAssemblyDocEvents_UserSelectionPreNotifyEventHandler UserSelectionPreNotify;
		event DAssemblyDocEvents_UserSelectionPostNotifyEventHandler UserSelectionPostNotify;
		event DAssemblyDocEvents_ClearSelectionsNotifyEventHandler ClearSelectionsNotify;
		event DAssemblyDocEvents_RegenPostNotify2EventHandler RegenPostNotify2;
		event DAssemblyDocEvents_RenameItemNotifyEventHandler RenameItemNotify;
		event DAssemblyDocEvents_UndoPostNotifyEventHandler UndoPostNotify;
		event DAssemblyDocEvents_FeatureEditPreNotifyEventHandler FeatureEditPreNotify;
		event DAssemblyDocEvents_FeatureSketchEditPreNotifyEventHandler FeatureSketchEditPreNotify;
		event DAssemblyDocEvents_BeginInContextEditNotifyEventHandler BeginInContextEditNotify;
		event DAssemblyDocEvents_EndInContextEditNotifyEventHandler EndInContextEditNotify;
	}

	/// <summary>Anything that can be selected and named: faces, edges, vertices, features, components (a body is no entity).</summary>
	public interface IEntity
	{
		int GetType();
		string ModelName { get; set; }
		bool DeleteModelName();
		bool Select4(bool Append, SelectData Data);
		bool DeSelect();
		Component2 GetComponent();
		Component2 IGetComponent2();
		IAttribute IFindAttribute(AttributeDef AttributeDef, int WhichOne);
	}
	public interface Entity : IEntity { }

	public interface IFeature
	{
		string Name { get; set; }
		int Visible { get; }
		string GetTypeName();
		string GetTypeName2();
		dynamic GetSpecificFeature2();
		dynamic GetDefinition();
		Feature GetNextFeature();
		Feature GetFirstSubFeature();
		Feature GetNextSubFeature();
		Feature GetOwnerFeature();
		object[] GetParents();
		Feature IGetChildren();
		object[] GetFaces();
		int GetFaceCount();
		object GetBody();
		Body2 IGetBody2();
		int GetUpdateStamp();
		bool IsSuppressed();
		bool SetSuppression(int SuppressionState);
		int GetEditStatus();
		object GetFirstDisplayDimension();
		object GetNextDisplayDimension(object DispDim);
	}
	public interface Feature : IFeature { }

	public interface IFace2
	{
		Body2 GetBody();
		Feature GetFeature();
	}
	public interface Face2 : IFace2 { }
	public interface IFace : IFace2 { }
	public interface Face : IFace { }

	public interface IEdge
	{
		Body2 GetBody();
		Vertex GetStartVertex();
		Vertex GetEndVertex();
		Body2 CreateWireBody();
	}
	public interface Edge : IEdge { }

	public interface IVertex
	{
		object[] GetEdges();
	}
	public interface Vertex : IVertex { }

	public interface ISurface { }
	public interface Surface : ISurface { }

	public interface Body2 : IBody2 { }
	public interface BodyFolder : IBodyFolder { }

	public interface IComponent2
	{
		string Name2 { get; set; }
		int Visible { get; set; }
		MathTransform Transform2 { get; set; }
		dynamic GetModelDoc2();
		ModelDoc2 IGetModelDoc();
		object[] GetChildren();
		object[] GetMates();
		object[] GetBodies2(int BodyType);
		object[] GetBodies3(int BodyType, out object BodiesInfo);
		object GetBody();
		Feature FirstFeature();
		bool IsRoot();
		bool IsSuppressed();
		bool IsHidden(bool ConsiderSuppressed);
		bool Select2(bool Append, int Mark);
		bool Select4(bool Append, SelectData Data, bool ShowPopup);
		bool DeSelect();
		object GetCorresponding(object Obj);
	}
	public interface Component2 : IComponent2 { }

	public interface IMathTransform
	{
		double[] ArrayData { get; set; }
	}
	public interface MathTransform : IMathTransform { }

	public interface ISelectData
	{
		int Mark { get; set; }
	}
	public interface SelectData : ISelectData { }

	public interface SelectionMgr : ISelectionMgr { }

	public interface IDimension
	{
		int GetType();
		string FullName { get; }
		string Name { get; set; }
		int DrivenState { get; }
		Feature GetFeatureOwner();
		double GetUserValueIn(object Doc);
		int SetUserValueIn2(object Doc, double NewValue, int WhichConfigurations);
	}
	public interface Dimension : IDimension { }

	public interface IDisplayDimension
	{
		Dimension GetDimension2(int Index);
	}
	public interface DisplayDimension : IDisplayDimension { }

	public interface IAttributeDef { }
	public interface AttributeDef : IAttributeDef { }
	public interface Attribute : IAttribute { }

	public interface IParameter
	{
		string GetStringValue();
	}
	public interface Parameter : IParameter { }

	public interface Sketch : ISketch { }
	public interface SketchSegment : ISketchSegment { }
	public interface SketchSpline : ISketchSpline { }

	public interface ISketchPoint
	{
		double X { get; set; }
		double Y { get; set; }
		double Z { get; set; }
		bool Select4(bool Append, SelectData Data);
		bool DeSelect();
	}
	public interface SketchPoint : ISketchPoint { }

	public interface ISplineHandle
	{
		int SplinePointNumber { get; }
		double X { get; set; }
		double Y { get; set; }
		double Z { get; set; }
		bool Editable { get; set; }
		bool TangentDriving { get; set; }
		double TangentRadialDirection { get; set; }
		/// <summary>
		/// The tangent magnitude per direction is an ordinary indexer here, so C# code reaches it
		/// as handle[Direction], and IndexerName only renames it in metadata. In the real interop
		/// it is a named parameterized property, which C# reaches through the COM indexed-property
		/// form or get_TangentMagnitude and set_TangentMagnitude.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("TangentMagnitude")]
		double this[int Direction] { get; set; }
	}
	public interface SplineHandle : ISplineHandle { }

	public interface IMate2
	{
		/// <summary>The mate's display dimensions by index (null past the last).</summary>
		[System.Runtime.CompilerServices.IndexerName("DisplayDimension")]
		object this[int Index] { get; }
	}
	public interface Mate2 : IMate2 { }

	public interface ILocalLinearPatternFeatureData { object[] SeedComponentArray { get; set; } }
	public interface LocalLinearPatternFeatureData : ILocalLinearPatternFeatureData { }
	public interface ILocalCircularPatternFeatureData { object[] SeedComponentArray { get; set; } }
	public interface LocalCircularPatternFeatureData : ILocalCircularPatternFeatureData { }
	public interface IDerivedPatternFeatureData { object[] SeedComponentArray { get; set; } }
	public interface DerivedPatternFeatureData : IDerivedPatternFeatureData { }
	public interface ILocalCurvePatternFeatureData { object[] PatternComponentArray { get; set; } }
	public interface LocalCurvePatternFeatureData : ILocalCurvePatternFeatureData { }
	public interface ILocalSketchPatternFeatureData { object[] PatternComponentArray { get; set; } }
	public interface LocalSketchPatternFeatureData : ILocalSketchPatternFeatureData { }
	public interface IMirrorPatternFeatureData { object[] IGetPatternFeatureArray(); }
	public interface MirrorPatternFeatureData : IMirrorPatternFeatureData { }
	public interface ChainPatternFeatureData : IChainPatternFeatureData { }
	public interface ReferenceCurve : IReferenceCurve { }

	public interface IPropertyManagerPageGroup
	{
		dynamic AddControl(int ID, short ControlType, string Caption, short LeftAlign, int Options, string Tip);
	}
	public interface PropertyManagerPageGroup : IPropertyManagerPageGroup { }
	public interface IPropertyManagerPageButton { }
	public interface PropertyManagerPageButton : IPropertyManagerPageButton { }
	public interface PropertyManagerPage2 : IPropertyManagerPage2 { }
	public interface PropertyManagerPageControl : IPropertyManagerPageControl { }
	public interface PropertyManagerPageLabel : IPropertyManagerPageLabel { }
	public interface PropertyManagerPageCheckbox : IPropertyManagerPageCheckbox { }
	public interface PropertyManagerPageTextbox : IPropertyManagerPageTextbox { }
	public interface PropertyManagerPageListbox : IPropertyManagerPageListbox { }
	public interface PropertyManagerPageSelectionbox : IPropertyManagerPageSelectionbox { }
	public interface PropertyManagerPageBitmapButton : IPropertyManagerPageBitmapButton { }
	public interface PropertyManagerPageActiveX : IPropertyManagerPageActiveX { }
}
