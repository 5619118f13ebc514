// Stand-in for Rhino, the CAD host, written from the calls this project makes: conduits, the
// display pipeline and views. Nothing is drawn; a view capture is a blank bitmap of the asked size.
using System;
using System.Drawing;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum DefinedViewportProjection { None = 0, Top = 1 }

    /// <summary>What the host calls while it draws the views; this host draws nothing.</summary>
    public class DisplayConduit
    {
        public bool Enabled { get; set; }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
    }

    public class DrawEventArgs : EventArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
        /// <summary>The viewport being drawn; this host draws none, so it is the active view's.</summary>
        public RhinoViewport Viewport => RhinoDoc.ActiveDoc.Views.ActiveView.MainViewport;
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        public void IncludeBoundingBox(BoundingBox box) { }
    }

    /// <summary>The pipeline a conduit draws through; this host draws nothing.</summary>
    public class DisplayPipeline
    {
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
        public void DrawText(TextEntity text, Color color) { }
        public void Draw3dText(Text3d text, Color color) { }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
        public void DrawAnnotation(AnnotationBase annotation, Color color) { }
        public void DrawMeshFalseColors(Mesh mesh) { }
        public void DrawBitmap(DisplayBitmap bitmap, int left, int top) { }
    }

    public class DisplayMaterial
    {
        public Color Diffuse { get; set; } = Color.White;
        public Color Emission { get; set; } = Color.Black;
        public double Transparency { get; set; }
        public double BackTransparency { get; set; }
    }

    public class DisplayBitmap : IDisposable
    {
        public DisplayBitmap(Bitmap bitmap) { }
        public void Dispose() { }
    }

    public class RhinoViewport
    {
        internal RhinoViewport(Rectangle bounds) { Bounds = bounds; }
        public Rectangle Bounds { get; private set; }
        public Size Size => Bounds.Size;
        public BoundingBox ZoomedBox { get; private set; } = BoundingBox.Empty;
        public DocObjects.ConstructionPlane GetConstructionPlane() { return new DocObjects.ConstructionPlane(); }

        public bool ZoomBoundingBox(BoundingBox box) { ZoomedBox = box; return box.IsValid; }

        /// <summary>The vertical world line under a screen point of a top view over the zoomed box.</summary>
        public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
        {
            var box = ZoomedBox.IsValid ? ZoomedBox : new BoundingBox(new Point3d(0, 0, 0), new Point3d(Bounds.Width, Bounds.Height, 0));
            double scale = Math.Max(box.Diagonal.X / Math.Max(1, Bounds.Width), box.Diagonal.Y / Math.Max(1, Bounds.Height));
            if (scale <= 0) scale = 1;
            double x = box.Min.X + screenX * scale, y = box.Max.Y - screenY * scale;
            worldLine = new Line(new Point3d(x, y, 1000), new Point3d(x, y, -1000));
            return true;
        }

        /// <summary>From world coordinates to those of the pick at the screen point: it sits on the origin.</summary>
        public Transform GetPickTransform(System.Drawing.Point clientPoint)
        {
            GetFrustumLine(clientPoint.X, clientPoint.Y, out Line l);
            return Transform.Translation(Point3d.Origin - l.From);
        }
    }

    public class RhinoView
    {
        private readonly ViewTable table;

        internal RhinoView(string title, Rectangle bounds, ViewTable table)
        {
            this.table = table;
            MainViewport = new RhinoViewport(bounds);
        }

        public RhinoViewport MainViewport { get; }
        public RhinoViewport ActiveViewport => MainViewport;
        public bool Maximized { get; set; }
        public Size Size => MainViewport.Size;
        public void Redraw() { }
        public bool Close() { table.Remove(this); return true; }
    }

    public class ViewCapture
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool DrawAxes { get; set; }
        public bool DrawGrid { get; set; }
        public bool DrawGridAxes { get; set; }
        public bool TransparentBackground { get; set; }

        /// <summary>Nothing is rendered: a blank bitmap of the asked size.</summary>
        public Bitmap CaptureToBitmap(RhinoView sourceView)
        {
            return new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
        }
    }
}
