// Stand-in for Rhino, the CAD host, written from the calls this project makes: a document whose
// object, layer, view and instance-definition tables are kept in memory.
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
        public static RhinoDoc ActiveDoc => active ?? (active = new RhinoDoc());

        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public ViewTable Views { get; } = new ViewTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;

        /// <summary>Writes the selected curves' points to the file, one curve a line.</summary>
        public bool ExportSelected(string filePath)
        {
            var lines = Objects.Where(o => o.Selected).Select(o => o.Geometry).OfType<Curve>()
                .Select(c => string.Join(";", c.GetPoints().Select(p => p.ToString())));
            System.IO.File.WriteAllLines(filePath, lines);
            return true;
        }
    }

    public static class RhinoApp
    {
        public static void WriteLine(string message) { Console.WriteLine(message); }

        /// <summary>This host has no command line to run scripts on.</summary>
        public static bool RunScript(string script, bool echo) { return true; }

        public static IntPtr MainWindowHandle() { return IntPtr.Zero; }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType : uint { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, Annotation = 512, TextDot = 8192, Extrusion = 1073741824, AnyObject = 4294967295 }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }

        /// <summary>Objects of this host belong to no group.</summary>
        public int GroupCount => 0;
        public int[] GetGroupList() { return null; }
    }

    public class Layer
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Index { get; internal set; } = -1;
        public string Name { get; set; }
        public Guid ParentLayerId { get; set; }
        public bool IsLocked { get; set; }
        internal bool IsDeleted;
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        internal bool IsDeleted;
        internal bool Selected;

        public int Select(bool on) { Selected = on; return on ? 1 : 0; }
    }

    public class InstanceDefinition
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public GeometryBase[] Geometry { get; internal set; }
    }

    /// <summary>A reference to a document object, as a pick hands it on.</summary>
    public class ObjRef
    {
        private readonly RhinoObject obj;
        public ObjRef(RhinoObject obj) { this.obj = obj; }
        public ObjRef(RhinoDoc doc, Guid id) { obj = doc.Objects.FindId(id); }
        public Guid ObjectId => obj?.Id ?? Guid.Empty;
        public Curve Curve() { return obj?.Geometry as Curve; }
        public Brep Brep() { return obj?.Geometry is Extrusion e ? e.ToBrep() : obj?.Geometry as Brep; }
    }

    public class ConstructionPlane
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
    }

    public class DimensionStyle
    {
        public enum ArrowType { None = 0, SolidTriangle = 1, Dot = 2, Tick = 3 }
        public ArrowType ArrowType1 { get; set; } = ArrowType.SolidTriangle;
        public ArrowType ArrowType2 { get; set; } = ArrowType.SolidTriangle;
        public double ArrowLength { get; set; } = 1;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            var obj = new RhinoObject(geometry.Duplicate(), attributes);
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddCurve(Curve curve) { return Add(curve, null); }
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) { return Add(new Rhino.Geometry.Point(point), attributes); }

        /// <summary>A placed block: its definition's index and the transform that places it.</summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            return Add(new InstanceReferenceGeometry(instanceDefinitionIndex, instanceXform), null);
        }

        public RhinoObject FindId(Guid id) { return objects.FirstOrDefault(o => o.Id == id && !o.IsDeleted); }
        public RhinoObject Find(Guid id) { return FindId(id); }

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.IsDeleted = true;
            return true;
        }

        public int Delete(IEnumerable<Guid> objectIds, bool quiet) { return objectIds.Count(id => Delete(id, quiet)); }

        public int UnselectAll()
        {
            int n = objects.Count(o => o.Selected);
            foreach (var o in objects) o.Selected = false;
            return n;
        }

        public IEnumerator<RhinoObject> GetEnumerator() { return objects.Where(o => !o.IsDeleted).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LayerTable
    {
        private readonly List<Layer> layers = new List<Layer>();

        /// <summary>Adds the layer and gives it its index; -1 when a layer of that name is there already.</summary>
        public int Add(Layer layer)
        {
            if (string.IsNullOrEmpty(layer.Name) || FindName(layer.Name, 0) != null) return -1;
            layer.Index = layers.Count;
            layers.Add(layer);
            return layer.Index;
        }

        public Layer FindName(string layerName, int startIndex) { return layers.FirstOrDefault(l => !l.IsDeleted && l.Name == layerName); }

        public bool Delete(Layer layer, bool quiet)
        {
            if (!layers.Contains(layer) || layer.IsDeleted) return false;
            layer.IsDeleted = true;
            return true;
        }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> views = new List<RhinoView>();

        internal ViewTable() { views.Add(new RhinoView("Top", new Rectangle(0, 0, 800, 600), this)); }

        public RhinoView ActiveView => views.FirstOrDefault();

        /// <summary>Nothing is drawn on this host.</summary>
        public void Redraw() { }

        public RhinoView Add(string title, DefinedViewportProjection projection, Rectangle position, bool floating)
        {
            var view = new RhinoView(title, position, this);
            views.Add(view);
            return view;
        }

        internal void Remove(RhinoView view) { views.Remove(view); }

        public IEnumerator<RhinoView> GetEnumerator() { return views.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class InstanceDefinitionTable
    {
        private readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        public InstanceDefinition Find(string instanceDefinitionName) { return definitions.FirstOrDefault(d => d.Name == instanceDefinitionName); }

        /// <summary>A block of copies of the geometry; -1 when the name is taken or there is no geometry.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            var list = geometry?.Where(g => g != null).Select(g => g.Duplicate()).ToArray();
            if (string.IsNullOrEmpty(name) || Find(name) != null || list == null || list.Length == 0) return -1;
            definitions.Add(new InstanceDefinition { Index = definitions.Count, Name = name, Geometry = list });
            return definitions.Count - 1;
        }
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
