/*
 * Exports Rhino curves and polylines to a DXF file picked in a save dialog. Each confirmed save
 * creates a fresh DxfDocument, flattens each curve to a polyline using the active Rhino document's
 * tolerances, writes every polyline as a closed 2D polyline, and saves. Cancelling the dialog
 * writes nothing.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using netDxf;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Header;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;


namespace AutoPlanning
{
    class DxfBaker
    {
        public List<Curve> Curves { get; set; }
        public List<Polyline> Polylines { get; set; }
        public DxfDocument Document { get; set; }
        public DxfBaker(List<Curve> curves = null, List<Polyline> polylines = null)
        {
            Curves = curves ?? new List<Curve>();
            Polylines = polylines ?? new List<Polyline>();
        }
        public void Execute()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = "C:\\",
                FileName = "MyCADFile.dxf",
                DefaultExt = "dxf",
                Filter = "CAD files (*.dxf)|*.dxf"
            };

            // ShowDialog in Microsoft.Win32 returns bool?, so both false and null mean the dialog
            // was cancelled.
            if (saveFileDialog.ShowDialog() == true) // Use 'true' here, Not 'DialogResult.OK'
            {
                string filepath = saveFileDialog.FileName;
                Document = new DxfDocument();
                WriteCurve(Document, Curves);
                WritePolyline(Document, Polylines);
                Document.Save(filepath);
            }
        }
        private void WriteCurve(DxfDocument dxf, List<Curve> curves)
        {
            List<Polyline> polylines = new List<Polyline>();
            foreach (var curve in curves)
            {
                if (curve == null) continue;
                // This requires RhinoDoc.ActiveDoc; a curve that cannot be converted is skipped.
                PolylineCurve r = curve.ToPolyline(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance,
                RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, 3, 0.0);
                if (r == null) continue;
                polylines.Add(r.ToPolyline());
            }
            WritePolyline(dxf, polylines);
        }

        private void WritePolyline(DxfDocument dxf, List<Polyline> polylines)
        {
            foreach (var polyline in polylines)
            {
                if (polyline == null) continue;
                List<Polyline2DVertex> vertices = new List<Polyline2DVertex>();
                foreach (Point3d p in polyline)
                {
                    // Z is dropped, and the polyline is always written as closed, even when it is
                    // open in Rhino.
                    vertices.Add(new Polyline2DVertex(p.X, p.Y));
                }
                var pline = new Polyline2D(vertices, true);
                dxf.Entities.Add(pline);
            }
        }
    }
}
