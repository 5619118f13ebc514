// Stand-in for Rhino, the CAD host, written from the calls this project makes: commands and
// plug-ins that a host example can create and run, object picking (GetObject takes the objects
// already selected in the document, as preselection does, and cancels when none are), mouse
// callbacks, the gumball, the file dialog and 3dm models (not parsed).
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

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>How the host starts the command when the user types its name.</summary>
        public static Result Run(Command command, RhinoDoc doc, RunMode mode) { return command.RunCommand(doc, mode); }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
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
        public void SetCommandPrompt(string prompt) { CommandPrompt = prompt; }
        public GetResult Result() { return LastResult; }
        protected GetResult LastResult = GetResult.NoResult;
        public void Dispose() { }
    }

    /// <summary>The point pick; the code only hands one on, so it holds nothing here.</summary>
    public class GetPoint : GetBaseClass { }

    /// <summary>Takes the objects already selected in the document, as preselection does; none cancels.</summary>
    public class GetObject : GetBaseClass
    {
        private List<RhinoObject> picked = new List<RhinoObject>();
        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public int ObjectCount => picked.Count;

        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }


        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked = RhinoDoc.ActiveDoc.Objects.Where(o => o.Selected && (GeometryFilter & o.Geometry.ObjectType) != 0).ToList();
            if (maximumNumber > 0) picked = picked.Take(maximumNumber).ToList();
            LastResult = picked.Count == 0 || picked.Count < minimumNumber ? GetResult.Cancel : GetResult.Object;
            return LastResult;
        }

        public ObjRef Object(int index) { return index < picked.Count ? new ObjRef(picked[index]) : new ObjRef((RhinoObject)null); }
        public ObjRef[] Objects() { return picked.Select(o => new ObjRef(o)).ToArray(); }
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
    }

    /// <summary>Mouse events of the views, which the host raises.</summary>
    public class MouseCallback
    {
        public bool Enabled { get; set; }

        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
    }

    /// <summary>The host's file dialog; this host shows none, so the pick is cancelled.</summary>
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public string Title { get; set; }
        public bool MultiSelect { get; set; }
        public string FileName { get; set; }

        public bool ShowOpenDialog() { return false; }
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
    }

    public class GumballAppearanceSettings
    {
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
    }
}

namespace Rhino.Runtime.InProcess
{
    /// <summary>The host in the same process; this stand-in has nothing to start.</summary>
    public class RhinoCore { }
}

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public Guid Id { get; }
    }

    public class File3dmObjectTable
    {
        public File3dmObject FindId(Guid id) { return null; }
        public File3dmObject[] FindByLayer(Layer layer) { return new File3dmObject[0]; }
    }

    /// <summary>
    /// A 3dm model. The 3dm format is not parsed by this stand-in: Read finds no model, and a
    /// model has no layers or objects.
    /// </summary>
    public class File3dm
    {
        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
        public List<Layer> AllLayers { get; } = new List<Layer>();

        public static File3dm Read(string path) { return null; }
    }
}
