// Stand-in for SolidWorks: the geometry and feature objects of a document (features, sketches, dimensions,
// bodies with faces/edges/vertices, components, attributes), as read from the stand-in's document file.
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SolidWorksHost
{
	/// <summary>Anything selectable: it has a type code, a persistent id and an optional entity name.</summary>
	public class Selectable
	{
		public Document Doc;
		public string Id;
		public int TypeCode;
		string _modelName = "";
		/// <summary>The name is the model's: an instance's name is its original's.</summary>
		public string ModelName { get => Original?.ModelName ?? _modelName; set { if (Original != null) Original.ModelName = value; else _modelName = value; } }
		/// <summary>In an assembly: the component instance the object belongs to, and the model's own object.</summary>
		public Component Owner;
		public Selectable Original;

		/// <summary>This object's counterpart of an object of the same model (its own instance of it in a component).</summary>
		protected T Mine<T>(T o) where T : Selectable => Owner == null ? o : Owner.Instance(o);

		public new int GetType() => TypeCode;
		public bool DeleteModelName() { ModelName = ""; return true; }
		/// <summary>An entity of a part that the active assembly holds is selected in the assembly, through its component.</summary>
		Document Target => Owner?.Doc ?? (Doc.App?.ActiveDoc is Document a && a != Doc && a.Components.Any(c => c.Model == Doc) ? a : Doc);
		public bool Select4(bool Append, SelectData Data) => Select2(Append, Data == null ? 0 : Data.Mark);
		/// <summary>Selecting an entity that is already selected deselects it (it toggles, as a click on it does).</summary>
		public bool Select2(bool Append, int Mark)
		{
			Document t = Target;
			if (t.SelectionMgr.Items.Any(i => i.Object == this)) return t.SelectionMgr.Remove(this);
			return t.SelectionMgr.Select(this, Append, Mark, t == Doc ? null : Owner ?? t.Components.First(c => c.Model == Doc));
		}
		public bool Select2(bool Append, SelectData Data) => Select4(Append, Data);
		public bool Select(bool Append, int Mark) => Select2(Append, Mark);
		public bool DeSelect() => Target.SelectionMgr.Remove(this);
		public Component2 GetComponent() => Owner;
		public Component2 IGetComponent2() => Owner;
		public IAttribute IFindAttribute(AttributeDef def, int WhichOne)
		{
			return Doc.Features.Select(f => f.Attribute).Where(a => a != null && a.Definition == def && a.Entities.Contains(Id)).Skip(WhichOne).FirstOrDefault();
		}
		public override string ToString() => Id;
		public object Copy() => MemberwiseClone();
	}

	/// <summary>What SolidWorks hands out as an IEntity: all that is selectable but a body or a component.</summary>
	public class Entity : Selectable, IEntity { }

	public class Face : Entity, SolidWorks.Interop.sldworks.Face, Face2
	{
		public Body Body;
		public Feature Feature;
		public Body2 GetBody() => Mine(Body);
		public SolidWorks.Interop.sldworks.Feature GetFeature() => Feature;
	}

	public class Edge : Entity, SolidWorks.Interop.sldworks.Edge
	{
		public Body Body;
		public Vertex Start, End;
		public Body2 GetBody() => Mine(Body);
		public SolidWorks.Interop.sldworks.Vertex GetStartVertex() => Mine(Start);
		public SolidWorks.Interop.sldworks.Vertex GetEndVertex() => Mine(End);
		public Body2 CreateWireBody() => new Body { Doc = Doc, Id = Id + ".wire", Name = Id + ".wire", BodyType = (int)swBodyType_e.swWireBody };
	}

	public class Vertex : Entity, SolidWorks.Interop.sldworks.Vertex
	{
		public Body Body;
		public object[] GetEdges() => Body.Edges.Where(e => e.Start == (Original ?? this) || e.End == (Original ?? this)).Select(Mine).ToArray<object>();
	}

	public class Body : Selectable, Body2
	{
		public string Name { get; set; }
		public int BodyType;
		public string Material = "";
		bool _visible = true;
		public bool Visible { get => ((Body)Original)?.Visible ?? _visible; set { if (Original != null) ((Body)Original).Visible = value; else _visible = value; } }
		public void HideBody(bool Hide) => Visible = !Hide;
		public List<Face> Faces = new List<Face>();
		public List<Edge> Edges = new List<Edge>();
		public List<Vertex> Vertices = new List<Vertex>();
		public List<Feature> Features = new List<Feature>();

		int IBody2.GetType() => BodyType;
		public int GetFaceCount() => Faces.Count;
		public int GetEdgeCount() => Edges.Count;
		public int GetVertexCount() => Vertices.Count;
		public object[] GetFaces() => Faces.Select(Mine).ToArray<object>();
		public object[] GetEdges() => Edges.Select(Mine).ToArray<object>();
		public object[] GetVertices() => Vertices.Select(Mine).ToArray<object>();
		public object GetFeatures() => Features.ToArray<object>();
		public Face2 GetFirstFace() => Mine(Faces.FirstOrDefault());
		public string GetMaterialIdName2() => Material;
		// The body changes when its definition does: the stamp follows its type and entity counts.
		public int GetUpdateStamp() => 1 + BodyType + 10 * Vertices.Count + 10000 * Edges.Count + 10000000 * Faces.Count;
	}

	public class BodyFolderObject : BodyFolder
	{
		public List<Body> Bodies;
		public int GetBodyCount() => Bodies.Count;
		public object[] GetBodies() => Bodies.ToArray<object>();
	}

	public class Feature : Entity, SolidWorks.Interop.sldworks.Feature
	{
		public string Name { get; set; }
		public string TypeName;
		public bool Suppressed;
		public Feature Parent;
		public List<Feature> SubFeatures = new List<Feature>();
		public List<Dimension> Dimensions = new List<Dimension>();
		public List<Face> Faces = new List<Face>();
		public List<Feature> Parents = new List<Feature>();
		public SketchObject Sketch;
		public AttributeObject Attribute;
		public BodyFolderObject Folder;
		public object Definition;

		/// <summary>
		/// The stub reports every feature as shown, whatever its state, whereas SolidWorks gives
		/// the feature's actual visibility state.
		/// </summary>
		public int Visible => (int)swVisibilityState_e.swVisibilityStateShown;
		public string GetTypeName() => TypeName;
		public string GetTypeName2() => TypeName;
		public dynamic GetSpecificFeature2() => (object)Sketch ?? (object)Attribute ?? (object)Folder ?? this;
		public dynamic GetDefinition() => Definition;
		public SolidWorks.Interop.sldworks.Feature GetNextFeature()
		{
			List<Feature> list = Parent == null ? Doc.Features : Parent.SubFeatures;
			int i = list.IndexOf(this);
			return i >= 0 && i + 1 < list.Count ? list[i + 1] : null;
		}
		public SolidWorks.Interop.sldworks.Feature GetFirstSubFeature() => SubFeatures.FirstOrDefault();
		public SolidWorks.Interop.sldworks.Feature GetNextSubFeature() => GetNextFeature();
		public SolidWorks.Interop.sldworks.Feature GetOwnerFeature() => Parent;
		public object[] GetParents() => Parents.ToArray<object>();
		public SolidWorks.Interop.sldworks.Feature IGetChildren() => Doc.Features.FirstOrDefault(f => f.Parents.Contains(this));
		public object[] GetFaces() => Faces.ToArray<object>();
		public int GetFaceCount() => Faces.Count;
		public object GetBody() => Faces.Select(f => f.Body).FirstOrDefault();
		public Body2 IGetBody2() => Faces.Select(f => f.Body).FirstOrDefault();
		/// <summary>
		/// The stamp is always 1 here, so it never changes, whereas in SolidWorks a feature's
		/// update stamp changes each time the feature is rebuilt or edited.
		/// </summary>
		public int GetUpdateStamp() => 1;
		public bool IsSuppressed() => Suppressed;
		public bool SetSuppression(int SuppressionState) { Suppressed = SuppressionState == (int)swFeatureSuppressionAction_e.swSuppressFeature; return true; }
		public int GetEditStatus() => 0;
		public object GetFirstDisplayDimension() => Dimensions.Select(d => d.Display).FirstOrDefault();
		public object GetNextDisplayDimension(object DispDim)
		{
			int i = Dimensions.FindIndex(d => d.Display == DispDim);
			return i >= 0 && i + 1 < Dimensions.Count ? Dimensions[i + 1].Display : null;
		}
	}

	/// <summary>A dimension "name@feature" with its value in SI units (metre, radian) and its kind.</summary>
	public class Dimension : Entity, SolidWorks.Interop.sldworks.Dimension
	{
		public string Name { get; set; }
		public Feature Feature;
		public double Value;
		public int Kind;	// 0 length, 1 angle, 2 dimensionless
		public bool Driven;
		public DisplayDimensionObject Display;

		public Dimension() { Display = new DisplayDimensionObject { Dim = this, TypeCode = (int)swSelectType_e.swSelDIMENSIONS }; }
		int IDimension.GetType() => Kind;
		public string FullName => Name + "@" + Feature.Name;
		public int DrivenState => Driven ? (int)swDimensionDrivenState_e.swDimensionDriven : (int)swDimensionDrivenState_e.swDimensionDriving;
		public SolidWorks.Interop.sldworks.Feature GetFeatureOwner() => Feature;
		public double GetUserValueIn(object Doc) => Kind == 0 ? Value / Document.LengthScale(((Document)Doc).Units) : Kind == 1 ? Value * 180 / System.Math.PI : Value;
		/// <summary>
		/// WhichConfigurations is ignored in this stub and the one value is always set, whereas
		/// SolidWorks applies the new value only to the configurations it names.
		/// </summary>
		public int SetUserValueIn2(object Doc, double NewValue, int WhichConfigurations)
		{
			if (Driven) return 1;
			Value = Kind == 0 ? NewValue * Document.LengthScale(((Document)Doc).Units) : Kind == 1 ? NewValue * System.Math.PI / 180 : NewValue;
			return 0;
		}
	}

	/// <summary>What is selected when a dimension is picked.</summary>
	public class DisplayDimensionObject : Entity, DisplayDimension
	{
		public Dimension Dim;
		public SolidWorks.Interop.sldworks.Dimension GetDimension2(int Index) => Dim;
	}

	/// <summary>A sketch: the specific feature of a sketch feature, which (as in SolidWorks) is a feature too.</summary>
	public class SketchObject : Feature, Sketch, SolidWorks.Interop.sldworks.Feature
	{
		public Feature Feature;
		public new string Name { get => Feature.Name; set => Feature.Name = value; }
		public List<SketchSegmentObject> Segments = new List<SketchSegmentObject>();
		public List<SketchPointObject> Points = new List<SketchPointObject>();
		public int GetSplineCount(ref int PointCount)
		{
			PointCount = Segments.Where(s => s.Kind == (int)swSketchSegments_e.swSketchSPLINE).Sum(s => s.Handles.Count);
			return Segments.Count(s => s.Kind == (int)swSketchSegments_e.swSketchSPLINE);
		}
		public object[] GetSketchSegments() => Segments.ToArray<object>();
		/// <summary>
		/// Always false in this stub, whereas SolidWorks returns true for a 3D sketch.
		/// </summary>
		public bool Is3D() => false;
		/// <summary>
		/// The stub calls a sketch under-constrained only when it has a spline, and fully
		/// constrained otherwise, whereas SolidWorks works the status out from the sketch's actual
		/// dimensions and relations.
		/// </summary>
		public int GetConstrainedStatus() => Segments.Any(x => x.Kind == (int)swSketchSegments_e.swSketchSPLINE) ? (int)swConstrainedStatus_e.swUnderConstrained : (int)swConstrainedStatus_e.swFullyConstrained;
		public object GetSketchPoints2() => Points.ToArray<object>();
	}

	public class SketchSegmentObject : Entity, SketchSegment, SketchSpline
	{
		public string Name;
		public int Kind;
		public SketchObject Sketch;
		public List<SplineHandleObject> Handles = new List<SplineHandleObject>();
		int ISketchSegment.GetType() => Kind;
		public SolidWorks.Interop.sldworks.Sketch GetSketch() => Mine(Sketch);
		public string GetName() => Name;
		public object[] GetSplineHandles() => Handles.ToArray<object>();
	}

	public class SketchPointObject : Entity, SketchPoint
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	public class SplineHandleObject : SplineHandle
	{
		public int SplinePointNumber { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public bool Editable { get; set; }
		public bool TangentDriving { get; set; }
		public double TangentRadialDirection { get; set; }
		readonly double[] _magnitude = new double[3];
		public double this[int Direction] { get => _magnitude[Direction]; set => _magnitude[Direction] = value; }
	}

	public class AttributeDefObject : AttributeDef
	{
		public string Name;
	}

	/// <summary>An attribute feature: string parameters and the ids of the entities it is attached to.</summary>
	public class AttributeObject : SolidWorks.Interop.sldworks.Attribute
	{
		public AttributeDefObject Definition;
		public Dictionary<string, string> Values = new Dictionary<string, string>();
		public List<string> Entities = new List<string>();
		public SolidWorks.Interop.sldworks.Parameter GetParameter(string NameIn) => Values.ContainsKey(NameIn) ? new ParameterObject { Text = Values[NameIn] } : null;
		public AttributeDef GetDefinition() => Definition;
	}

	public class ParameterObject : SolidWorks.Interop.sldworks.Parameter
	{
		public string Text;
		public string GetStringValue() => Text;
	}

	public class Transform : MathTransform
	{
		public double[] ArrayData { get; set; } = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
	}

	/// <summary>An assembly component: a part or sub-assembly file placed with a transform.</summary>
	public class Component : Selectable, Component2
	{
		public string Name2 { get; set; }
		public int Visible { get; set; } = (int)swComponentVisibilityState_e.swComponentVisible;
		public MathTransform Transform2 { get; set; } = new Transform();
		public Document Model;
		public bool Root;
		public List<Component> Children = new List<Component>();
		readonly Dictionary<Selectable, Selectable> _instances = new Dictionary<Selectable, Selectable>();

		/// <summary>The component's own object for an object of its model: as in SolidWorks, each instance has its
		/// own objects, whose component is the instance; their names and shown state are the model's.</summary>
		public T Instance<T>(T o) where T : Selectable
		{
			if (o == null || o is Component || o.Owner != null) return o;
			if (!_instances.TryGetValue(o, out Selectable i))
			{
				_instances[o] = i = (Selectable)o.Copy();
				i.Owner = this;
				i.Original = o;
			}
			return (T)i;
		}

		public object GetCorresponding(object Obj) => Obj is Selectable s && s.Doc == Model ? Instance(s) : null;
		public dynamic GetModelDoc2() => Model;
		public ModelDoc2 IGetModelDoc() => Model;
		public object[] GetChildren() => (Root || Model == null ? Children : Model.RootComponent.Children).ToArray<object>();
		/// <summary>
		/// Always an empty array here, whereas SolidWorks returns the mates that reference the
		/// component.
		/// </summary>
		public object[] GetMates() => new object[0];
		public object[] GetBodies2(int BodyType) { object[] b = Model?.BodiesOf(BodyType); return b == null || b.Length == 0 ? null : b.Select(x => Instance((Body)x)).ToArray<object>(); }
		public object[] GetBodies3(int BodyType, out object BodiesInfo) { object[] b = GetBodies2(BodyType); BodiesInfo = b?.Select(x => 0).ToArray(); return b; }
		public object GetBody() => Instance(Model?.Bodies.FirstOrDefault());
		public SolidWorks.Interop.sldworks.Feature FirstFeature() => Model?.Features.FirstOrDefault();
		public bool IsRoot() => Root;
		/// <summary>
		/// Always false in this stub, whereas SolidWorks reports whether the component is
		/// suppressed.
		/// </summary>
		public bool IsSuppressed() => false;
		/// <summary>
		/// ConsiderSuppressed is ignored here, since the stub never suppresses components, whereas
		/// SolidWorks also counts a suppressed component as hidden when that argument is true.
		/// </summary>
		public bool IsHidden(bool ConsiderSuppressed) => Visible == (int)swComponentVisibilityState_e.swComponentHidden;
		public bool Select4(bool Append, SelectData Data, bool ShowPopup) => Select4(Append, Data);
	}

	public class SelectDataObject : SelectData
	{
		public int Mark { get; set; }
	}
}
