// Stand-in for Rhino, the CAD host, written from the calls this project makes: a document whose
// object, layer, group, view and instance-definition tables are kept in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem { None = 0, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public class RhinoDoc
    {
        private static RhinoDoc active;

        /// <summary>The open document; the host starts with one empty document.</summary>
        public static RhinoDoc ActiveDoc { get => active ?? (active = new RhinoDoc()); set => active = value; }

        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable();
            Groups = new GroupTable();
            Views = new ViewTable(this);
            InstanceDefinitions = new InstanceDefinitionTable();
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public GroupTable Groups { get; }
        public ViewTable Views { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
        public double ModelAngleToleranceDegrees => ModelAngleToleranceRadians * 180.0 / Math.PI;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public string Name { get; set; } = "Untitled";
        public string Path { get; set; }

        /// <summary>Writes the selected curves' points to the file, one curve a line.</summary>
        public bool ExportSelected(string filePath)
        {
            var lines = Objects.GetSelectedObjects(false, false).Select(o => o.Geometry).OfType<Curve>()
                .Select(c => string.Join(";", c.GetPoints().Select(p => p.ToString())));
            System.IO.File.WriteAllLines(filePath, lines);
            return true;
        }
    }

    public static class RhinoApp
    {
        public static readonly List<string> CommandHistory = new List<string>();

        public static void WriteLine(string message) { Console.WriteLine(message); }
        public static void WriteLine(string format, params object[] args) { Console.WriteLine(format, args); }
        public static void Write(string message) { Console.Write(message); }

        /// <summary>Scripts are kept in the history; this host has no command line to run them.</summary>
        public static bool RunScript(string script, bool echo) { CommandHistory.Add(script); return true; }

        public static IntPtr MainWindowHandle() { return IntPtr.Zero; }
        public static string Version => "stand-in";
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType : uint { None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, Annotation = 512, InstanceReference = 4096, TextDot = 8192, Hatch = 65536, Extrusion = 1073741824, AnyObject = 4294967295 }
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectDecoration { None = 0, StartArrowhead = 1, EndArrowhead = 2, BothArrowhead = 3 }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public ObjectDecoration ObjectDecoration { get; set; }
        private readonly List<int> groups = new List<int>();
        public int GroupCount => groups.Count;
        public int[] GetGroupList() { return groups.Count == 0 ? null : groups.ToArray(); }
        public void AddToGroup(int groupIndex) { if (!groups.Contains(groupIndex)) groups.Add(groupIndex); }
        public ObjectAttributes Duplicate() { var a = (ObjectAttributes)MemberwiseClone(); a.groups.Clear(); a.groups.AddRange(groups); return a; }
    }

    public class Layer
    {
        public Layer() { }
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Index { get; internal set; } = -1;
        public string Name { get; set; }
        public string FullPath => Name;
        public Color Color { get; set; } = Color.Black;
        public Guid ParentLayerId { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public bool IsDeleted { get; internal set; }
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes, RhinoDoc doc)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
            Document = doc;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public RhinoDoc Document { get; }
        public bool IsDeleted { get; internal set; }
        public bool IsLocked { get; internal set; }
        public bool IsSelected(bool checkSubObjects) { return Selected; }
        internal bool Selected;

        public int Select(bool on) { Selected = on; return on ? 1 : 0; }
        public int Select(bool on, bool syncHighlight) { return Select(on); }
        public bool CommitChanges() { return true; }
        public ObjectType ObjectType => Geometry.ObjectType;

        internal static ObjectType TypeOf(GeometryBase g)
        {
            return g.ObjectType;
        }

        internal static ObjectType TypeOfGeometry(GeometryBase g)
        {
            switch (g)
            {
                case Curve _: return ObjectType.Curve;
                case Brep _: return ObjectType.Brep;
                case Mesh _: return ObjectType.Mesh;
                case Extrusion _: return ObjectType.Extrusion;
                case Surface _: return ObjectType.Surface;
                case Rhino.Geometry.Point _: return ObjectType.Point;
                case TextDot _: return ObjectType.TextDot;
                case AnnotationBase _: return ObjectType.Annotation;
                default: return ObjectType.None;
            }
        }
    }

    public class InstanceDefinition
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Point3d BasePoint { get; internal set; }
        public GeometryBase[] Geometry { get; internal set; }
    }

    /// <summary>A reference to a document object, as a pick hands it on.</summary>
    public class ObjRef
    {
        private readonly RhinoObject obj;
        public ObjRef(RhinoObject obj) { this.obj = obj; }
        public ObjRef(Guid id) { obj = RhinoDoc.ActiveDoc.Objects.FindId(id); }
        public ObjRef(RhinoDoc doc, Guid id) { obj = doc.Objects.FindId(id); }
        public Guid ObjectId => obj?.Id ?? Guid.Empty;
        public RhinoObject Object() { return obj; }
        public GeometryBase Geometry() { return obj?.Geometry; }
        public Curve Curve() { return obj?.Geometry as Curve; }
        public Brep Brep() { return obj?.Geometry is Extrusion e ? e.ToBrep() : obj?.Geometry as Brep; }
        public Mesh Mesh() { return obj?.Geometry as Mesh; }
        public Rhino.Geometry.Point Point() { return obj?.Geometry as Rhino.Geometry.Point; }
        public Surface Surface() { return obj?.Geometry as Surface; }
    }

    public class ConstructionPlane
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
    }

    public class DimensionStyle
    {
        public enum ArrowType { None = 0, SolidTriangle = 1, Dot = 2, Tick = 3, ShortTriangle = 4, OpenArrow = 5, Rectangle = 6, LongTriangle = 7, LongerTriangle = 8 }
        public ArrowType ArrowType1 { get; set; } = ArrowType.SolidTriangle;
        public ArrowType ArrowType2 { get; set; } = ArrowType.SolidTriangle;
        public double ArrowLength { get; set; } = 1;
        public double TextHeight { get; set; } = 1;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }

        public int Count => objects.Count(o => !o.IsDeleted);

        public Guid Add(GeometryBase geometry) { return Add(geometry, null); }

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            var obj = new RhinoObject(geometry.Duplicate(), attributes?.Duplicate(), doc);
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddCurve(Curve curve) { return Add(curve); }
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) { return Add(curve, attributes); }
        public Guid AddBrep(Brep brep) { return Add(brep); }
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) { return Add(brep, attributes); }
        public Guid AddMesh(Mesh mesh) { return Add(mesh); }
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) { return Add(mesh, attributes); }
        public Guid AddPoint(Point3d point) { return Add(new Rhino.Geometry.Point(point)); }
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) { return Add(new Rhino.Geometry.Point(point), attributes); }
        public Guid AddPolyline(IEnumerable<Point3d> points) { return Add(new PolylineCurve(points)); }
        public Guid AddLine(Point3d from, Point3d to) { return Add(new LineCurve(from, to)); }
        public Guid AddText(TextEntity text) { return Add(text); }
        public Guid AddText(TextEntity text, ObjectAttributes attributes) { return Add(text, attributes); }
        public Guid AddTextDot(TextDot dot) { return Add(dot); }
        public Guid AddLinearDimension(LinearDimension dimension) { return Add(dimension); }
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) { return Add(dimension, attributes); }

        /// <summary>An instance of a block: the definition's geometry, transformed, as one object.</summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            var def = doc.InstanceDefinitions[instanceDefinitionIndex];
            if (def == null) return Guid.Empty;
            var instance = new InstanceReferenceGeometry(def.Index, instanceXform);
            return Add(instance);
        }

        public RhinoObject FindId(Guid id) { return objects.FirstOrDefault(o => o.Id == id && !o.IsDeleted); }
        public RhinoObject Find(Guid id) { return FindId(id); }

        public RhinoObject[] FindByLayer(Layer layer)
        {
            return layer == null ? new RhinoObject[0] : objects.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).ToArray();
        }

        public RhinoObject[] FindByLayer(string layerName) { return FindByLayer(doc.Layers.FindName(layerName)); }

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null || obj.IsLocked) return false;
            obj.IsDeleted = true;
            return true;
        }

        public int Delete(IEnumerable<Guid> objectIds, bool quiet) { return objectIds.Count(id => Delete(id, quiet)); }
        public bool Delete(RhinoObject obj, bool quiet) { return obj != null && Delete(obj.Id, quiet); }

        public bool Unlock(Guid objectId, bool ignoreLayerMode)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.IsLocked = false;
            return true;
        }

        public bool Lock(Guid objectId, bool ignoreLayerMode)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.IsLocked = true;
            return true;
        }

        public bool Replace(Guid objectId, GeometryBase geometry)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.Geometry = geometry.Duplicate();
            return true;
        }

        public bool Select(Guid objectId) { var o = FindId(objectId); return o != null && o.Select(true) == 1; }
        public bool Select(Guid objectId, bool select) { var o = FindId(objectId); if (o == null) return false; o.Select(select); return true; }

        public int UnselectAll()
        {
            int n = objects.Count(o => o.Selected);
            foreach (var o in objects) o.Selected = false;
            return n;
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) { return objects.Where(o => !o.IsDeleted && o.Selected).ToList(); }

        public IEnumerator<RhinoObject> GetEnumerator() { return objects.Where(o => !o.IsDeleted).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> layers = new List<Layer>();

        public int Count => layers.Count;
        public Layer this[int index] => index >= 0 && index < layers.Count ? layers[index] : null;
        public Layer CurrentLayer => layers.FirstOrDefault();

        /// <summary>Adds a copy of the layer; -1 when a layer of that name is there already.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name) || FindName(layer.Name) != null) return -1;
            var added = new Layer { Name = layer.Name, Color = layer.Color, ParentLayerId = layer.ParentLayerId, IsVisible = layer.IsVisible, IsLocked = layer.IsLocked, Index = layers.Count };
            layers.Add(added);
            return added.Index;
        }

        public int Add(string layerName, Color layerColor) { return Add(new Layer { Name = layerName, Color = layerColor }); }

        public Layer FindName(string layerName) { return layers.FirstOrDefault(l => !l.IsDeleted && l.Name == layerName); }
        public Layer FindName(string layerName, int startIndex) { return FindName(layerName); }
        public Layer FindIndex(int index) { return this[index]; }
        public Layer FindId(Guid id) { return layers.FirstOrDefault(l => !l.IsDeleted && l.Id == id); }
        public int Find(string layerName, bool ignoreDeletedLayers) { return FindName(layerName)?.Index ?? -1; }

        public bool Delete(Layer layer, bool quiet)
        {
            var l = layer == null ? null : FindId(layer.Id);
            if (l == null) return false;
            l.IsDeleted = true;
            return true;
        }

        public bool Delete(int layerIndex, bool quiet) { return Delete(this[layerIndex], quiet); }

        public IEnumerator<Layer> GetEnumerator() { return layers.Where(l => !l.IsDeleted).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GroupTable
    {
        private readonly List<List<Guid>> groups = new List<List<Guid>>();
        public int Count => groups.Count;
        public int Add() { groups.Add(new List<Guid>()); return groups.Count - 1; }
        public int Add(IEnumerable<Guid> objectIds) { groups.Add(objectIds.ToList()); return groups.Count - 1; }
        public bool AddToGroup(int groupIndex, Guid objectId) { groups[groupIndex].Add(objectId); return true; }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoView> views = new List<RhinoView>();

        internal ViewTable(RhinoDoc doc) { this.doc = doc; views.Add(new RhinoView("Top", new Rectangle(0, 0, 800, 600), this)); }

        public RhinoView ActiveView { get => views.FirstOrDefault(); set { } }
        public int RedrawCount { get; private set; }

        public void Redraw() { RedrawCount++; }

        public RhinoView Add(string title, DefinedViewportProjection projection, Rectangle position, bool floating)
        {
            var view = new RhinoView(title, position, this);
            views.Add(view);
            return view;
        }

        internal void Remove(RhinoView view) { views.Remove(view); }
        public RhinoView Find(string mainViewportName, bool compareCase) { return views.FirstOrDefault(v => v.MainViewport.Name == mainViewportName); }
        public RhinoView[] GetViewList(bool includeStandardViews, bool includePageViews) { return views.ToArray(); }

        public IEnumerator<RhinoView> GetEnumerator() { return views.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        private readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        public int Count => definitions.Count;
        public InstanceDefinition this[int index] => index >= 0 && index < definitions.Count ? definitions[index] : null;
        public InstanceDefinition Find(string instanceDefinitionName) { return definitions.FirstOrDefault(d => d.Name == instanceDefinitionName); }
        public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions) { return Find(instanceDefinitionName); }

        /// <summary>A block of copies of the geometry; -1 when the name is taken or there is no geometry.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            var list = geometry?.Where(g => g != null).Select(g => g.Duplicate()).ToArray();
            if (string.IsNullOrEmpty(name) || Find(name) != null || list == null || list.Length == 0) return -1;
            definitions.Add(new InstanceDefinition { Index = definitions.Count, Name = name, Description = description, BasePoint = basePoint, Geometry = list });
            return definitions.Count - 1;
        }

        public IEnumerator<InstanceDefinition> GetEnumerator() { return definitions.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Rhino.Geometry
{
    /// <summary>A placed block: the index of its definition and the transform that places it.</summary>
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(int instanceDefinitionIndex, Transform transform)
        {
            ParentIdefIndex = instanceDefinitionIndex;
            Xform = transform;
        }

        public int ParentIdefIndex { get; }
        public Transform Xform { get; private set; }
        public override bool Transform(Transform xform) { Xform = xform * Xform; return true; }
    }
}
