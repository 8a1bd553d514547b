// Stand-in for the SolidWorks application object (ISldWorks): open documents and the active one, add-ins and
// their callback objects, menus, popup items, File-open/save-as entries, command manager, frame, task pane,
// progress bar and the application events. Menu and toolbar callbacks are called by name on the add-in's
// callback object, the enable method first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace SolidWorksHost
{
	public class Application : SldWorks
	{
		public class AddIn { public string Path; public string Guid; public int Cookie; public ISwAddin Instance; public object Callback; }
		public class MenuEntry { public string Kind; public int DocType; public int Cookie; public string Name; public string Callback; public string Enable; public string Extension; }

		public TextWriter Log = Console.Out;
		public List<Document> Documents = new List<Document>();
		public Dictionary<string, Document> Loaded = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
		public List<AddIn> AddIns = new List<AddIn>();
		public List<MenuEntry> Menus = new List<MenuEntry>();
		public Dictionary<int, CommandManagerObject> CommandManagers = new Dictionary<int, CommandManagerObject>();
		public List<TaskpaneViewObject> TaskPanes = new List<TaskpaneViewObject>();
		public PropertyManagerPage OpenPage;
		public Dictionary<int, bool> SelectionFilters = new Dictionary<int, bool>();
		readonly Dictionary<string, AttributeDefObject> _attributeDefs = new Dictionary<string, AttributeDefObject>();
		Document _active;
		int _nextCookie = 1;
		int _newCount;
		public static int NextCommandId = 1000;

		public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
		public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
		public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
		public event DSldWorksEvents_CommandOpenPreNotifyEventHandler CommandOpenPreNotify;
		public event DSldWorksEvents_CommandCloseNotifyEventHandler CommandCloseNotify;
		public Delegate CommandOpenPreNotifyHandlers => CommandOpenPreNotify;
		public Delegate CommandCloseNotifyHandlers => CommandCloseNotify;

		/// <summary>Calls each handler of an event; a handler's exception is reported and the others still run,
		/// as SolidWorks goes on when an add-in's event handler fails.</summary>
		public void Fire(Delegate d, params object[] args)
		{
			if (d == null) return;
			foreach (Delegate h in d.GetInvocationList())
			{
				try { h.DynamicInvoke(args); }
				catch (TargetInvocationException e) { Log.WriteLine("event handler " + h.Method.DeclaringType?.Name + "." + h.Method.Name + " failed: " + e.InnerException); }
			}
		}

		public AttributeDefObject AttributeDefinition(string name)
		{
			if (!_attributeDefs.ContainsKey(name)) _attributeDefs[name] = new AttributeDefObject { Name = name };
			return _attributeDefs[name];
		}

		// ---- add-ins ----

		/// <summary>Loads an add-in assembly, creates its ISwAddin class and connects it.</summary>
		public int LoadAddIn(string FileName)
		{
			if (!File.Exists(FileName)) { Log.WriteLine("LoadAddIn: no file " + FileName); return 1; }
			if (AddIns.Any(x => string.Equals(x.Path, Path.GetFullPath(FileName), StringComparison.OrdinalIgnoreCase))) return 0;
			Assembly asm = Assembly.LoadFrom(FileName);
			Type type = asm.GetTypes().FirstOrDefault(t => typeof(ISwAddin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
			if (type == null) return 1;
			GuidAttribute g = (GuidAttribute)type.GetCustomAttributes(typeof(GuidAttribute), false).FirstOrDefault();
			AddIn a = new AddIn { Path = Path.GetFullPath(FileName), Guid = NormalGuid(g?.Value ?? type.GUID.ToString()), Cookie = _nextCookie++ };
			AddIns.Add(a);
			a.Instance = (ISwAddin)Activator.CreateInstance(type);
			Log.WriteLine("addin " + type.FullName + " cookie " + a.Cookie + ": ConnectToSW");
			return a.Instance.ConnectToSW(this, a.Cookie) ? 0 : 1;
		}

		public int UnloadAddIn(string FileName)
		{
			AddIn a = AddIns.FirstOrDefault(x => string.Equals(x.Path, Path.GetFullPath(FileName), StringComparison.OrdinalIgnoreCase));
			if (a == null) return 1;
			Log.WriteLine("addin cookie " + a.Cookie + ": DisconnectFromSW");
			a.Instance.DisconnectFromSW();
			AddIns.Remove(a);
			return 0;
		}

		static string NormalGuid(string g) => g.Trim('{', '}').ToUpperInvariant();

		public bool SetAddinCallbackInfo(long ModuleHandle, object AddinCallbacks, int Cookie)
		{
			AddIn a = AddIns.FirstOrDefault(x => x.Cookie == Cookie);
			if (a == null) AddIns.Add(a = new AddIn { Cookie = Cookie, Guid = "" });
			a.Callback = AddinCallbacks;
			return true;
		}

		public object GetAddInObject(string clsid)
		{
			AddIn a = AddIns.FirstOrDefault(x => x.Guid == NormalGuid(clsid));
			return a == null ? null : a.Callback ?? a.Instance;
		}

		public int GetCookiex64(string clsid, long ModuleHandle, object AddinCallbacks)
		{
			AddIn a = AddIns.FirstOrDefault(x => x.Guid == NormalGuid(clsid));
			return a?.Cookie ?? _nextCookie++;
		}

		/// <summary>Calls a callback or enable method by name on the add-in's callback object: through its
		/// IReflect.InvokeMember when it has one, else by reflection. "Name(arg)" passes arg.</summary>
		public object Call(int cookie, string name, params object[] args)
		{
			AddIn a = AddIns.FirstOrDefault(x => x.Cookie == cookie) ?? AddIns.FirstOrDefault();
			object target = a?.Callback ?? a?.Instance;
			if (target == null || string.IsNullOrEmpty(name)) return null;
			int open = name.IndexOf('(');
			if (open > 0 && name.EndsWith(")") && args.Length == 0)
			{
				string arg = name.Substring(open + 1, name.Length - open - 2);
				name = name.Substring(0, open);
				if (arg != "") args = new object[] { arg };
			}
			if (target is IReflect r)
				return r.InvokeMember(name, BindingFlags.InvokeMethod, null, target, args, null, null, null);
			return target.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, target, args);
		}

		/// <summary>Works a menu, popup, toolbar or File-dialog entry by its callback name: the enable method
		/// first (0 = disabled, 4 = hidden: not run), then the callback. Returns what the callback returned.</summary>
		public string Click(string callback, params object[] args)
		{
			Find(callback, out MenuEntry m, out CommandManagerObject.Item item);
			if ((m != null || item != null) && !Shown(m, item)) return "not in the menus of this document type";
			int cookie = m?.Cookie ?? item?.Group.Manager.Cookie ?? AddIns.FirstOrDefault()?.Cookie ?? 0;
			string enable = m?.Enable ?? item?.Enable;
			if (m == null && item == null) Log.WriteLine("note: no menu or toolbar item has the callback " + callback);
			if (!string.IsNullOrEmpty(enable))
			{
				object state = Call(cookie, enable);
				Log.WriteLine("enable " + enable + " = " + (state ?? "null"));
				if (state is int s && (s == 0 || s == 4)) return "disabled";
			}
			if (item != null) Fire(CommandOpenPreNotify, item.Id, item.UserId);
			object result = Call(cookie, callback, args);
			if (item != null) Fire(CommandCloseNotify, item.Id, 0);
			return result?.ToString() ?? "null";
		}

		/// <summary>Asks an entry's enable method (by its callback name), as SolidWorks does before it shows the entry.</summary>
		public object EnableState(string callback)
		{
			Find(callback, out MenuEntry m, out CommandManagerObject.Item item);
			string enable = m?.Enable ?? item?.Enable ?? throw new ArgumentException("No menu or toolbar item with an enable method has the callback " + callback);
			if (!Shown(m, item)) return "not in the menus of this document type";
			return Call(m?.Cookie ?? item.Group.Manager.Cookie, enable);
		}

		int ActiveDocType => _active?.DocType ?? (int)swDocumentTypes_e.swDocNONE;

		/// <summary>The menu entry and toolbar item with a callback name, those of the active document type first.</summary>
		void Find(string callback, out MenuEntry m, out CommandManagerObject.Item item)
		{
			m = Menus.Where(x => x.Callback == callback).OrderBy(x => x.DocType == ActiveDocType ? 0 : 1).FirstOrDefault();
			item = CommandManagers.Values.SelectMany(c => c.Groups).SelectMany(g => g.Items).Where(i => i.Callback == callback)
				.OrderBy(i => Shown(null, i) ? 0 : 1).FirstOrDefault();
		}

		/// <summary>As in SolidWorks, a menu entry shows only in the menus of the document type it was added for
		/// (none when no document is open), and a command tab's button only on the tab of the active type.</summary>
		bool Shown(MenuEntry m, CommandManagerObject.Item item)
		{
			if (m != null && (m.DocType == ActiveDocType || m.Kind.StartsWith("file-"))) return true;
			if (item == null) return false;
			List<CommandTabObject> tabs = item.Group.Manager.Tabs.Where(t => t.Boxes.Any(b => b.Ids.Contains(item.Id))).ToList();
			return tabs.Count == 0 || tabs.Any(t => t.DocType == ActiveDocType);
		}

		// ---- documents ----

		public ModelDoc2 ActiveDoc => _active;
		public object[] GetDocuments() => Documents.ToArray<object>();

		public void SetActive(Document doc)
		{
			_active = doc;
			Fire(ActiveDocChangeNotify);
		}

		/// <summary>Loads a document file without showing it (an assembly's component files).</summary>
		public Document OpenHidden(string path)
		{
			string full = Path.GetFullPath(path);
			if (!Loaded.ContainsKey(full)) Loaded[full] = Document.Load(this, full);
			return Loaded[full];
		}

		/// <summary>
		/// Type, Options and Configuration are ignored, and Warnings is left as passed in.
		/// SolidWorks opens the file as the given document type, in the named configuration, and
		/// reports warnings through Warnings.
		/// </summary>
		public ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings)
		{
			Document doc = Documents.FirstOrDefault(d => string.Equals(d.Path, Path.GetFullPath(FileName), StringComparison.OrdinalIgnoreCase));
			if (doc == null)
			{
				if (!File.Exists(FileName)) { Errors = 2; return null; }
				doc = OpenHidden(FileName);
				Documents.Add(doc);
				SetActive(doc);
				Fire(FileOpenPostNotify, doc.Path);
				doc.Raise("LoadFromStorageStoreNotify");
			}
			else SetActive(doc);
			return doc;
		}

		/// <summary>
		/// The template file is never read here. A name that contains "assembly" or ends in .asmdot
		/// gives an assembly, and any other name gives a part. PaperSize, Width and Height are
		/// ignored. SolidWorks builds the new document from the template file itself.
		/// </summary>
		public ModelDoc2 NewDocument(string TemplateName, int PaperSize, double Width, double Height)
		{
			bool asm = (TemplateName ?? "").ToLowerInvariant().Contains("assembly") || (TemplateName ?? "").ToLowerInvariant().EndsWith(".asmdot");
			Document doc = asm ? (Document)new AssemblyDocument() : new PartDocument();
			doc.App = this;
			doc.Title = (asm ? "Assem" : "Part") + (++_newCount);
			doc.RootComponent.Name2 = doc.Title;
			Documents.Add(doc);
			SetActive(doc);
			Fire(FileNewNotify2, doc, doc.DocType, TemplateName ?? "");
			return doc;
		}

		public void CloseDoc(string Name)
		{
			Document doc = Documents.FirstOrDefault(d => d.Title == Name || string.Equals(d.Path, Name, StringComparison.OrdinalIgnoreCase));
			if (doc == null) return;
			doc.Raise("DestroyNotify2", (int)swDestroyNotifyType_e.swDestroyNotifyDestroy);
			Documents.Remove(doc);
			if (doc.Path != "") Loaded.Remove(doc.Path);
			SetActive(Documents.LastOrDefault());
		}

		/// <summary>Closes every document (with its destroy event), saved or not.</summary>
		public bool CloseAllDocuments(bool IncludeUnsaved)
		{
			foreach (Document d in Documents.ToList())
				if (IncludeUnsaved || !d.Dirty) CloseDoc(d.Title);
			return Documents.Count == 0 || !IncludeUnsaved;
		}

		/// <summary>Set by ExitApp: the program ends after the command that is running.</summary>
		public bool Exiting;
		public void ExitApp() { Exiting = true; Log.WriteLine("SolidWorks exits"); }

		public ModelDoc2 ActivateDoc(string Name)
		{
			Document doc = Documents.FirstOrDefault(d => d.Title == Name || string.Equals(d.Path, Name, StringComparison.OrdinalIgnoreCase));
			if (doc != null && doc != _active) SetActive(doc);
			return doc;
		}

		public ModelDoc2 ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors)
		{
			ModelDoc2 d = ActivateDoc(Name);
			Errors = d == null ? 1 : 0;
			return d;
		}

		/// <summary>Save or save-as with the document events: pre-notify, storage, write, post-notify.</summary>
		public void SaveDocument(Document doc, string path, bool saveAs)
		{
			if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("The document " + doc.Title + " has no file yet: use save-as.");
			path = Path.GetFullPath(path);
			doc.Raise(saveAs ? "FileSaveAsNotify2" : "FileSaveNotify", path);
			doc.Raise("SaveToStorageStoreNotify");
			if (saveAs)
			{
				if (doc.Path != "") Loaded.Remove(doc.Path);
				doc.Path = path;
				doc.Title = Path.GetFileName(path);
				Loaded[path] = doc;
			}
			doc.Write(path);
			doc.Dirty = false;
			doc.Raise("FileSavePostNotify", saveAs ? 2 : 1, path);
		}

		// ---- menus and File dialogs ----

		void AddMenuEntry(string kind, int docType, int cookie, string name, string callback, string enable, string ext = null)
		{
			Menus.Add(new MenuEntry { Kind = kind, DocType = docType, Cookie = cookie, Name = name, Callback = callback, Enable = enable, Extension = ext });
		}

		/// <summary>
		/// Position is ignored here. SolidWorks places the menu at that position in the menu bar.
		/// </summary>
		public int AddMenu(int DocType, string Menu, int Position)
		{
			if (!Menus.Any(m => m.Kind == "menu" && m.DocType == DocType && m.Name == Menu)) AddMenuEntry("menu", DocType, 0, Menu, null, null);
			return 0;
		}
		/// <summary>
		/// Position, HintString and BitmapFileName are ignored, so the entry gets no place, hint or
		/// icon. SolidWorks uses them for the item's position, status-bar hint and image.
		/// </summary>
		public int AddMenuItem4(int DocType, int Cookie, string MenuItem, int Position, string MenuCallback, string MenuEnableMethod, string HintString, string BitmapFileName)
		{
			AddMenuEntry("item", DocType, Cookie, MenuItem, MenuCallback, MenuEnableMethod);
			return Menus.Count;
		}
		public bool AddMenuPopupItem3(int DocType, int Cookie, int SelectType, string PopupItemName, string MenuCallback, string MenuEnableMethod, string HintString, string CustomNames)
		{
			AddMenuEntry("popup", DocType, Cookie, PopupItemName, MenuCallback, MenuEnableMethod);
			return true;
		}
		public bool RemoveMenuPopupItem2(int DocType, int Cookie, int SelectType, string PopupItemName, string MenuCallback, string MenuEnableMethod, string HintString, string CustomNames)
			=> Menus.RemoveAll(m => m.Kind == "popup" && m.DocType == DocType && m.Cookie == Cookie && m.Callback == MenuCallback) > 0;
		public bool RemoveMenu(int DocType, string MenuItemString, string CallbackFcnAndModule)
			=> Menus.RemoveAll(m => (m.Kind == "menu" || m.Kind == "item") && m.DocType == DocType && (m.Name == MenuItemString || m.Name.EndsWith("@" + MenuItemString))) > 0;
		public bool AddFileOpenItem3(int Cookie, string MethodName, string Description, string Extension, string OptionLabel, string OptionMethod)
		{
			AddMenuEntry("file-open", (int)swDocumentTypes_e.swDocNONE, Cookie, Description, MethodName, null, Extension);
			return true;
		}
		public bool AddFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType)
		{
			AddMenuEntry("file-save-as", DocumentType, Cookie, Description, MethodName, null, Extension);
			return true;
		}
		public bool RemoveFileOpenItem2(int Cookie, string MethodName, string Description, string Extension)
			=> Menus.RemoveAll(m => m.Kind == "file-open" && m.Cookie == Cookie && m.Callback == MethodName) > 0;
		public bool RemoveFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType)
			=> Menus.RemoveAll(m => m.Kind == "file-save-as" && m.Cookie == Cookie && m.Callback == MethodName && m.DocType == DocumentType) > 0;

		/// <summary>The File-open or save-as entry an add-in registered for a file's extension, if any.</summary>
		public MenuEntry FileEntry(string kind, string path)
		{
			string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
			int docType = _active?.DocType ?? (int)swDocumentTypes_e.swDocNONE;
			return Menus.Where(m => m.Kind == kind && (m.Extension ?? "").ToLowerInvariant() == ext)
				.OrderBy(m => m.DocType == docType ? 0 : 1).FirstOrDefault();
		}

		// ---- command manager, property pages, frame, task pane, progress ----

		public CommandManager GetCommandManager(int Cookie)
		{
			if (!CommandManagers.ContainsKey(Cookie)) CommandManagers[Cookie] = new CommandManagerObject { App = this, Cookie = Cookie };
			return CommandManagers[Cookie];
		}

		/// <summary>
		/// Errors is always set to Okay in this stub. SolidWorks sets an error status there when it
		/// cannot create the page.
		/// </summary>
		public object CreatePropertyManagerPage(string Title, int Options, object Handler, ref int Errors)
		{
			Errors = (int)swPropertyManagerPageStatus_e.swPropertyManagerPage_Okay;
			return new PropertyManagerPage { App = this, Title = Title, Options = Options, Handler = (IPropertyManagerPage2Handler9)Handler };
		}

		/// <summary>
		/// The Bitmap argument is ignored, so the pane has no icon. SolidWorks shows that image on
		/// the task pane tab.
		/// </summary>
		public TaskpaneView CreateTaskpaneView2(string Bitmap, string ToolTip)
		{
			TaskpaneViewObject t = new TaskpaneViewObject { App = this, ToolTip = ToolTip };
			TaskPanes.Add(t);
			return t;
		}

		readonly FrameObject _frame;
		public Application() { _frame = new FrameObject { App = this }; }
		public Frame Frame() => _frame;
		public int FrameHeight { get; set; } = 900;
		public int FrameWidth { get; set; } = 1400;
		public int FrameLeft { get; set; }
		public int FrameTop { get; set; }
		public int FrameState { get; set; }

		public bool GetUserProgressBar(out UserProgressBar ProgressBar) { ProgressBar = new ProgressBarObject { Log = Log }; return true; }
		/// <summary>The material databases: the .sldmat files in the folders of the open documents.</summary>
		public object GetMaterialDatabases() => Documents.Where(d => d.Path != "").Select(d => Path.GetDirectoryName(d.Path)).Distinct().Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.sldmat")).ToArray();
		public int GetProcessID() => System.Diagnostics.Process.GetCurrentProcess().Id;
		public bool GetSelectionFilter(int SelType) => SelectionFilters.TryGetValue(SelType, out bool on) && on;
		public void SetSelectionFilter(int SelType, bool State) => SelectionFilters[SelType] = State;
		/// <summary>
		/// RevisionNumber, GetLatestSupportedFileVersion and GetCurrentLanguage return fixed values
		/// here. SolidWorks reports the values of the running install and its current
		/// user-interface language.
		/// </summary>
		public string RevisionNumber() => "30.0.0";
		public int GetLatestSupportedFileVersion() => 30000;
		public string GetCurrentLanguage() => "english";
	}

	public class FrameObject : Frame
	{
		public Application App;

		/// <summary>The names of the menus directly under a menu ("item@sub@top" paths).</summary>
		public object GetSubMenus(int DocType, string MenuName)
		{
			return App.Menus.Where(m => m.DocType == DocType && (m.Kind == "item" || m.Kind == "menu"))
				.Select(m => m.Name.Split('@')).Where(p => p.Length >= 2 && p[p.Length - 1] == MenuName)
				.Select(p => p[p.Length - 2]).Distinct().ToArray();
		}
		/// <summary>
		/// Always 0 in this stub. SolidWorks returns the handle of its main menu.
		/// </summary>
		public long GetMenux64() => 0;
	}

	public class ProgressBarObject : UserProgressBar
	{
		public TextWriter Log;
		/// <summary>As in SolidWorks, the bar takes updates only between Start and End.</summary>
		public bool Started;
		/// <summary>
		/// LowerBound and UpperBound are ignored, and positions are logged as given without
		/// checking them against the range. SolidWorks draws the bar in proportion between those
		/// bounds.
		/// </summary>
		public bool Start(int LowerBound, int UpperBound, string TitleBarMessage) { Started = true; Log.WriteLine("progress start: " + TitleBarMessage); return true; }
		public int UpdateProgress(int Position)
		{
			if (!Started) { Log.WriteLine("progress " + Position + " refused: not started"); return (int)swUpdateProgressError_e.swUpdateProgressError_NotInitialized; }
			Log.WriteLine("progress " + Position);
			return (int)swUpdateProgressError_e.swUpdateProgressError_Success;
		}
		public bool UpdateTitle(string TitleBarMessage) { Log.WriteLine("progress title: " + TitleBarMessage); return true; }
		public bool End() { if (!Started) return false; Started = false; Log.WriteLine("progress end"); return true; }
	}
}
