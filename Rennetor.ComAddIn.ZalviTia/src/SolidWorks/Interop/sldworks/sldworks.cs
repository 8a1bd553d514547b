/*
 * Declares managed views of the host CAD application's COM interfaces so add-in code can call them
 * through runtime-callable wrappers. They cover part documents, property-manager pages and their
 * controls, reference curves, the selection manager, sketches, sketch segments and splines. Each
 * member carries a DispId and MethodImplOptions.InternalCall, so the COM interop layer supplies
 * its body. MarshalAs attributes fix how strings, objects and arrays cross the boundary. Callers
 * typically move from a document or a selection down to sketches, their segments and spline
 * handles through these types.
 */
namespace SolidWorks.Interop.sldworks
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using SolidWorks.Interop.sldworks;
	[ComImport, Guid("83A33D32-27C5-11CE-BFD4-00400513BB57")]
	public partial interface IPartDoc
	{
		/// <summary>
		/// Getter and setter share DispId 2, so both address the same COM property, and the string
		/// crosses as a BSTR in both directions.
		/// </summary>
		[DispId(2)]
		string MaterialIdName
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The result comes back as an IDispatch pointer and is exposed as Feature, so the caller
		/// receives a wrapper object rather than a raw pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		Feature FirstFeature();

		/// <summary>
		/// Entity is typed object and sent as IDispatch, so any COM object obtained from the host
		/// can be passed here; DeleteEntityName below takes the entity the same way.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(72)]
		bool SetEntityName([In, MarshalAs(UnmanagedType.IDispatch)] object Entity, [In, MarshalAs(UnmanagedType.BStr)] string StringValue);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(89)]
		bool DeleteEntityName([In, MarshalAs(UnmanagedType.IDispatch)] object Entity);

		/// <summary>
		/// UnmanagedType.Struct marks the return as a VARIANT, which the marshaler unpacks into an
		/// object array; BodyType is passed as a plain int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(132)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object[] GetBodies2([In] int BodyType, [In] bool BVisibleOnly);
	}

	[ComImport, Guid("B92E624A-0DC3-11D5-AF1E-00C04F603FAF")]
	public partial interface IPropertyManagerPage2
	{
		/// <summary>
		/// The new group comes back over IDispatch, while ID, Caption and Options are passed
		/// through as given.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(131074)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		PropertyManagerPageGroup AddGroupBox([In] int ID, [In, MarshalAs(UnmanagedType.BStr)] string Caption, [In] int Options);

		/// <summary>
		/// Show2 returns an int from the host rather than a bool, so callers compare it against a
		/// code instead of testing it as true or false.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(131087)]
		int Show2([In] int Options);

		[MethodImpl(MethodImplOptions.InternalCall), DispId(131093)]
		bool SetFocus([In] int ID);
	}

	[ComImport, Guid("FF956369-AE71-4643-AFA8-83D7548F758A")]
	public partial interface IPropertyManagerPageActiveX
	{
		/// <summary>
		/// Height is a 16-bit short, so values above 32767 cannot be represented.
		/// </summary>
		[DispId(196609)]
		short Height
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[param: In]
			set;
		}

		/// <summary>
		/// ClassID and LicenseKey both cross as BSTRs in a single call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196610)]
		bool SetClass([In, MarshalAs(UnmanagedType.BStr)] string ClassID, [In, MarshalAs(UnmanagedType.BStr)] string LicenseKey);
		/// <summary>
		/// The control is typed only as object, so the caller must cast it to the control's own
		/// interface or late-bind it through IDispatch.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetControl();
	}

	[ComImport, Guid("E508CE7D-0439-4C3D-A61F-A7C9ECDC78BD")]
	public partial interface IPropertyManagerPageBitmapButton
	{
		/// <summary>
		/// This Checked shares DispId 196609 with the checkbox's Checked, because dispatch numbers
		/// only need to be unique within one interface.
		/// </summary>
		[DispId(196609)]
		bool Checked
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[param: In]
			set;
		}

		/// <summary>
		/// Both bitmap names travel as BSTRs in the same call, pairing each image with its mask.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196614)]
		bool SetBitmapsByName2([In, MarshalAs(UnmanagedType.BStr)] string BitmapOrig, [In, MarshalAs(UnmanagedType.BStr)] string BitmapMaskOrig);
	}

	[ComImport, Guid("EBBD7B5A-170D-11D5-AF24-00C04F603FAF")]
	public partial interface IPropertyManagerPageCheckbox
	{
		[DispId(196609)]
		bool Checked
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[param: In]
			set;
		}
	}

	[ComImport, Guid("CED9CAF4-16FA-11D5-AF24-00C04F603FAF")]
	public partial interface IPropertyManagerPageControl
	{
		/// <summary>
		/// Left, Width and Top are shorts, so positions computed with int arithmetic need an
		/// explicit cast, which silently truncates out-of-range values in unchecked code.
		/// </summary>
		[DispId(131078)]
		short Left
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131078)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131078)]
			[param: In]
			set;
		}

		[DispId(131079)]
		short Width
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131079)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131079)]
			[param: In]
			set;
		}

		[DispId(131080)]
		short Top
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131080)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131080)]
			[param: In]
			set;
		}

		/// <summary>
		/// Unlike the position members, OptionsForResize is a 32-bit int.
		/// </summary>
		[DispId(131084)]
		int OptionsForResize
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131084)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(131084)]
			[param: In]
			set;
		}
	}

	[ComImport, Guid("EBBD7B58-170D-11D5-AF24-00C04F603FAF")]
	public partial interface IPropertyManagerPageLabel
	{
		[DispId(196611)]
		short Height
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			[param: In]
			set;
		}
	}

	[ComImport, Guid("CDB49982-1A18-11D5-AF24-00C04F603FAF")]
	public partial interface IPropertyManagerPageListbox
	{
		/// <summary>
		/// Texts is marshaled as a VARIANT, so a managed string array passed here is sent as a
		/// SAFEARRAY inside it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
		void AddItems([In, MarshalAs(UnmanagedType.Struct)] object Texts);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
		void Clear();

		[DispId(196613)]
		short Height
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196613)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196613)]
			[param: In]
			set;
		}

		/// <summary>
		/// IndexerName exposes this read-only C# indexer as the ItemText property, indexed by a
		/// short item number, so C# code reads it as list[i].
		/// </summary>
		[IndexerName("ItemText"), DispId(196614)]
		string this[[In] short Item] { [MethodImpl(MethodImplOptions.InternalCall), DispId(196614)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(196615)]
		int Style
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196615)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196615)]
			[param: In]
			set;
		}

		[DispId(196616)]
		int ItemCount
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196616)]
			get;
		}

		/// <summary>
		/// Both Item and the result are shorts, matching the short index used by the ItemText
		/// indexer and by SetSelectedItem.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196618)]
		short DeleteItem([In] short Item);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196619)]
		int GetSelectedItemsCount();
		/// <summary>
		/// The VARIANT return is unpacked into an array of short indices; GetSelectedItemsCount
		/// gives the count without fetching those indices.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196620)]
		[return: MarshalAs(UnmanagedType.Struct)]
		short[] GetSelectedItems();
		/// <summary>
		/// Unlike GetSelectedItems, this method takes a Count and returns a single short, so it
		/// does not hand back an array to managed code.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196621)]
		short IGetSelectedItems([In] int Count);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196622)]
		bool SetSelectedItem([In] short Item, [In] bool Selected);
	}

	[ComImport, Guid("96567556-1EDA-11D5-AF25-00C04F603FAF")]
	public partial interface IPropertyManagerPageSelectionbox
	{
		[DispId(196609)]
		short Height
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[param: In]
			set;
		}

		[DispId(196611)]
		bool SingleEntityOnly
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			[param: In]
			set;
		}

		/// <summary>
		/// Filters crosses as a VARIANT, so an array passed here is wrapped as a SAFEARRAY.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196612)]
		void SetSelectionFilters([In, MarshalAs(UnmanagedType.Struct)] object Filters);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196615)]
		void SetSelectionFocus();

		[DispId(196619)]
		int Style
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196619)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196619)]
			[param: In]
			set;
		}

		[DispId(196620)]
		int ItemCount
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196620)]
			get;
		}

		/// <summary>
		/// Unlike the list box, this indexer takes and returns int and is exposed as
		/// SelectionIndex, while item text is read through get_ItemText with a short index.
		/// </summary>
		[IndexerName("SelectionIndex"), DispId(196622)]
		int this[[In] int Item] { [MethodImpl(MethodImplOptions.InternalCall), DispId(196622)] get; }

		[DispId(196624)]
		bool AllowMultipleSelectOfSameEntity
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196624)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196624)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(196625)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_ItemText([In] short Item);
		/// <summary>
		/// The raw VARIANT is returned as object rather than a typed array, so callers must cast
		/// its contents themselves.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196628)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetSelectedItems();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(196630)]
		bool SetSelectedItem([In] short Item, [In] bool Selected);
	}

	[ComImport, Guid("EB18A468-1800-11D5-AF24-00C04F603FAF")]
	public partial interface IPropertyManagerPageTextbox
	{
		[DispId(196609)]
		string Text
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196609)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(196611)]
		short Height
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(196611)]
			[param: In]
			set;
		}
	}

	[ComImport, Guid("83A33DA3-27C5-11CE-BFD4-00400513BB57")]
	public partial interface IReferenceCurve
	{
		/// <summary>
		/// The count and the segments come from separate calls; GetSegments unpacks its VARIANT
		/// into an object array.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		int GetSegmentCount();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object[] GetSegments();
	}

	[Guid("83A33D59-27C5-11CE-BFD4-00400513BB57"), ComImport]
	public partial interface ISelectionMgr
	{
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		int GetSelectedObjectCount();
		/// <summary>
		/// AtIndex is marshaled as a VARIANT, so the caller passes a boxed value, and the int
		/// result is whatever the host returns.
		/// </summary>
		[DispId(19), MethodImpl(MethodImplOptions.InternalCall)]
		int DeSelect([In, MarshalAs(UnmanagedType.Struct)] object AtIndex);
		[DispId(28), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetSelectedObject5([In] int AtIndex);
		/// <summary>
		/// This object is returned through a plain interface pointer rather than IDispatch, unlike
		/// the selected-object getters.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(30)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SelectData CreateSelectData();
		/// <summary>
		/// GetSelectedObjectCount2, GetSelectedObjectType3, GetSelectedObject6 and
		/// GetSelectedObjectsComponent3 all take the same Mark argument, so a loop over the
		/// selection passes one Mark value to each call.
		/// </summary>
		[DispId(34), MethodImpl(MethodImplOptions.InternalCall)]
		int GetSelectedObjectCount2([In] int Mark);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(35)]
		int GetSelectedObjectType3([In] int Index, [In] int Mark);
		[DispId(36), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetSelectedObject6([In] int Index, [In] int Mark);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(43)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Component2 GetSelectedObjectsComponent3([In] int Index, [In] int Mark);
	}

	[Guid("83A33D51-27C5-11CE-BFD4-00400513BB57"), ComImport]
	public partial interface ISketch
	{
		/// <summary>
		/// PointCount is passed by ref, so the host can write a value back into the caller's
		/// variable alongside the returned int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
		int GetSplineCount([In] ref int PointCount);
		/// <summary>
		/// Segments arrive as a VARIANT unpacked into an object array, and the caller casts each
		/// element to a segment interface.
		/// </summary>
		[DispId(37), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object[] GetSketchSegments();
		[DispId(39), MethodImpl(MethodImplOptions.InternalCall)]
		bool Is3D();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(48)]
		int GetConstrainedStatus();

		/// <summary>
		/// Unlike GetSketchSegments, this member returns the VARIANT as a plain object, so the
		/// caller must cast it to an array.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(76)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetSketchPoints2();
	}

	[ComImport, Guid("83A33DBF-27C5-11CE-BFD4-00400513BB57")]
	public partial interface ISketchSegment
	{
		/// <summary>
		/// The int result is a code from the host; on an ISketchSegment reference this call
		/// resolves to the COM method, not to System.Object.GetType.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(65537)]
		int GetType();
		/// <summary>
		/// The owning sketch comes back through an interface pointer, letting a caller climb from a
		/// selected segment to its sketch and then to GetSketchSegments.
		/// </summary>
		[DispId(65551), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Sketch GetSketch();

		[MethodImpl(MethodImplOptions.InternalCall), DispId(65573)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetName();
	}

	[ComImport, Guid("83A33DCB-27C5-11CE-BFD4-00400513BB57")]
	public partial interface ISketchSpline
	{
		/// <summary>
		/// Spline handles arrive as a VARIANT that the marshaler unpacks into an object array.
		/// </summary>
		[DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object[] GetSplineHandles();
	}
}
