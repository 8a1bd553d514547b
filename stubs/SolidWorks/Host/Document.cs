// Stand-in for SolidWorks: part and assembly documents, read from and written to the stand-in's own plain text
// document format (described in the README), with their selection manager, equations, third-party storage
// streams, document events, save, save-as and export.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SolidWorksHost
{
	/// <summary>
	/// Reads and writes part and assembly documents in a line-based text format. Load parses
	/// features, dimensions, sketch segments, bodies with numbered faces, edges and vertices,
	/// components, entity names and storage streams, then applies the equations; Write emits the
	/// same format, and State gives a printable summary. Length dimensions are held in metres,
	/// converted with LengthScale on load, on write and in equations. Find resolves id strings
	/// ("comp/id" reaches into a component's model) for the selection manager, persist references
	/// and SelectByID2. Document events are kept as delegates by name, added through the explicit
	/// PartDoc and AssemblyDoc accessors and raised through the application.
	/// </summary>
	public class Document : ModelDoc2, IModelDoc
	{
		public Application App;
		public string Path = "";
		public string Title = "";
		public int DocType;
		public string Units = "mm";
		public string MaterialIdName { get; set; } = "";
		public bool Dirty;
		public List<Feature> Features = new List<Feature>();
		public List<Body> Bodies = new List<Body>();
		public List<Component> Components = new List<Component>();
		public List<string> Equations = new List<string>();
		public Dictionary<string, Dictionary<string, byte[]>> Storages = new Dictionary<string, Dictionary<string, byte[]>>();
		public SelectionManager SelectionMgr;
		public DocExtension Ext;
		public ModelViewManagerObject Views;
		public ModelViewObject View = new ModelViewObject();
		public Component RootComponent;
		/// <summary>The Equations folder of the FeatureManager tree (selectable as "Equations").</summary>
		public Entity EquationFolder;
		readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

		public Document()
		{
			SelectionMgr = new SelectionManager { Doc = this };
			Ext = new DocExtension { Doc = this };
			Views = new ModelViewManagerObject { Doc = this };
			EquationFolder = new Entity { Doc = this, Id = "Equations", TypeCode = (int)swSelectType_e.swSelEQNFOLDER };
			RootComponent = new Component { Doc = this, Root = true, Model = this, Id = "", TypeCode = (int)swSelectType_e.swSelCOMPONENTS };
		}

		public static double LengthScale(string units)
		{
			switch (units)
			{
				case "m": return 1;
				case "cm": return 0.01;
				case "in": return 0.0254;
				case "ft": return 0.3048;
				default: return 0.001;
			}
		}

		// Document events: each interface's events are kept by name and raised by name.
		public void AddEvent(string name, Delegate d) { _events.TryGetValue(name, out Delegate old); _events[name] = Delegate.Combine(old, d); }
		public void RemoveEvent(string name, Delegate d) { if (_events.TryGetValue(name, out Delegate old)) _events[name] = Delegate.Remove(old, d); }
		public void Raise(string name, params object[] args)
		{
			if (_events.TryGetValue(name, out Delegate d)) App.Fire(d, args);
		}

		public new int GetType() => DocType;
		public string GetTitle() => Title;
		public string GetPathName() => Path;
		public bool Visible { get; set; } = true;
		static readonly string[] UnitNames = { "mm", "cm", "m", "in", "ft" };	// in the order of swLengthUnit_e
		public int LengthUnit
		{
			get { return Math.Max(Array.IndexOf(UnitNames, Units), 0); }
			// Values are clamped to 0..4, so any larger swLengthUnit_e value is stored as feet
			// here, where SolidWorks has further length units; an unknown Units string reads back
			// as 0 (millimetres).
			set { Units = UnitNames[Math.Min(Math.Max(value, 0), 4)]; }
		}
		public ModelDocExtension Extension => Ext;
		public dynamic SelectionManager => SelectionMgr;
		public FeatureManager FeatureManager => new FeatureManagerObject { Doc = this };
		public ConfigurationManager ConfigurationManager => new ConfigurationObject { Doc = this };
		public ModelViewManager ModelViewManager => Views;
		public object ActiveView => View;
		public SolidWorks.Interop.sldworks.Feature FirstFeature() => Features.FirstOrDefault();
		public object Parameter(string stringIn) => AllDimensions().FirstOrDefault(d => d.FullName == stringIn);
		public EquationMgr GetEquationMgr() => new EquationManager { Doc = this };
		public string GetEntityName(object Entity) => (Entity as Entity)?.ModelName ?? "";
		/// <summary>
		/// Only the linear unit and the unit system are answered; every other preference reads 0 in
		/// this stub, where SolidWorks returns the document's setting.
		/// </summary>
		public int GetUserPreferenceIntegerValue(int UserPreferenceValue) => UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swUnitsLinear ? LengthUnit : UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swUnitSystem ? (int)UnitSystem : 0;
		/// <summary>The unit system that goes with the document's length unit (feet: a custom one).</summary>
		public swUnitSystem_e UnitSystem => Units == "m" ? swUnitSystem_e.swUnitSystem_MKS : Units == "cm" ? swUnitSystem_e.swUnitSystem_CGS : Units == "in" ? swUnitSystem_e.swUnitSystem_IPS : Units == "ft" ? swUnitSystem_e.swUnitSystem_Custom : swUnitSystem_e.swUnitSystem_MMGS;
		/// <summary>
		/// Only the linear unit is stored; any other preference is dropped, yet true is returned,
		/// where SolidWorks applies the setting.
		/// </summary>
		public bool SetUserPreferenceIntegerValue(int UserPreferenceValue, int Value) { if (UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swUnitsLinear) LengthUnit = Value; return true; }
		public void ClearSelection2(bool All) => SelectionMgr.Clear();
		public void SetSaveFlag() => Dirty = true;
		public void WindowRedraw() => View.Repaint();
		/// <summary>
		/// No geometry is rebuilt and TopOnly is ignored: a rebuild here only reapplies the
		/// equations and raises RegenPostNotify2.
		/// </summary>
		public bool ForceRebuild3(bool TopOnly) { ApplyEquations(); Raise("RegenPostNotify2", new object[] { null }); return true; }
		public object GetDependencies2(bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo) => Components.Where(c => c.Model != null).SelectMany(c => new[] { c.Model.Title, c.Model.Path }).ToArray();
		public int Save() { App.SaveDocument(this, Path, false); return 0; }
		public bool Save2(bool Silent) { App.SaveDocument(this, Path, false); return true; }
		/// <summary>
		/// Options are ignored, and Errors and Warnings are left as passed in, where SolidWorks
		/// sets them to the save's error and warning flags.
		/// </summary>
		public bool Save3(int Options, ref int Errors, ref int Warnings) { App.SaveDocument(this, Path, false); return true; }
		public void SetSaveAsFileName(string FileName) { Path = FileName; }
		public int FeatureManagerWidth = 300;
		public bool SetFeatureManagerWidth(int Width) { FeatureManagerWidth = Width; return true; }
		public int GetFeatureManagerWidth() => FeatureManagerWidth;
		public SketchObject EditedSketch;
		public void EditSketch() { EditedSketch = EditedSketch == null ? SelectionMgr.Items.Select(i => (i.Object as Feature)?.Sketch).FirstOrDefault(s => s != null) : null; }
		public object GetActiveSketch() => EditedSketch;

		public IEnumerable<Dimension> AllDimensions() => AllFeatures().SelectMany(f => f.Dimensions);
		public IEnumerable<Feature> AllFeatures() => Features.SelectMany(f => new[] { f }.Concat(f.SubFeatures));
		public object[] BodiesOf(int bodyType) => Bodies.Where(b => bodyType == (int)swBodyType_e.swAllBodies || b.BodyType == bodyType).ToArray<object>();

		/// <summary>Finds an entity by its id: a body, face, edge, vertex, feature, dimension or component ("comp/id" for a component's entity).</summary>
		public object Find(string id)
		{
			int slash = id.IndexOf('/');
			if (slash > 0)
			{
				Component c = Components.FirstOrDefault(x => x.Name2 == id.Substring(0, slash));
				object o = c?.Model?.Find(id.Substring(slash + 1));
				return o is Selectable e ? c.Instance(e) : o;
			}
			return (object)Bodies.FirstOrDefault(b => b.Id == id)
				?? (object)Bodies.SelectMany(b => b.Faces.Cast<Entity>().Concat(b.Edges).Concat(b.Vertices)).FirstOrDefault(e => e.Id == id)
				?? (object)AllFeatures().FirstOrDefault(f => f.Id == id)
				?? (object)AllDimensions().FirstOrDefault(d => d.FullName == id)?.Display
				?? (object)AllFeatures().Where(f => f.Sketch != null).SelectMany(f => f.Sketch.Segments).FirstOrDefault(s => s.Id == id)
				?? (object)Components.FirstOrDefault(c => c.Name2 == id)
				?? (id == "Equations" ? EquationFolder : null);
		}

		/// <summary>Sets the dimensions that equations of the form "name@feature" = value unit drive.</summary>
		public void ApplyEquations()
		{
			foreach (string eq in Equations)
			{
				int eqs = eq.IndexOf('=');
				if (eqs < 0) continue;
				string name = eq.Substring(0, eqs).Trim().Trim('"');
				Dimension dim = AllDimensions().FirstOrDefault(d => d.FullName == name);
				if (dim == null) continue;
				string rhs = eq.Substring(eqs + 1).Split('\'')[0].Trim();
				string number = new string(rhs.TakeWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-' || ch == '+' || ch == 'e' || ch == 'E').ToArray());
				if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) continue;
				string unit = rhs.Substring(number.Length).Trim();
				if (dim.Kind == 0) dim.Value = v * LengthScale(unit == "" ? Units : unit);
				else if (dim.Kind == 1) dim.Value = unit == "rad" ? v : v * Math.PI / 180;
				else dim.Value = v;
			}
		}

		// ---- the stand-in's document file format ----

		static List<string> Tokens(string line)
		{
			List<string> t = new List<string>();
			StringBuilder cur = null;
			bool quoted = false;
			foreach (char ch in line)
			{
				if (ch == '"') { quoted = !quoted; if (cur == null) cur = new StringBuilder(); continue; }
				if (char.IsWhiteSpace(ch) && !quoted) { if (cur != null) t.Add(cur.ToString()); cur = null; continue; }
				(cur = cur ?? new StringBuilder()).Append(ch);
			}
			if (cur != null) t.Add(cur.ToString());
			return t;
		}

		static string Q(string s) => s.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0 || s == "" ? "\"" + s.Replace("\"", "'") + "\"" : s;
		static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
		static string F(double d) => d.ToString("R", CultureInfo.InvariantCulture);

		Feature AddFeature(string name, string type, Feature parent)
		{
			Feature f = new Feature { Doc = this, Id = name, Name = name, TypeName = type, Parent = parent, TypeCode = type == "BodyFolder" ? (int)swSelectType_e.swSelBODYFOLDER : (int)swSelectType_e.swSelBODYFEATURES };
			(parent == null ? Features : parent.SubFeatures).Add(f);
			if (type == "ProfileFeature" || type == "3DProfileFeature") f.Sketch = new SketchObject { Feature = f, Doc = this, Id = name, TypeName = type, TypeCode = f.TypeCode, Parent = parent };
			return f;
		}

		public static Document Load(Application app, string path)
		{
			string[] lines = File.ReadAllLines(path);
			string kind = lines.Length > 0 ? Tokens(lines[0]).Skip(1).FirstOrDefault() : null;
			Document doc = kind == "assembly" ? (Document)new AssemblyDocument() : new PartDocument();
			doc.App = app;
			doc.Path = System.IO.Path.GetFullPath(path);
			doc.Title = System.IO.Path.GetFileName(path);
			doc.RootComponent.Name2 = System.IO.Path.GetFileNameWithoutExtension(path);
			foreach (string raw in lines.Skip(1))
			{
				string line = raw.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				List<string> t = Tokens(line);
				Dictionary<string, string> opt = t.Where(x => x.Contains('=')).ToDictionary(x => x.Substring(0, x.IndexOf('=')), x => x.Substring(x.IndexOf('=') + 1));
				switch (t[0])
				{
					case "units": doc.Units = t[1]; break;
					case "material": doc.MaterialIdName = t[1]; break;
					case "feature":
						{
							Feature parent = opt.ContainsKey("in") ? doc.AllFeatures().First(f => f.Name == opt["in"]) : null;
							Feature f2 = doc.AddFeature(t[1], t[2], parent);
							if (opt.ContainsKey("parents")) f2.Parents.AddRange(opt["parents"].Split(',').Select(p => doc.AllFeatures().First(f => f.Name == p)));
							break;
						}
					case "dimension":
						{
							string[] nf = t[1].Split('@');
							Feature f = doc.AllFeatures().First(x => x.Name == nf[1]);
							int k = t.Count > 3 && t[3] == "angle" ? 1 : t.Count > 3 && t[3] == "none" ? 2 : 0;
							double v = D(t[2]);
							Dimension dim = new Dimension { Doc = doc, Id = t[1], Name = nf[0], Feature = f, Kind = k, Driven = t.Contains("driven"), TypeCode = (int)swSelectType_e.swSelDIMENSIONS, Value = k == 0 ? v * LengthScale(doc.Units) : k == 1 ? v * Math.PI / 180 : v };
							dim.Display.Doc = doc;
							dim.Display.Id = t[1];
							f.Dimensions.Add(dim);
							break;
						}
					case "equation": doc.Equations.Add(line.Substring("equation".Length).Trim()); break;
					case "segment":
						{
							SketchObject sk = doc.AllFeatures().First(x => x.Name == t[1]).Sketch;
							SketchSegmentObject seg = new SketchSegmentObject { Doc = doc, Id = t[2] + "@" + t[1], Name = t[2], Sketch = sk, TypeCode = (int)swSelectType_e.swSelSKETCHSEGS, Kind = t[3] == "spline" ? (int)swSketchSegments_e.swSketchSPLINE : (int)swSketchSegments_e.swSketchLINE };
							if (opt.ContainsKey("points"))
							{
								int n = 1;
								foreach (string p in opt["points"].Split(';'))
								{
									double[] xyz = p.Split(',').Select(D).ToArray();
									seg.Handles.Add(new SplineHandleObject { SplinePointNumber = n++, X = xyz[0], Y = xyz[1], Z = xyz[2] });
									sk.Points.Add(new SketchPointObject { Doc = doc, Id = seg.Id + ".P" + (n - 1), TypeCode = (int)swSelectType_e.swSelEXTSKETCHPOINTS, X = xyz[0], Y = xyz[1], Z = xyz[2] });
								}
							}
							sk.Segments.Add(seg);
							break;
						}
					case "body":
						{
							Body b = new Body { Doc = doc, Id = t[1], Name = t[1], BodyType = t[2] == "sheet" ? (int)swBodyType_e.swSheetBody : (int)swBodyType_e.swSolidBody, Material = opt.ContainsKey("material") ? opt["material"] : doc.MaterialIdName };
							b.TypeCode = b.BodyType == (int)swBodyType_e.swSheetBody ? (int)swSelectType_e.swSelSURFACEBODIES : (int)swSelectType_e.swSelSOLIDBODIES;
							b.Visible = !t.Contains("hidden");
							Feature owner = opt.ContainsKey("feature") ? doc.AllFeatures().First(x => x.Name == opt["feature"]) : null;
							for (int i = 1; i <= int.Parse(opt.ContainsKey("vertices") ? opt["vertices"] : "0"); i++)
								b.Vertices.Add(new Vertex { Doc = doc, Body = b, Id = b.Id + ".V" + i, TypeCode = (int)swSelectType_e.swSelVERTICES });
							for (int i = 1; i <= int.Parse(opt.ContainsKey("edges") ? opt["edges"] : "0"); i++)
								b.Edges.Add(new Edge { Doc = doc, Body = b, Id = b.Id + ".E" + i, TypeCode = (int)swSelectType_e.swSelEDGES, Start = b.Vertices.Count > 0 ? b.Vertices[(i - 1) % b.Vertices.Count] : null, End = b.Vertices.Count > 0 ? b.Vertices[i % b.Vertices.Count] : null });
							for (int i = 1; i <= int.Parse(opt.ContainsKey("faces") ? opt["faces"] : "0"); i++)
								b.Faces.Add(new Face { Doc = doc, Body = b, Feature = owner, Id = b.Id + ".F" + i, TypeCode = (int)swSelectType_e.swSelFACES });
							if (owner != null) { owner.Faces.AddRange(b.Faces); b.Features.Add(owner); }
							doc.Bodies.Add(b);
							break;
						}
					case "name":
						((Selectable)doc.Find(t[1])).ModelName = t[2];
						break;
					case "attribute":
						{
							Feature f = doc.AddFeature(t[1], "Attribute", null);
							f.Attribute = new AttributeObject { Definition = doc.App.AttributeDefinition(t[2]) };
							foreach (KeyValuePair<string, string> kv in opt)
								if (kv.Key == "on") f.Attribute.Entities.AddRange(kv.Value.Split(','));
								else f.Attribute.Values[kv.Key] = kv.Value;
							break;
						}
					case "component":
						{
							string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(doc.Path), t[2]);
							Component c = new Component { Doc = doc, Id = t[1], Name2 = t[1], TypeCode = (int)swSelectType_e.swSelCOMPONENTS, Model = app.OpenHidden(file) };
							if (opt.ContainsKey("transform")) c.Transform2.ArrayData = opt["transform"].Split(',').Select(D).ToArray();
							if (t.Contains("hidden")) c.Visible = (int)swComponentVisibilityState_e.swComponentHidden;
							doc.Components.Add(c);
							doc.RootComponent.Children.Add(c);
							break;
						}
					case "storage":
						doc.Storage(t[1])[t[2]] = Convert.FromBase64String(t.Count > 3 ? t[3] : "");
						break;
				}
			}
			doc.ApplyEquations();
			return doc;
		}

		public Dictionary<string, byte[]> Storage(string name)
		{
			if (!Storages.ContainsKey(name)) Storages[name] = new Dictionary<string, byte[]>();
			return Storages[name];
		}

		/// <summary>Writes the document in the stand-in's format.</summary>
		public void Write(string path)
		{
			List<string> o = new List<string> { "solidworks-standin " + (DocType == (int)swDocumentTypes_e.swDocASSEMBLY ? "assembly" : "part"), "units " + Units };
			if (MaterialIdName != "") o.Add("material " + Q(MaterialIdName));
			foreach (Feature f in AllFeatures())
			{
				if (f.Attribute != null)
				{
					o.Add("attribute " + Q(f.Name) + " " + Q(f.Attribute.Definition.Name) + string.Concat(f.Attribute.Values.Select(kv => " " + Q(kv.Key + "=" + kv.Value)))
						+ (f.Attribute.Entities.Count > 0 ? " on=" + string.Join(",", f.Attribute.Entities) : ""));
					continue;
				}
				o.Add("feature " + Q(f.Name) + " " + f.TypeName + (f.Parent != null ? " in=" + Q(f.Parent.Name) : "") + (f.Parents.Count > 0 ? " parents=" + string.Join(",", f.Parents.Select(p => p.Name)) : ""));
				foreach (Dimension d in f.Dimensions)
					o.Add("dimension " + Q(d.FullName) + " " + F(d.Kind == 0 ? d.Value / LengthScale(Units) : d.Kind == 1 ? d.Value * 180 / Math.PI : d.Value) + " " + new[] { "length", "angle", "none" }[d.Kind] + (d.Driven ? " driven" : ""));
				if (f.Sketch != null)
					foreach (SketchSegmentObject s in f.Sketch.Segments)
						o.Add("segment " + Q(f.Name) + " " + Q(s.Name) + " " + (s.Kind == (int)swSketchSegments_e.swSketchSPLINE ? "spline" : "line") + (s.Handles.Count > 0 ? " points=" + string.Join(";", s.Handles.Select(h => F(h.X) + "," + F(h.Y) + "," + F(h.Z))) : ""));
			}
			foreach (string e in Equations) o.Add("equation " + e);
			foreach (Body b in Bodies)
			{
				Feature owner = b.Features.FirstOrDefault();
				o.Add("body " + Q(b.Name) + " " + (b.BodyType == (int)swBodyType_e.swSheetBody ? "sheet" : "solid") + " faces=" + b.Faces.Count + " edges=" + b.Edges.Count + " vertices=" + b.Vertices.Count
					+ (owner != null ? " feature=" + Q(owner.Name) : "") + (b.Material != "" ? " " + Q("material=" + b.Material) : "") + (b.Visible ? "" : " hidden"));
			}
			foreach (Component c in Components)
				o.Add("component " + Q(c.Name2) + " " + Q(c.Model == null ? "" : System.IO.Path.GetFileName(c.Model.Path)) + " transform=" + string.Join(",", c.Transform2.ArrayData.Select(F)) + (c.IsHidden(false) ? " hidden" : ""));
			foreach (Entity e in Bodies.SelectMany(b => b.Faces.Cast<Entity>().Concat(b.Edges).Concat(b.Vertices)).Where(x => x.ModelName != ""))
				o.Add("name " + e.Id + " " + Q(e.ModelName));
			foreach (KeyValuePair<string, Dictionary<string, byte[]>> s in Storages)
				foreach (KeyValuePair<string, byte[]> st in s.Value)
					o.Add("storage " + Q(s.Key) + " " + Q(st.Key) + " " + Convert.ToBase64String(st.Value));
			File.WriteAllLines(path, o);
		}

		/// <summary>An export in another format: a plain text placeholder that lists the bodies.</summary>
		public void Export(string path)
		{
			List<string> o = new List<string> { "solidworks-standin export " + System.IO.Path.GetExtension(path).TrimStart('.') + " of " + Title };
			IEnumerable<Tuple<string, Body>> bodies = Bodies.Select(b => Tuple.Create("", b)).Concat(Components.Where(c => c.Model != null).SelectMany(c => c.Model.Bodies.Select(b => Tuple.Create(c.Name2 + "/", b))));
			// As a geometry export, it holds the shown bodies only, and their entities' names.
			foreach (Tuple<string, Body> b in bodies.Where(x => x.Item2.Visible))
			{
				o.Add("body " + b.Item1 + b.Item2.Name + " faces=" + b.Item2.Faces.Count + " edges=" + b.Item2.Edges.Count + " vertices=" + b.Item2.Vertices.Count);
				foreach (Entity e in b.Item2.Faces.Cast<Entity>().Concat(b.Item2.Edges).Concat(b.Item2.Vertices).Where(x => x.ModelName != ""))
					o.Add("  name " + b.Item1 + e.Id + " " + Q(e.ModelName));
			}
			File.WriteAllLines(path, o);
		}

		/// <summary>The document's state as the host's "state" command prints it.</summary>
		public IEnumerable<string> State()
		{
			yield return "document " + Title + " " + (DocType == (int)swDocumentTypes_e.swDocASSEMBLY ? "assembly" : "part") + " " + Path + (Dirty ? " modified" : "");
			foreach (Dimension d in AllDimensions())
				yield return "  dimension " + d.FullName + " = " + F(Math.Round(d.GetUserValueIn(this), 10)) + (d.Kind == 0 ? " " + Units : d.Kind == 1 ? " deg" : "");
			foreach (string e in Equations) yield return "  equation " + e;
			foreach (SketchSegmentObject s in AllFeatures().Where(f => f.Sketch != null).SelectMany(f => f.Sketch.Segments).Where(x => x.Handles.Count > 0))
				yield return "  spline " + s.Id + " points=" + string.Join(";", s.Handles.Select(h => F(h.X) + "," + F(h.Y) + "," + F(h.Z)));
			foreach (Component c in Components) yield return "  component " + c.Name2 + " " + (c.Model == null ? "" : c.Model.Title) + (c.IsHidden(false) ? " hidden" : "");
			foreach (Entity e in Bodies.SelectMany(b => b.Faces.Cast<Entity>().Concat(b.Edges).Concat(b.Vertices)).Where(x => x.ModelName != ""))
				yield return "  name " + e.Id + " " + e.ModelName;
			foreach (Feature f in Features.Where(x => x.Attribute != null))
				yield return "  attribute " + f.Name + " " + string.Join(" ", f.Attribute.Values.Select(kv => kv.Key + "=" + kv.Value)) + " on=" + string.Join(",", f.Attribute.Entities);
			foreach (KeyValuePair<string, Dictionary<string, byte[]>> s in Storages)
				foreach (KeyValuePair<string, byte[]> st in s.Value)
				{
					string text = Encoding.UTF8.GetString(st.Value);
					yield return "  storage " + s.Key + "/" + st.Key + " (" + st.Value.Length + " bytes): "
						+ (text.Any(c => c < ' ' && c != '\n' && c != '\r' && c != '\t') ? "base64 " + Convert.ToBase64String(st.Value) : text.Replace("\r", "").Replace("\n", "\\n"));
				}
		}
	}

	public class PartDocument : Document, PartDoc
	{
		public PartDocument() { DocType = (int)swDocumentTypes_e.swDocPART; }
		public bool SetEntityName(object Entity, string StringValue) { ((Entity)Entity).ModelName = StringValue; return true; }
		public bool DeleteEntityName(object Entity) { ((Entity)Entity).ModelName = ""; return true; }
		/// <summary>
		/// BVisibleOnly is ignored, so hidden bodies are returned too, unlike SolidWorks, which
		/// leaves them out when it is true.
		/// </summary>
		public object[] GetBodies2(int BodyType, bool BVisibleOnly) => BodiesOf(BodyType);

		event DPartDocEvents_DestroyNotify2EventHandler PartDoc.DestroyNotify2 { add => AddEvent("DestroyNotify2", value); remove => RemoveEvent("DestroyNotify2", value); }
		event DPartDocEvents_FileSaveNotifyEventHandler PartDoc.FileSaveNotify { add => AddEvent("FileSaveNotify", value); remove => RemoveEvent("FileSaveNotify", value); }
		event DPartDocEvents_FileSaveAsNotify2EventHandler PartDoc.FileSaveAsNotify2 { add => AddEvent("FileSaveAsNotify2", value); remove => RemoveEvent("FileSaveAsNotify2", value); }
		event DPartDocEvents_FileSavePostNotifyEventHandler PartDoc.FileSavePostNotify { add => AddEvent("FileSavePostNotify", value); remove => RemoveEvent("FileSavePostNotify", value); }
		event DPartDocEvents_SaveToStorageStoreNotifyEventHandler PartDoc.SaveToStorageStoreNotify { add => AddEvent("SaveToStorageStoreNotify", value); remove => RemoveEvent("SaveToStorageStoreNotify", value); }
		event DPartDocEvents_LoadFromStorageStoreNotifyEventHandler PartDoc.LoadFromStorageStoreNotify { add => AddEvent("LoadFromStorageStoreNotify", value); remove => RemoveEvent("LoadFromStorageStoreNotify", value); }
		event DPartDocEvents_NewSelectionNotifyEventHandler PartDoc.NewSelectionNotify { add => AddEvent("NewSelectionNotify", value); remove => RemoveEvent("NewSelectionNotify", value); }
		event DPartDocEvents_UserSelectionPreNotifyEventHandler PartDoc.UserSelectionPreNotify { add => AddEvent("UserSelectionPreNotify", value); remove => RemoveEvent("UserSelectionPreNotify", value); }
		event DPartDocEvents_UserSelectionPostNotifyEventHandler PartDoc.UserSelectionPostNotify { add => AddEvent("UserSelectionPostNotify", value); remove => RemoveEvent("UserSelectionPostNotify", value); }
		event DPartDocEvents_ClearSelectionsNotifyEventHandler PartDoc.ClearSelectionsNotify { add => AddEvent("ClearSelectionsNotify", value); remove => RemoveEvent("ClearSelectionsNotify", value); }
		event DPartDocEvents_RegenPostNotify2EventHandler PartDoc.RegenPostNotify2 { add => AddEvent("RegenPostNotify2", value); remove => RemoveEvent("RegenPostNotify2", value); }
		event DPartDocEvents_RenameItemNotifyEventHandler PartDoc.RenameItemNotify { add => AddEvent("RenameItemNotify", value); remove => RemoveEvent("RenameItemNotify", value); }
		event DPartDocEvents_UndoPostNotifyEventHandler PartDoc.UndoPostNotify { add => AddEvent("UndoPostNotify", value); remove => RemoveEvent("UndoPostNotify", value); }
		event DPartDocEvents_FeatureEditPreNotifyEventHandler PartDoc.FeatureEditPreNotify { add => AddEvent("FeatureEditPreNotify", value); remove => RemoveEvent("FeatureEditPreNotify", value); }
		event DPartDocEvents_FeatureSketchEditPreNotifyEventHandler PartDoc.FeatureSketchEditPreNotify { add => AddEvent("FeatureSketchEditPreNotify", value); remove => RemoveEvent("FeatureSketchEditPreNotify", value); }
	}

	public class AssemblyDocument : Document, AssemblyDoc
	{
		public AssemblyDocument() { DocType = (int)swDocumentTypes_e.swDocASSEMBLY; }
		/// <summary>
		/// Both edit calls do nothing here; EditPart2 returns 0 without touching Information, where
		/// SolidWorks switches to editing a component.
		/// </summary>
		public void EditAssembly() { }
		public int EditPart2(bool Silent, bool AllowReadOnly, ref int Information) => 0;
		/// <summary>
		/// ToplevelOnly is ignored: only this document's own components are counted and returned,
		/// so components inside a subassembly are never included, though SolidWorks includes them
		/// when the flag is false.
		/// </summary>
		public int GetComponentCount(bool ToplevelOnly) => Components.Count;
		public object[] GetComponents(bool ToplevelOnly) => Components.ToArray<object>();

		event DAssemblyDocEvents_DestroyNotify2EventHandler AssemblyDoc.DestroyNotify2 { add => AddEvent("DestroyNotify2", value); remove => RemoveEvent("DestroyNotify2", value); }
		event DAssemblyDocEvents_FileSaveNotifyEventHandler AssemblyDoc.FileSaveNotify { add => AddEvent("FileSaveNotify", value); remove => RemoveEvent("FileSaveNotify", value); }
		event DAssemblyDocEvents_FileSaveAsNotify2EventHandler AssemblyDoc.FileSaveAsNotify2 { add => AddEvent("FileSaveAsNotify2", value); remove => RemoveEvent("FileSaveAsNotify2", value); }
		event DAssemblyDocEvents_FileSavePostNotifyEventHandler AssemblyDoc.FileSavePostNotify { add => AddEvent("FileSavePostNotify", value); remove => RemoveEvent("FileSavePostNotify", value); }
		event DAssemblyDocEvents_SaveToStorageStoreNotifyEventHandler AssemblyDoc.SaveToStorageStoreNotify { add => AddEvent("SaveToStorageStoreNotify", value); remove => RemoveEvent("SaveToStorageStoreNotify", value); }
		event DAssemblyDocEvents_LoadFromStorageStoreNotifyEventHandler AssemblyDoc.LoadFromStorageStoreNotify { add => AddEvent("LoadFromStorageStoreNotify", value); remove => RemoveEvent("LoadFromStorageStoreNotify", value); }
		event DAssemblyDocEvents_NewSelectionNotifyEventHandler AssemblyDoc.NewSelectionNotify { add => AddEvent("NewSelectionNotify", value); remove => RemoveEvent("NewSelectionNotify", value); }
		event DAssemblyDocEvents_UserSelectionPreNotifyEventHandler AssemblyDoc.UserSelectionPreNotify { add => AddEvent("UserSelectionPreNotify", value); remove => RemoveEvent("UserSelectionPreNotify", value); }
		event DAssemblyDocEvents_UserSelectionPostNotifyEventHandler AssemblyDoc.UserSelectionPostNotify { add => AddEvent("UserSelectionPostNotify", value); remove => RemoveEvent("UserSelectionPostNotify", value); }
		event DAssemblyDocEvents_ClearSelectionsNotifyEventHandler AssemblyDoc.ClearSelectionsNotify { add => AddEvent("ClearSelectionsNotify", value); remove => RemoveEvent("ClearSelectionsNotify", value); }
		event DAssemblyDocEvents_RegenPostNotify2EventHandler AssemblyDoc.RegenPostNotify2 { add => AddEvent("RegenPostNotify2", value); remove => RemoveEvent("RegenPostNotify2", value); }
		event DAssemblyDocEvents_RenameItemNotifyEventHandler AssemblyDoc.RenameItemNotify { add => AddEvent("RenameItemNotify", value); remove => RemoveEvent("RenameItemNotify", value); }
		event DAssemblyDocEvents_UndoPostNotifyEventHandler AssemblyDoc.UndoPostNotify { add => AddEvent("UndoPostNotify", value); remove => RemoveEvent("UndoPostNotify", value); }
		event DAssemblyDocEvents_FeatureEditPreNotifyEventHandler AssemblyDoc.FeatureEditPreNotify { add => AddEvent("FeatureEditPreNotify", value); remove => RemoveEvent("FeatureEditPreNotify", value); }
		event DAssemblyDocEvents_FeatureSketchEditPreNotifyEventHandler AssemblyDoc.FeatureSketchEditPreNotify { add => AddEvent("FeatureSketchEditPreNotify", value); remove => RemoveEvent("FeatureSketchEditPreNotify", value); }
		event DAssemblyDocEvents_BeginInContextEditNotifyEventHandler AssemblyDoc.BeginInContextEditNotify { add => AddEvent("BeginInContextEditNotify", value); remove => RemoveEvent("BeginInContextEditNotify", value); }
		event DAssemblyDocEvents_EndInContextEditNotifyEventHandler AssemblyDoc.EndInContextEditNotify { add => AddEvent("EndInContextEditNotify", value); remove => RemoveEvent("EndInContextEditNotify", value); }
	}

	public class DocExtension : ModelDocExtension
	{
		/// <summary>The geometry formats a document can be exported to (as a placeholder).</summary>
		public static readonly string[] ExportFormats = { ".x_t", ".x_b", ".sat", ".step", ".stp", ".igs", ".iges", ".stl" };
		public Document Doc;
		public ModelDoc2 Document => Doc;

		public byte[] GetPersistReference3(object DispatchObject)
		{
			Selectable e = DispatchObject as Selectable;
			if (e == null) return null;
			string id = e is Dimension d ? d.FullName : e.Id;
			if (e.Doc != Doc && e.Doc != null)
			{
				Component c = e.Owner ?? Doc.Components.FirstOrDefault(x => x.Model == e.Doc);
				if (c != null) id = c.Name2 + "/" + id;
			}
			return Encoding.UTF8.GetBytes(id);
		}

		public dynamic GetObjectByPersistReference3(object PersistReference, out int ErrorCode)
		{
			object found = PersistReference is byte[] b ? Doc.Find(Encoding.UTF8.GetString(b)) : null;
			ErrorCode = found == null ? 1 : 0;
			return found;
		}

		public dynamic IGet3rdPartyStorageStore(string StreamName, bool IsStoring)
		{
			if (!IsStoring && !Doc.Storages.ContainsKey(StreamName)) return null;
			return new StorageProxy(Doc.Storage(StreamName)).GetTransparentProxy();
		}

		/// <summary>
		/// Releasing does nothing and always succeeds; the streams stay in Storages whether or not
		/// one was opened.
		/// </summary>
		public bool IRelease3rdPartyStorageStore(string StreamName) => true;
		/// <summary>
		/// Both dimension precisions are fixed at 2 here, whatever the option, unlike SolidWorks,
		/// which returns the document's setting.
		/// </summary>
		public int GetUserPreferenceInteger(int UserPreferenceValue, int UserPreferenceOption) => UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swDetailingLinearDimPrecision || UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swDetailingAngularDimPrecision ? 2 : Doc.GetUserPreferenceIntegerValue(UserPreferenceValue);
		public bool SetUserPreferenceInteger(int UserPreferenceValue, int UserPreferenceOption, int Value)
		{
			if (UserPreferenceValue == (int)swUserPreferenceIntegerValue_e.swUnitSystem)
				Doc.Units = Value == (int)swUnitSystem_e.swUnitSystem_MKS ? "m" : Value == (int)swUnitSystem_e.swUnitSystem_CGS ? "cm" : Value == (int)swUnitSystem_e.swUnitSystem_IPS ? "in" : "mm";
			return Doc.SetUserPreferenceIntegerValue(UserPreferenceValue, Value);
		}
		/// <summary>
		/// Type, coordinates, Callout and SelectOption are ignored: the name alone is looked up as
		/// an id, then as a feature name, where SolidWorks uses Type to decide what the name refers
		/// to.
		/// </summary>
		public bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption)
		{
			object o = Doc.Find(Name) ?? Doc.AllFeatures().FirstOrDefault(f => f.Name == Name);
			return o != null && Doc.SelectionMgr.Select(o, Append, Mark);
		}
		/// <summary>
		/// Both report no rebuild errors whatever the document holds, unlike SolidWorks, which
		/// lists the features' errors and warnings.
		/// </summary>
		public int GetWhatsWrongCount() => 0;
		public bool GetWhatsWrong(out object Features, out object ErrorCodes, out object Warnings) { Features = new object[0]; ErrorCodes = new bool[0]; Warnings = new bool[0]; return true; }
		public bool DeleteFeatureMgrViewx64(ref long Handle) { long h = Handle; Doc.Views.FeatureTabs.RemoveAll(v => v.Handle == h); return true; }
		public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
		{
			Errors = 0;
			string ext = System.IO.Path.GetExtension(Name).ToLowerInvariant();
			// Version, Options and ExportData are ignored and Warnings is left as passed; a listed
			// export extension writes a text placeholder, not geometry as SolidWorks would.
			if (ext == ".sldprt" || ext == ".sldasm") Doc.App.SaveDocument(Doc, Name, true);
			else if (ExportFormats.Contains(ext)) Doc.Export(Name);
			else { Errors = 1; return false; }
			return true;
		}
	}

	public class FeatureManagerObject : FeatureManager
	{
		public Document Doc;
		public object[] GetFeatures(bool TopLevelOnly) => (TopLevelOnly ? Doc.Features : Doc.AllFeatures()).ToArray<object>();
	}

	public class ConfigurationObject : ConfigurationManager, Configuration
	{
		public Document Doc;
		public Configuration ActiveConfiguration => this;
		public Component2 GetRootComponent3(bool Resolve) => Doc.DocType == (int)swDocumentTypes_e.swDocASSEMBLY ? Doc.RootComponent : null;
	}

	public class EquationManager : EquationMgr
	{
		public Document Doc;
		public int GetCount() => Doc.Equations.Count;
		public string get_Equation(int Index) => Doc.Equations[Index];
		public void set_Equation(int Index, string Value)
		{
			if (Index < 0 || Index >= Doc.Equations.Count) Doc.Equations.Add(Value); else Doc.Equations[Index] = Value;
			Doc.ApplyEquations();
			Doc.Dirty = true;
		}
	}

	/// <summary>The document's selection list: objects with their marks.</summary>
	public class SelectionManager : SelectionMgr
	{
		public class Selected { public object Object; public int Mark; public Component Comp; }
		public Document Doc;
		public List<Selected> Items = new List<Selected>();
		readonly Dictionary<int, int> _colors = new Dictionary<int, int>();

		[System.Runtime.CompilerServices.IndexerName("SelectionColor")]
		public int this[int PropId] { get => _colors.TryGetValue(PropId, out int c) ? c : 0; set => _colors[PropId] = value; }

		/// <summary>The selection box of the open page: in SolidWorks it lists what is selected.</summary>
		PmControl Box => Doc.App?.OpenPage?.Controls.FirstOrDefault(c => c.ControlType == (int)swPropertyManagerPageControlType_e.swControlType_Selectionbox);

		/// <summary>Selects an object. With a page open, the object goes into its selection box; unless the
		/// user picked it (the host then calls the page itself), the page is told as SolidWorks tells it:
		/// OnSubmitSelection, then OnSelectionboxListChanged.</summary>
		public bool Select(object o, bool append, int mark, Component comp = null, bool byUser = false)
		{
			if (!append) Clear(byUser);
			PmControl box = Box;
			if (box != null && !box.Selections.Contains(o))
			{
				string text = o.ToString();
				if (byUser || box.Page.Handler.OnSubmitSelection(box.Id, o, (o as Selectable)?.GetType() ?? 0, ref text))
				{
					box.Selections.Add(o);
					box.Items.Add(text);
					if (!byUser) box.Page.Handler.OnSelectionboxListChanged(box.Id, box.Selections.Count);
				}
			}
			if (!Items.Any(i => i.Object == o)) Items.Add(new Selected { Object = o, Mark = mark, Comp = comp ?? (o as Selectable)?.Owner });
			Doc.Raise("NewSelectionNotify");
			Doc.Raise("UserSelectionPostNotify");
			return true;
		}
		public bool Remove(object o)
		{
			PmControl box = Box;
			bool removed = Items.RemoveAll(i => i.Object == o) > 0;
			if (box != null && box.Selections.Contains(o))
			{
				box.Items.RemoveAt(box.Selections.IndexOf(o)); box.Selections.Remove(o); box.Selected.Clear();
				box.Page.Handler.OnSelectionboxListChanged(box.Id, box.Selections.Count);
			}
			return removed;
		}
		public void Clear(bool byUser = false)	// clearing empties the box without a call of the page
		{
			Items.Clear();
			PmControl box = Box;
			if (box != null && box.Selections.Count > 0)
			{
				box.Items.Clear(); box.Selections.Clear(); box.Selected.Clear();
			}
			Doc.Raise("ClearSelectionsNotify");
		}
		List<Selected> Marked(int mark) => Items.Where(i => mark == -1 || i.Mark == mark).ToList();

		public int GetSelectedObjectCount() => Items.Count;
		public int GetSelectedObjectCount2(int Mark) => Marked(Mark).Count;
		public int DeSelect(object AtIndex)
		{
			int[] idx = AtIndex is int i ? new[] { i } : ((Array)AtIndex).Cast<object>().Select(Convert.ToInt32).ToArray();
			List<Selected> gone = idx.Where(x => x >= 1 && x <= Items.Count).Select(x => Items[x - 1]).ToList();
			Items.RemoveAll(gone.Contains);
			return gone.Count;
		}
		public object GetSelectedObject5(int AtIndex) => GetSelectedObject6(AtIndex, -1);
		public object GetSelectedObject6(int Index, int Mark) { List<Selected> m = Marked(Mark); return Index >= 1 && Index <= m.Count ? m[Index - 1].Object : null; }
		public int GetSelectedObjectType3(int Index, int Mark)
		{
			object o = GetSelectedObject6(Index, Mark);
			return o is Selectable e ? e.GetType() : 0;
		}
		public SelectData CreateSelectData() => new SelectDataObject();
		public Component2 GetSelectedObjectsComponent3(int Index, int Mark) { List<Selected> m = Marked(Mark); return Index >= 1 && Index <= m.Count ? m[Index - 1].Comp : null; }
		public int AddSelectionListObjects(object Objects, SelectData Data)
		{
			int n = 0;
			// A DispatchWrapper passes the object it wraps, as COM marshals it.
			foreach (object o in (Array)Objects) { Select(o is System.Runtime.InteropServices.DispatchWrapper w ? w.WrappedObject : o, true, Data == null ? 0 : Data.Mark); n++; }
			return n;
		}
		public bool SetSelectedObjectMark(int AtIndex, int Mark, int Action)
		{
			if (AtIndex < 1 || AtIndex > Items.Count) return false;
			Items[AtIndex - 1].Mark = Mark;
			return true;
		}
	}
}
