// Stand-in for Rhino, the CAD host, written from the calls this project makes: conduits, the
// display pipeline and views. Nothing is drawn; a view capture is a blank bitmap of the asked size.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum DefinedViewportProjection { None = 0, Top = 1, Bottom = 2, Left = 3, Right = 4, Front = 5, Back = 6, Perspective = 7 }

    public class DisplayConduit
    {
        private static readonly List<DisplayConduit> enabled = new List<DisplayConduit>();
        private bool on;

        /// <summary>The conduits that are switched on, as the host would call them when it draws.</summary>
        public static IReadOnlyList<DisplayConduit> EnabledConduits => enabled;

        public bool Enabled { get => on; set => on = Switch(enabled, this, value); }

        /// <summary>Keeps the list of what is switched on: the item is in it while it is on.</summary>
        internal static bool Switch<T>(List<T> list, T item, bool on)
        {
            if (on && !list.Contains(item)) list.Add(item);
            if (!on) list.Remove(item);
            return on;
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PreDrawObjects(DrawEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        protected virtual void DrawOverlay(DrawEventArgs e) { }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(RhinoViewport viewport) { Viewport = viewport; Display = new DisplayPipeline(viewport); }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        internal CalculateBoundingBoxEventArgs(RhinoViewport viewport) : base(viewport) { }
        public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;
        public void IncludeBoundingBox(BoundingBox box) { var b = BoundingBox; b.Union(box); BoundingBox = b; }
    }

    /// <summary>The pipeline a conduit draws through; this host draws nothing.</summary>
    public class DisplayPipeline
    {
        internal DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }
        public RhinoViewport Viewport { get; }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawBrepWires(Brep brep, Color color) { }
        public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawLine(Line line, Color color) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color) { }
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) { }
        public void DrawPoint(Point3d point, Color color) { }
        public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) { }
        public void DrawText(TextEntity text, Color color) { }
        public void DrawText(TextEntity text, Color color, double scale) { }
        public void Draw3dText(Text3d text, Color color) { }
        public void Draw3dText(Text3d text, Color color, Plane textPlane) { }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
        public void DrawAnnotation(AnnotationBase annotation, Color color) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawMeshFalseColors(Mesh mesh) { }
        public void DrawBitmap(DisplayBitmap bitmap, int left, int top) { }
        public void DrawSprite(DisplayBitmap bitmap, Point3d worldLocation, float size, Color blendColor, bool sizeInWorldSpace) { }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public DisplayMaterial(DisplayMaterial other) { Diffuse = other.Diffuse; Emission = other.Emission; Transparency = other.Transparency; BackTransparency = other.BackTransparency; }
        public Color Diffuse { get; set; } = Color.White;
        public Color Emission { get; set; } = Color.Black;
        public Color Specular { get; set; } = Color.White;
        public double Transparency { get; set; }
        public double BackTransparency { get; set; }
        public double Shine { get; set; }
        public bool IsTwoSided { get; set; }
        public DisplayMaterial BackMaterial { get; set; }
    }

    public class DisplayBitmap
    {
        public DisplayBitmap(Bitmap bitmap) { Size = bitmap.Size; }
        public Size Size { get; }
        public void Dispose() { }
    }

    public class RhinoViewport
    {
        internal RhinoViewport(string name, Rectangle bounds) { Name = name; Bounds = bounds; }
        public string Name { get; set; }
        public Rectangle Bounds { get; internal set; }
        public Size Size { get => Bounds.Size; set => Bounds = new Rectangle(Bounds.Location, value); }
        public BoundingBox ZoomedBox { get; private set; } = BoundingBox.Empty;
        public DefinedViewportProjection Projection { get; private set; } = DefinedViewportProjection.Top;
        public bool DisplayModeIsWireframe => false;
        public Plane ConstructionPlane() { return Plane.WorldXY; }
        public DocObjects.ConstructionPlane GetConstructionPlane() { return new DocObjects.ConstructionPlane(); }

        public bool ZoomBoundingBox(BoundingBox box) { ZoomedBox = box; return box.IsValid; }
        public bool ZoomExtents() { return true; }
        public bool SetProjection(DefinedViewportProjection projection, string viewName, bool updateConstructionPlane) { Projection = projection; return true; }

        /// <summary>The world line under a screen point of a top view over the zoomed box.</summary>
        public Line ClientToWorld(System.Drawing.Point clientPoint)
        {
            var box = ZoomedBox.IsValid ? ZoomedBox : new BoundingBox(new Point3d(0, 0, 0), new Point3d(Bounds.Width, Bounds.Height, 0));
            double scale = Math.Max(box.Diagonal.X / Math.Max(1, Bounds.Width), box.Diagonal.Y / Math.Max(1, Bounds.Height));
            if (scale <= 0) scale = 1;
            double x = box.Min.X + clientPoint.X * scale, y = box.Max.Y - clientPoint.Y * scale;
            return new Line(new Point3d(x, y, 1000), new Point3d(x, y, -1000));
        }

        public Line ClientToWorld(Point2d clientPoint) { return ClientToWorld(new System.Drawing.Point((int)clientPoint.X, (int)clientPoint.Y)); }

        public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
        {
            worldLine = ClientToWorld(new System.Drawing.Point((int)screenX, (int)screenY));
            return true;
        }

        /// <summary>From world coordinates to those of the pick at the screen point: it sits on the origin.</summary>
        public Transform GetPickTransform(System.Drawing.Point clientPoint)
        {
            Line l = ClientToWorld(clientPoint);
            return Transform.Translation(Point3d.Origin - l.From);
        }
    }

    public class RhinoView
    {
        private readonly ViewTable table;

        internal RhinoView(string title, Rectangle bounds, ViewTable table)
        {
            this.table = table;
            MainViewport = new RhinoViewport(title, bounds);
        }

        public RhinoViewport MainViewport { get; }
        public RhinoViewport ActiveViewport => MainViewport;
        public bool Maximized { get; set; }
        public Size ClientSize => MainViewport.Bounds.Size;
        public Size Size { get => MainViewport.Size; set => MainViewport.Size = value; }
        public Rectangle ScreenRectangle => MainViewport.Bounds;
        public int RedrawCount { get; private set; }
        public void Redraw() { RedrawCount++; }
        public bool Close() { table?.Remove(this); return true; }
        public Bitmap CaptureToBitmap() { return new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height)); }
        public Bitmap CaptureToBitmap(Size size) { return new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height)); }
    }

    public class ViewCapture
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool DrawAxes { get; set; }
        public bool DrawGrid { get; set; }
        public bool DrawGridAxes { get; set; }
        public bool TransparentBackground { get; set; }
        public double ScaleScreenItems { get; set; } = 1;

        /// <summary>Nothing is rendered: a blank bitmap of the asked size.</summary>
        public Bitmap CaptureToBitmap(RhinoView sourceView)
        {
            return new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
        }

        public static Bitmap CaptureToBitmap(ViewCaptureSettings settings) { return new Bitmap(1, 1); }
    }

    public class ViewCaptureSettings { }
}
