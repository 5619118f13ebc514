// Stand-in for Rhino, the CAD host, written from the calls this project makes: commands and
// plug-ins that a host example can create and run, object picking (GetObject takes the objects
// already selected in the document, as preselection does, and cancels when none are), mouse
// callbacks, the gumball, file dialogs and 3dm files kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }
    public enum RunMode { Interactive = 0, Scripted = 1 }

    [Flags]
    public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16 }

    [AttributeUsage(AttributeTargets.Class)]
    public class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        public virtual string LocalName => EnglishName;
        public Guid Id => GetType().GUID;
        public PlugIns.PlugIn PlugIn { get; internal set; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>How the host starts the command when the user types its name.</summary>
        public static Result Run(Command command, RhinoDoc doc, RunMode mode) { return command.RunCommand(doc, mode); }
    }
}

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2 }
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
        public string Name => GetType().Assembly.GetName().Name;
        public Guid Id => GetType().GUID;
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }

        /// <summary>How the host loads the plug-in: OnLoad, then its commands are there to run.</summary>
        public static LoadReturnCode Load(PlugIn plugIn, out string errorMessage)
        {
            errorMessage = string.Empty;
            return plugIn.OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Point = 7, Point2d = 8, Line2d = 9, Rectangle2d = 10, Object = 11, String = 12, CustomMessage = 13, Timeout = 14, Circle = 15, Plane = 16, Cylinder = 17, Sphere = 18, Angle = 19, Distance = 20, Direction = 21, Frame = 22, User1 = 0xFFFFFFF }
}

namespace Rhino.Input.Custom
{
    public abstract class GetBaseClass : IDisposable
    {
        public string CommandPrompt { get; private set; }
        public CommandLineOption[] Options => new CommandLineOption[0];
        public void SetCommandPrompt(string prompt) { CommandPrompt = prompt; }
        public GetResult Result() { return LastResult; }
        public Commands.Result CommandResult() { return LastResult == GetResult.Cancel ? Commands.Result.Cancel : Commands.Result.Success; }
        public void AcceptNothing(bool enable) { }
        protected GetResult LastResult = GetResult.NoResult;
        public void Dispose() { }
    }

    public class CommandLineOption { }

    /// <summary>Takes the objects already selected in the document, as preselection does; none cancels.</summary>
    public class GetObject : GetBaseClass
    {
        private List<RhinoObject> picked = new List<RhinoObject>();
        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public bool SubObjectSelect { get; set; }
        public bool GroupSelect { get; set; }
        public bool DeselectAllBeforePostSelect { get; set; }
        public int ObjectCount => picked.Count;

        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }
        public void EnablePostSelect(bool enable) { }

        public GetResult Get() { return GetMultiple(1, 1); }

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false)
                .Where(o => (GeometryFilter & RhinoObject.TypeOf(o.Geometry)) != 0).ToList();
            if (maximumNumber > 0) picked = picked.Take(maximumNumber).ToList();
            LastResult = picked.Count == 0 || picked.Count < minimumNumber ? GetResult.Cancel : GetResult.Object;
            return LastResult;
        }

        public ObjRef Object(int index) { return index < picked.Count ? new ObjRef(picked[index]) : new ObjRef((RhinoObject)null); }
        public ObjRef[] Objects() { return picked.Select(o => new ObjRef(o)).ToArray(); }
    }

    /// <summary>Takes the point that the host, or a caller standing in for the user, put in Next.</summary>
    public class GetPoint : GetBaseClass
    {
        public static readonly Queue<Point3d> Next = new Queue<Point3d>();
        private Point3d point = Point3d.Unset;
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }

        public GetResult Get()
        {
            LastResult = Next.Count == 0 ? GetResult.Cancel : GetResult.Point;
            if (Next.Count > 0) point = Next.Dequeue();
            return LastResult;
        }

        public Point3d Point() { return point; }
    }

    /// <summary>Takes the text that the host, or a caller standing in for the user, put in Next.</summary>
    public class GetString : GetBaseClass
    {
        public static readonly Queue<string> Next = new Queue<string>();
        private string text = string.Empty;
        public void SetDefaultString(string defaultValue) { text = defaultValue; }

        public GetResult Get()
        {
            LastResult = Next.Count == 0 ? GetResult.Cancel : GetResult.String;
            if (Next.Count > 0) text = Next.Dequeue();
            return LastResult;
        }

        public string StringResult() { return text; }
    }
}

namespace Rhino.Input.Custom
{
    public class PickContext
    {
        public RhinoView View { get; set; }
        public PickStyle PickStyle { get; set; }
        public Line PickLine { get; set; } = Line.Unset;
        public Transform PickTransform { get; private set; } = Transform.Identity;
        public void SetPickTransform(Transform transform) { PickTransform = transform; }
        public void UpdateClippingPlanes() { }

        public enum MeshHitFlag { Invalid = -1, Vertex = 0, Edge = 1, Face = 2 }
        public enum MeshPickStyle { WireframePicking = 0, ShadedModePicking = 1, VertexOnlyPicking = 2 }

        /// <summary>
        /// Whether the vertical line through the picked screen point meets a triangle of the mesh:
        /// distance 0 and the highest hit when it does, distance -1 when it does not.
        /// </summary>
        public bool PickFrustumTest(Mesh mesh, MeshPickStyle pickStyle, out Point3d hitPoint, out double depth, out double distance, out MeshHitFlag hitFlag, out int hitIndex)
        {
            PickTransform.TryGetInverse(out Transform back);
            Point3d top = back * Point3d.Origin;
            var ray = new Ray3d(top, -Vector3d.ZAxis);
            hitPoint = Point3d.Unset; depth = -1; distance = -1; hitFlag = MeshHitFlag.Invalid; hitIndex = -1;
            int i = 0;
            foreach (var tri in mesh.TriangleOutlines())
            {
                var face = Brep.CreateFromCornerPoints(tri[0], tri[1], tri[2], 0);
                var hits = Rhino.Geometry.Intersect.Intersection.RayShoot(ray, new[] { face }, 1);
                if (hits.Length > 0 && (hitIndex < 0 || hits[0].Z > hitPoint.Z))
                {
                    hitPoint = hits[0]; depth = top.Z - hits[0].Z; distance = 0; hitFlag = MeshHitFlag.Face; hitIndex = i;
                }
                i++;
            }
            return hitIndex >= 0;
        }
    }

    public enum PickStyle { None = 0, PointPick = 1, WindowPick = 2, CrossingPick = 3 }
}

namespace Rhino.UI
{
    public enum MouseButton { None = 0, Left = 1, Right = 2, Middle = 4 }

    public class MouseCallbackEventArgs : EventArgs
    {
        public MouseCallbackEventArgs(RhinoView view, System.Drawing.Point viewportPoint, MouseButton button) { View = view; ViewportPoint = viewportPoint; MouseButton = button; }
        public RhinoView View { get; }
        public System.Drawing.Point ViewportPoint { get; }
        public MouseButton MouseButton { get; }
        public bool Cancel { get; set; }
        public bool ShiftKeyDown { get; set; }
        public bool CtrlKeyDown { get; set; }
    }

    /// <summary>Mouse events of the views; the host, or a caller standing in for it, raises them.</summary>
    public class MouseCallback
    {
        private static readonly List<MouseCallback> enabled = new List<MouseCallback>();
        private bool on;

        public bool Enabled { get => on; set => on = DisplayConduit.Switch(enabled, this, value); }

        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e) { }

        /// <summary>Hands a mouse-down to every enabled callback until one cancels it.</summary>
        public static void RaiseMouseDown(MouseCallbackEventArgs e) { foreach (var c in enabled.ToList()) { if (e.Cancel) break; c.OnMouseDown(e); } }
        public static void RaiseMouseMove(MouseCallbackEventArgs e) { foreach (var c in enabled.ToList()) { if (e.Cancel) break; c.OnMouseMove(e); } }
        public static void RaiseMouseUp(MouseCallbackEventArgs e) { foreach (var c in enabled.ToList()) { if (e.Cancel) break; c.OnMouseUp(e); } }
    }

    /// <summary>The host's file dialog: it answers with the file a caller standing in for the user put in Next.</summary>
    public class OpenFileDialog
    {
        public static readonly Queue<string> Next = new Queue<string>();
        public string Filter { get; set; }
        public string Title { get; set; }
        public bool MultiSelect { get; set; }
        public string FileName { get; set; }
        public string[] FileNames => FileName == null ? new string[0] : new[] { FileName };

        public bool ShowOpenDialog()
        {
            if (Next.Count == 0) return false;
            FileName = Next.Dequeue();
            return true;
        }
    }

    public class SaveFileDialog
    {
        public static readonly Queue<string> Next = new Queue<string>();
        public string Filter { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string DefaultExt { get; set; }

        public bool ShowSaveDialog()
        {
            if (Next.Count == 0) return false;
            FileName = Next.Dequeue();
            return true;
        }
    }
}

namespace Rhino.UI.Gumball
{
    public enum GumballMode { None = 0, Menu = 1, TranslateFree = 2, TranslateX = 3, TranslateY = 4, TranslateZ = 5, TranslateXY = 6, TranslateYZ = 7, TranslateZX = 8, RotateX = 9, RotateY = 10, RotateZ = 11, ScaleX = 12, ScaleY = 13, ScaleZ = 14, ScaleXY = 15, ScaleYZ = 16, ScaleZX = 17 }

    public struct GumballFrame
    {
        public Plane Plane { get; set; }
        public Vector3d ScaleGripDistance { get; set; }
    }

    public class GumballObject
    {
        public GumballFrame Frame { get; set; } = new GumballFrame { Plane = Plane.WorldXY, ScaleGripDistance = new Vector3d(1, 1, 1) };
        public bool SetFromPlane(Plane plane) { Frame = new GumballFrame { Plane = plane, ScaleGripDistance = Frame.ScaleGripDistance }; return true; }
        public bool SetFromBoundingBox(BoundingBox boundingBox) { return SetFromPlane(new Plane(boundingBox.Center, Vector3d.ZAxis)); }
        public void Dispose() { }
    }

    public class GumballAppearanceSettings
    {
        public bool RelocateEnabled { get; set; } = true;
        public bool MenuEnabled { get; set; } = true;
        public bool TranslateXEnabled { get; set; } = true;
        public bool TranslateYEnabled { get; set; } = true;
        public bool TranslateZEnabled { get; set; } = true;
        public bool TranslateXYEnabled { get; set; } = true;
        public bool TranslateYZEnabled { get; set; } = true;
        public bool TranslateZXEnabled { get; set; } = true;
        public bool RotateXEnabled { get; set; } = true;
        public bool RotateYEnabled { get; set; } = true;
        public bool RotateZEnabled { get; set; } = true;
        public bool ScaleXEnabled { get; set; } = true;
        public bool ScaleYEnabled { get; set; } = true;
        public bool ScaleZEnabled { get; set; } = true;
        public int FreeTranslate { get; set; }
        public int Radius { get; set; } = 50;
        public int ArrowHeadLength { get; set; } = 16;
        public int ArrowHeadWidth { get; set; } = 6;
        public int AxisThickness { get; set; } = 2;
        public int ArcThickness { get; set; } = 2;
        public int PlanarTranslationGripSize { get; set; } = 8;
        public int PlanarTranslationGripCorner { get; set; } = 16;
    }

    public class GumballPickResult
    {
        public GumballMode Mode { get; internal set; } = GumballMode.None;
        public void SetToDefault() { Mode = GumballMode.None; }
    }

    /// <summary>The handle's display and drag: a pick on its plane's origin starts a free move.</summary>
    public class GumballDisplayConduit : DisplayConduit
    {
        private Point3d dragStart;
        public GumballObject Gumball { get; private set; } = new GumballObject();
        public GumballPickResult PickResult { get; } = new GumballPickResult();
        public bool InRelocate { get; set; }
        public Transform GumballTransform { get; private set; } = Transform.Identity;
        public Transform PreTransform { get; set; } = Transform.Identity;
        public Transform TotalTransform => GumballTransform * PreTransform;

        public void SetBaseGumball(GumballObject gumball, GumballAppearanceSettings appearanceSettings)
        {
            Gumball = new GumballObject { Frame = gumball.Frame };
            GumballTransform = Transform.Identity;
        }

        public void SetBaseGumball(GumballObject gumball) { SetBaseGumball(gumball, null); }

        public bool PickGumball(Rhino.Input.Custom.PickContext pickContext, Rhino.Input.Custom.GetPoint getPoint)
        {
            Point3d o = Gumball.Frame.Plane.Origin;
            Line l = pickContext.PickLine;
            bool hit = l.IsValid && l.DistanceTo(o, false) <= 1.0;
            PickResult.Mode = hit ? GumballMode.TranslateFree : GumballMode.None;
            if (hit) dragStart = l.ClosestPoint(o, false);
            return hit;
        }

        /// <summary>Follows the drag: the move from the pick to the point on the world line level with it.</summary>
        public bool UpdateGumball(Point3d point, Line worldLine)
        {
            if (PickResult.Mode == GumballMode.None) return false;
            Point3d to = worldLine.IsValid ? worldLine.ClosestPoint(new Point3d(point.X, point.Y, dragStart.Z), false) : point;
            GumballTransform = Transform.Translation(new Vector3d(to.X - dragStart.X, to.Y - dragStart.Y, 0));
            return true;
        }
    }

}

namespace Rhino.ApplicationSettings
{
    public static class ModelAidSettings
    {
        public static bool GridSnap { get; set; }
        public static bool Ortho { get; set; }
        public static bool Planar { get; set; }
    }
}

namespace Rhino.Runtime.InProcess
{
    /// <summary>The host in the same process; this stand-in has nothing to start.</summary>
    public class RhinoCore : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        internal File3dmObject(GeometryBase geometry, ObjectAttributes attributes) { Geometry = geometry; Attributes = attributes; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        private readonly File3dm file;
        internal readonly List<File3dmObject> Items = new List<File3dmObject>();
        internal File3dmObjectTable(File3dm file) { this.file = file; }
        public int Count => Items.Count;

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var o = new File3dmObject(geometry.Duplicate(), attributes?.Duplicate() ?? new ObjectAttributes());
            Items.Add(o);
            return o.Id;
        }

        public Guid AddCurve(Curve curve, ObjectAttributes attributes) { return Add(curve, attributes); }
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) { return Add(brep, attributes); }
        public File3dmObject FindId(Guid id) { return Items.FirstOrDefault(o => o.Id == id); }
        public File3dmObject[] FindByLayer(Layer layer) { return layer == null ? new File3dmObject[0] : Items.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray(); }
        public File3dmObject[] FindByLayer(string layerName) { return FindByLayer(file.AllLayers.FirstOrDefault(l => l.Name == layerName)); }
        public IEnumerator<File3dmObject> GetEnumerator() { return Items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class File3dmLayerTable : IEnumerable<Layer>
    {
        internal readonly List<Layer> Items = new List<Layer>();
        public int Count => Items.Count;

        public int Add(Layer layer)
        {
            layer.Index = Items.Count;
            Items.Add(layer);
            return layer.Index;
        }

        public Layer FindName(string name, Guid parentId) { return Items.FirstOrDefault(l => l.Name == name && l.ParentLayerId == parentId); }
        public IEnumerator<Layer> GetEnumerator() { return Items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A 3dm model kept in memory. Files are read back only from the ones this stand-in wrote
    /// (Write keeps them by path while the process runs): the 3dm format itself is not parsed.
    /// </summary>
    public class File3dm : IDisposable
    {
        private static readonly Dictionary<string, File3dm> written = new Dictionary<string, File3dm>();

        public File3dm()
        {
            Objects = new File3dmObjectTable(this);
            AllLayers = new File3dmLayerTable();
        }

        public File3dmObjectTable Objects { get; }
        public File3dmLayerTable AllLayers { get; }
        public File3dmLayerTable Layers => AllLayers;

        public static File3dm Read(string path)
        {
            return path != null && written.TryGetValue(System.IO.Path.GetFullPath(path), out File3dm f) ? f : null;
        }

        public bool Write(string path, int version)
        {
            written[System.IO.Path.GetFullPath(path)] = this;
            System.IO.File.WriteAllText(path, "3dm stand-in: " + Objects.Count + " objects, " + AllLayers.Count + " layers");
            return true;
        }

        public void Dispose() { }
    }
}
