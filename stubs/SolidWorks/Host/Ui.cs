// Stand-in for SolidWorks: command manager (groups, tabs, boxes), property manager pages and their controls,
// model-view and FeatureManager tabs, task pane views (which hold the add-in's WinForms controls), and the
// third-party storage of a document (IStorage/IStream).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace SolidWorksHost
{
	public class CommandManagerObject : CommandManager
	{
		public class Item { public CommandGroupObject Group; public int Index; public int Id; public int UserId; public string Name; public string Callback; public string Enable; }
		public Application App;
		public int Cookie;
		public List<CommandGroupObject> Groups = new List<CommandGroupObject>();
		public List<CommandTabObject> Tabs = new List<CommandTabObject>();

		public CommandGroup CreateCommandGroup(int UserID, string Title, string ToolTip, string Hint, int Position)
		{
			Groups.RemoveAll(g => g.UserId == UserID);
			CommandGroupObject g2 = new CommandGroupObject { Manager = this, UserId = UserID, Title = Title, ToolbarId = UserID };
			Groups.Add(g2);
			return g2;
		}
		public CommandTab AddCommandTab(int DocType, string Name) { CommandTabObject t = new CommandTabObject { DocType = DocType, Name = Name }; Tabs.Add(t); return t; }
		public CommandTab GetCommandTab(int DocType, string Name) => Tabs.FirstOrDefault(t => t.DocType == DocType && t.Name == Name);
		public bool RemoveCommandTab(CommandTab Tab) => Tabs.Remove((CommandTabObject)Tab);
		public object CommandTabs(int DocType) => Tabs.Where(t => t.DocType == DocType).ToArray<object>();
		public int GetCommandTabCount(int DocType) => Tabs.Count(t => t.DocType == DocType);
	}

	public class CommandGroupObject : CommandGroup
	{
		public CommandManagerObject Manager;
		public int UserId;
		public string Title;
		public bool Activated;
		public List<CommandManagerObject.Item> Items = new List<CommandManagerObject.Item>();

		public bool Activate()
		{
			foreach (CommandManagerObject.Item i in Items) if (i.Id == 0) i.Id = Application.NextCommandId++;
			Activated = true;
			return true;
		}
		public string LargeMainIcon { get; set; }
		public string SmallMainIcon { get; set; }
		public string LargeIconList { get; set; }
		public string SmallIconList { get; set; }
		public int ShowInDocumentType { get; set; }
		public bool HasToolbar { get; set; }
		public bool HasMenu { get; set; }
		public int ToolbarId { get; set; }
		public int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID, int MenuTBOption)
		{
			Items.Add(new CommandManagerObject.Item { Group = this, Index = Items.Count, UserId = UserID, Name = Name, Callback = CallbackFunction, Enable = EnableMethod });
			return Items.Count - 1;
		}
		public int get_CommandID(int CommandIndex) => CommandIndex >= 0 && CommandIndex < Items.Count ? Items[CommandIndex].Id : -1;
	}

	public class CommandTabObject : CommandTab
	{
		public int DocType;
		public string Name { get; set; }
		public bool Active { get; set; }
		public List<CommandTabBoxObject> Boxes = new List<CommandTabBoxObject>();
		public CommandTabBox AddCommandTabBox() { CommandTabBoxObject b = new CommandTabBoxObject(); Boxes.Add(b); return b; }
		public CommandTabBox AddSeparator(CommandTabBox Box, int CommandID)
		{
			CommandTabBoxObject box = (CommandTabBoxObject)Box, after = new CommandTabBoxObject();
			int at = box.Ids.IndexOf(CommandID);
			if (at < 0) return null;
			after.Ids.AddRange(box.Ids.Skip(at)); after.Styles.AddRange(box.Styles.Skip(at));
			box.Ids.RemoveRange(at, box.Ids.Count - at); box.Styles.RemoveRange(at, box.Styles.Count - at);
			Boxes.Insert(Boxes.IndexOf(box) + 1, after);
			return after;
		}
	}

	public class CommandTabBoxObject : CommandTabBox
	{
		public List<int> Ids = new List<int>();
		public List<int> Styles = new List<int>();
		public bool AddCommands(object CommandIDs, object TextDisplayStyles)
		{
			Ids.AddRange(((Array)CommandIDs).Cast<object>().Select(Convert.ToInt32));
			Styles.AddRange(((Array)TextDisplayStyles).Cast<object>().Select(Convert.ToInt32));
			return true;
		}
		public int GetCommands(out object CommandIDs, out object TextDisplayStyles) { CommandIDs = Ids.ToArray(); TextDisplayStyles = Styles.ToArray(); return Ids.Count; }
	}

	/// <summary>A property manager page: its groups and controls, shown until closed with OK or Cancel.</summary>
	public class PropertyManagerPage : PropertyManagerPage2
	{
		public Application App;
		public string Title;
		public int Options;
		public IPropertyManagerPage2Handler9 Handler;
		public bool Shown;
		public int Focus;
		public List<PmControl> Controls = new List<PmControl>();

		public PropertyManagerPageGroup AddGroupBox(int ID, string Caption, int Options)
		{
			PmControl g = new PmControl { Page = this, Id = ID, Caption = Caption, ControlType = 0 };
			Controls.Add(g);
			return g;
		}
		public int Show2(int Options)
		{
			Shown = true;
			App.OpenPage = this;
			App.Log.WriteLine("page shown: " + Title);
			Handler.AfterActivation();
			return 0;
		}
		public bool SetFocus(int ID) { Focus = ID; return true; }
		public PmControl Control(int id) => Controls.FirstOrDefault(c => c.Id == id) ?? throw new ArgumentException("The page has no control " + id);

		public void Close(bool ok)
		{
			Handler.OnClose(ok ? (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay : (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Cancel);
			Shown = false;
			if (App.OpenPage == this) App.OpenPage = null;
			Handler.AfterClose();
		}

		public IEnumerable<string> State()
		{
			yield return "page " + Title;
			foreach (PmControl c in Controls)
				yield return "  " + c.Id + " " + ((swPropertyManagerPageControlType_e)c.ControlType).ToString().Replace("swControlType_", "") + " \"" + c.Caption + "\""
					+ (c.ControlType == (int)swPropertyManagerPageControlType_e.swControlType_Checkbox || c.ControlType == (int)swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton ? " checked=" + c.Checked : "")
					+ (c.Text != null ? " text=\"" + c.Text + "\"" : "")
					+ (c.Items.Count > 0 ? " items=[" + string.Join(", ", c.Items) + "] selected=[" + string.Join(",", c.Selected) + "]" : "")
					+ (c.ActiveX != null ? " control=" + c.ActiveX.GetType().FullName : "");
		}
	}

	/// <summary>One control of a property manager page (or a group box). One class serves every control kind.</summary>
	public class PmControl : PropertyManagerPageGroup, PropertyManagerPageControl, PropertyManagerPageLabel, PropertyManagerPageCheckbox,
		PropertyManagerPageButton, PropertyManagerPageBitmapButton, PropertyManagerPageTextbox, PropertyManagerPageListbox,
		PropertyManagerPageSelectionbox, PropertyManagerPageActiveX
	{
		public PropertyManagerPage Page;
		public int Id;
		public int ControlType;
		public string Caption;
		public object ActiveX;
		public List<string> Items = new List<string>();
		public List<short> Selected = new List<short>();
		public List<object> Selections = new List<object>();

		public dynamic AddControl(int ID, short ControlType, string Caption, short LeftAlign, int Options, string Tip)
		{
			PmControl c = new PmControl { Page = Page, Id = ID, ControlType = ControlType, Caption = Caption };
			if (ControlType == (int)swPropertyManagerPageControlType_e.swControlType_Textbox) c.Text = "";
			Page.Controls.Add(c);
			return c;
		}

		public short Left { get; set; }
		public short Width { get; set; }
		public short Top { get; set; }
		public int OptionsForResize { get; set; }
		public short Height { get; set; }
		public bool Checked { get; set; }
		public string Text { get; set; }
		public int Style { get; set; }
		public bool SingleEntityOnly { get; set; }
		public bool AllowMultipleSelectOfSameEntity { get; set; }
		public int ItemCount => ControlType == (int)swPropertyManagerPageControlType_e.swControlType_Selectionbox ? Selections.Count : Items.Count;
		/// <summary>
		/// Always true without loading anything, where SolidWorks reads the bitmap files it is
		/// given.
		/// </summary>
		public bool SetBitmapsByName2(string BitmapOrig, string BitmapMaskOrig) => true;

		public void AddItems(object Texts) { foreach (object t in Texts is Array a ? a : new[] { Texts }) Items.Add(t?.ToString()); }
		public void Clear() { Items.Clear(); Selected.Clear(); }
		string IPropertyManagerPageListbox.this[short Item] => Item >= 0 && Item < Items.Count ? Items[Item] : "";
		public short DeleteItem(short Item) { if (Item >= 0 && Item < Items.Count) Items.RemoveAt(Item); Selected.Remove(Item); return (short)Items.Count; }
		public int GetSelectedItemsCount() => Selected.Count;
		public short[] GetSelectedItems() => Selected.Count == 0 ? new short[] { -1 } : Selected.ToArray();	// [-1]: nothing selected
		object IPropertyManagerPageSelectionbox.GetSelectedItems() => Selected.ToArray();
		public short IGetSelectedItems(int Count) => Selected.FirstOrDefault();
		public bool SetSelectedItem(short Item, bool Selected)
		{
			this.Selected.Remove(Item);
			if (Selected) this.Selected.Add(Item);
			return true;
		}

		/// <summary>
		/// Empty in this stub, so a selection box takes any entity the host selects, unlike
		/// SolidWorks, where the filter types limit what the box accepts.
		/// </summary>
		public void SetSelectionFilters(object Filters) { }
		public void SetSelectionFocus() => Page.Focus = Id;
		/// <summary>The selection-manager index (1-based) of the box's item.</summary>
		int IPropertyManagerPageSelectionbox.this[int Item] => Item >= 0 && Item < Selections.Count ? ((Document)Page.App.ActiveDoc).SelectionMgr.Items.FindIndex(i => i.Object == Selections[Item]) + 1 : 0;
		public string get_ItemText(short Item) => Item >= 0 && Item < Items.Count ? Items[Item] : Item == -1 && Items.Count > 0 ? Items.Last() : "";
		public string[] ItemText => Items.ToArray();

		/// <summary>Creates the ActiveX control: the .NET class registered under that class id.</summary>
		public bool SetClass(string ClassID, string LicenseKey)
		{
			ActiveX = ActiveXFactory.Create(ClassID);
			Page.Handler.OnActiveXControlCreated(Id, ActiveX != null);
			return ActiveX != null;
		}
		public object GetControl() => ActiveX;
	}

	/// <summary>Finds the .NET class of an ActiveX control by its class id ([Guid]) or ProgID among the loaded
	/// assemblies and those next to the add-in, and creates it.</summary>
	public static class ActiveXFactory
	{
		public static List<string> SearchFolders = new List<string>();

		/// <summary>Stands in for the class-id registrations of the ActiveX controls in the Windows registry.</summary>
		public static Dictionary<string, string> Registrations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "{CAD0FDE6-8E7D-4952-88D7-86509C8FC7E4}", "Rennetor.ComAddIn.ActiveX.ActiveXCtrl" },
			{ "{0A38697B-2A5F-446B-8D3E-A782F2CDE115}", "Rennetor.ComAddIn.ActiveX.ActiveXCtrl" },
		};

		static Type Find(string id)
		{
			if (Registrations.ContainsKey(id)) id = Registrations[id];
			string guid = id.Trim('{', '}');
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				Type t2 = types.FirstOrDefault(t => typeof(Control).IsAssignableFrom(t) && (
					string.Equals(((GuidAttribute)t.GetCustomAttributes(typeof(GuidAttribute), false).FirstOrDefault())?.Value, guid, StringComparison.OrdinalIgnoreCase)
					|| ((ProgIdAttribute)t.GetCustomAttributes(typeof(ProgIdAttribute), false).FirstOrDefault())?.Value == id || t.FullName == id));
				if (t2 != null) return t2;
			}
			return null;
		}

		public static Control Create(string id)
		{
			Type t = Find(id);
			if (t == null)
				foreach (string dll in SearchFolders.SelectMany(f => System.IO.Directory.GetFiles(f, "*.dll")))
				{
					try { System.Reflection.Assembly.LoadFrom(dll); } catch (Exception) { }
				}
			t = t ?? Find(id);
			return t == null ? null : (Control)Activator.CreateInstance(t);
		}
	}

	/// <summary>The model-view tabs (ActiveX controls) and FeatureManager tabs (window handles) of a document.</summary>
	public class ModelViewManagerObject : ModelViewManager
	{
		public Document Doc;
		public Dictionary<string, Control> ControlTabs = new Dictionary<string, Control>();
		public string ActiveTab;
		public List<FeatMgrViewObject> FeatureTabs = new List<FeatMgrViewObject>();

		public object AddControl3(string TabName, string ProgId, string LicenseKey, bool AlwaysShow)
		{
			Control c = ActiveXFactory.Create(ProgId);
			if (c != null) ControlTabs[TabName] = c;
			return c;
		}
		public bool ActivateControlTab(string TabName) { ActiveTab = TabName; return ControlTabs.ContainsKey(TabName); }
		public bool DeleteControlTab(string TabName) => ControlTabs.Remove(TabName);
		public FeatMgrView CreateFeatureMgrWindowFromHandlex64(string Bitmap, long Handle, string ToolTip, int WhichPane)
		{
			FeatMgrViewObject v = new FeatMgrViewObject { Manager = this, Handle = Handle, ToolTip = ToolTip, Control = Control.FromHandle(new IntPtr(Handle)) };
			FeatureTabs.Add(v);
			return v;
		}
	}

	public class FeatMgrViewObject : FeatMgrView
	{
		public ModelViewManagerObject Manager;
		public long Handle;
		public string ToolTip;
		public Control Control;
		public bool Active;
		public bool ActivateView() { Active = true; return true; }
		public bool DeActivateView() { Active = false; return true; }
		public bool DeleteView() => Manager.FeatureTabs.Remove(this);
		public long GetFeatMgrViewWndx64() => Handle;
	}

	public class ModelViewObject : ModelView
	{
		public int DisplayMode { get; set; } = (int)swViewDisplayMode_e.swViewDisplayMode_ShadedWithEdges;
		public event DModelViewEvents_GraphicsRenderPostNotifyEventHandler GraphicsRenderPostNotify;
		public event DModelViewEvents_BufferSwapNotifyEventHandler BufferSwapNotify;
		public event DModelViewEvents_RenderLayer0NotifyEventHandler RenderLayer0Notify;
		public event DModelViewEvents_RepaintPostNotifyEventHandler RepaintPostNotify;
		public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
		public event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;
		public event DModelViewEvents_PrintNotifyEventHandler PrintNotify;

		/// <summary>One redraw of the view, with the events a redraw raises.</summary>
		public void Repaint()
		{
			RepaintNotify?.Invoke((int)swPaintPasses_e.swPaintPassDynamicPush);
			RenderLayer0Notify?.Invoke();
			GraphicsRenderPostNotify?.Invoke();
			BufferSwapNotify?.Invoke();
			RepaintPostNotify?.Invoke();
		}
		public void Destroy() => DestroyNotify2?.Invoke((int)swDestroyNotifyType_e.swDestroyNotifyDestroy);
	}

	public class TaskpaneViewObject : TaskpaneView
	{
		public Application App;
		public string ToolTip;
		public Control Control;
		public List<string> Buttons = new List<string>();
		public event DTaskpaneViewEvents_TaskPaneToolbarButtonClickedEventHandler TaskPaneToolbarButtonClicked;

		public bool DeleteView() => App.TaskPanes.Remove(this);
		public object AddControl(string ProgId, string LicenseKey) => Control = ActiveXFactory.Create(ProgId);
		public bool DisplayWindowFromHandlex64(long Handle) { Control = Control.FromHandle(new IntPtr(Handle)); return Control != null; }
		public bool AddCustomButton(string Bitmap, string Tooltip) { Buttons.Add(Tooltip); return true; }
	}

	/// <summary>A document's third-party storage. The add-in casts it to its own COM IStorage declaration,
	/// so it is a proxy that answers any interface with CreateStream/OpenStream.</summary>
	public class StorageProxy : RealProxy, IRemotingTypeInfo
	{
		readonly Dictionary<string, byte[]> _streams;
		public StorageProxy(Dictionary<string, byte[]> streams) : base(typeof(IDisposable)) { _streams = streams; }
		public string TypeName { get; set; } = "IStorage";
		public bool CanCastTo(Type fromType, object o) => fromType.IsInterface && fromType.GetMethod("CreateStream") != null && fromType.GetMethod("OpenStream") != null || fromType == typeof(IDisposable);

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args.ToArray();
			switch (call.MethodName)
			{
				case "CreateStream":
					// The mode flags in the call are ignored and an existing stream of that name
					// is emptied, unlike IStorage.CreateStream, which fails for a name that exists
					// unless STGM_CREATE is given.
					args[4] = new ComStream(_streams, (string)args[0], true);
					break;
				case "OpenStream":
					if (!_streams.ContainsKey((string)args[0]))
						return new ReturnMessage(new COMException("The stream " + args[0] + " does not exist.", unchecked((int)0x80030002)), call);
					args[4] = new ComStream(_streams, (string)args[0], false);
					break;
			}
			// Every other IStorage call (Commit, EnumElements, DestroyElement and the rest) does
			// nothing here and returns a zero or null default, unlike a real storage.
			Type rt = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
			object ret = rt == typeof(void) ? null : rt.IsValueType ? Activator.CreateInstance(rt) : null;
			return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
		}
	}

	/// <summary>A stream of a third-party storage; what is written is kept in the document on Commit.</summary>
	public class ComStream : IStream
	{
		readonly Dictionary<string, byte[]> _streams;
		readonly string _name;
		readonly System.IO.MemoryStream _data = new System.IO.MemoryStream();

		public ComStream(Dictionary<string, byte[]> streams, string name, bool create)
		{
			_streams = streams;
			_name = name;
			if (!create) { _data.Write(streams[name], 0, streams[name].Length); _data.Position = 0; }
			else streams[name] = new byte[0];
		}

		public void Read(byte[] pv, int cb, IntPtr pcbRead) { int n = _data.Read(pv, 0, cb); if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n); }
		public void Write(byte[] pv, int cb, IntPtr pcbWritten) { _data.Write(pv, 0, cb); _streams[_name] = _data.ToArray(); if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb); }
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { long p = _data.Seek(dlibMove, (System.IO.SeekOrigin)dwOrigin); if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, p); }
		public void SetSize(long libNewSize) => _data.SetLength(libNewSize);
		/// <summary>
		/// Throws here, where IStream.CopyTo copies bytes into the other stream.
		/// </summary>
		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
		public void Commit(int grfCommitFlags) => _streams[_name] = _data.ToArray();
		/// <summary>
		/// Does nothing here: what was written stays, unlike a transacted COM stream, where Revert
		/// discards the changes made since the last Commit.
		/// </summary>
		public void Revert() { }
		public void LockRegion(long libOffset, long cb, int dwLockType) { }
		public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) => pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { pwcsName = _name, cbSize = _data.Length, type = 2 };
		/// <summary>
		/// Throws here, where IStream.Clone gives a second stream over the same bytes with its own
		/// seek position.
		/// </summary>
		public void Clone(out IStream ppstm) => throw new NotSupportedException();
	}
}
