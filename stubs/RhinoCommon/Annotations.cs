// Stand-in for Rhino's SDK (RhinoCommon), written from the calls this project makes: text,
// dots, dimensions and point objects, kept with their plane, text and placement.
using System;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public enum TextJustification { None = 0, Left = 1, Center = 2, Right = 4 }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Location, Location); }
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
    }

    public class AnnotationBase : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = string.Empty;
        /// <summary>
        /// Reading or writing RichText here just uses the plain text as it is, whereas Rhino keeps
        /// rich text with its RTF formatting.
        /// </summary>
        public string RichText { get => PlainText; set => PlainText = value; }
        public double TextHeight { get; set; } = 1;
        public DimensionStyle DimensionStyle { get; } = new DimensionStyle();
        public bool IsBold { get; private set; }
        public bool SetBold(bool set_on) { IsBold = set_on; return true; }

        /// <summary>The text's box on its plane: each character as wide as it is high.</summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            // Rhino sizes this box from the font's actual glyphs instead.
            double w = PlainText.Length * TextHeight;
            return new BoundingBox(new[] { Plane.Origin, Plane.PointAt(w, TextHeight) });
        }

        public override bool Transform(Transform xform) { var p = Plane; p.Transform(xform); Plane = p; return true; }
    }

    public class TextEntity : AnnotationBase
    {
        public TextJustification Justification { get; set; }
    }

    public class LinearDimension : AnnotationBase
    {
        /// <summary>A dimension on the plane between two points, its line through the third (plane coordinates).</summary>
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            Plane = dimensionPlane;
            ExtensionLine1End = extensionLine1End;
            ExtensionLine2End = extensionLine2End;
            DimensionLinePoint = pointOnDimensionLine;
        }

        public Point2d ExtensionLine1End { get; set; }
        public Point2d ExtensionLine2End { get; set; }
        public Point2d DimensionLinePoint { get; set; }

        /// <summary>
        /// This stub builds the box from the three defining points alone, while Rhino's box also
        /// takes in the dimension's text.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var p = Plane;
            return new BoundingBox(new[] { ExtensionLine1End, ExtensionLine2End, DimensionLinePoint }.Select(q => p.PointAt(q.X, q.Y)));
        }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public Point3d Point { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Point, Point); }
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
    }
}

namespace Rhino.Display
{
    public class Text3d
    {
        public Text3d(string text, Rhino.Geometry.Plane plane, double height)
        {
            Text = text;
            TextPlane = plane;
            Height = height;
        }

        public string Text { get; set; }
        public Rhino.Geometry.Plane TextPlane { get; set; }
        public double Height { get; set; }

        /// <summary>The text's box on its plane: each character as wide as it is high.</summary>
        public Rhino.Geometry.BoundingBox BoundingBox => new Rhino.Geometry.BoundingBox(new[] { TextPlane.Origin, TextPlane.PointAt(Text.Length * Height, Height) });
    }
}
