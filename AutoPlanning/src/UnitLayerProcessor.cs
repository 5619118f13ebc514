/*
 * Turns the curves of one unit layer in a 3dm file into area totals and a single outline polyline.
 * The caller fills FullObjectID and HalfObjectID with object ids from FileProcessing, then calls
 * RunProcessor. RunProcessor handles the full-area curves, then the half-area curves, then merges
 * every accepted curve into one profile. UnitField is the state the steps share: both area passes
 * append to it and the profile pass unions it. A failing step records its message in Message and
 * rethrows, and ProcessSuccess becomes true only when all three steps finish.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace AutoPlanning;

public class UnitLayerProcessor
{
    public Layer UnitLayer { get; set; }

    public HashSet<Guid> FullObjectID { get; set; }

    public HashSet<Guid> HalfObjectID { get; set; }

    public List<Curve> UnitField { get; set; }

    public List<Polyline> FullAreaField { get; private set; }

    public List<Polyline> HalfAreaField { get; private set; }

    public double FullArea { get; set; }

    public double HalfArea { get; set; }

    public string Message { get; private set; }

    public bool ProcessSuccess { get; private set; }

    public Polyline UnitProfile { get; private set; }

    public File3dm FileProcessing { get; private set; }

    /// <summary>
    /// The id sets start empty, so the caller must add ids before RunProcessor; the file is kept
    /// for looking objects up by id.
    /// </summary>
    public UnitLayerProcessor(Layer unitLayer, File3dm file3dm)
    {
        FullObjectID = new HashSet<Guid>();
        HalfObjectID = new HashSet<Guid>();
        UnitLayer = unitLayer;
        UnitField = new List<Curve>();
        FullAreaField = new List<Polyline>();
        HalfAreaField = new List<Polyline>();
        Message = string.Empty;
        UnitProfile = new Polyline();
        FileProcessing = file3dm;
    }

    public void RunProcessor()
    {
        // The order matters because ProcessProfile unions the curves that both area steps add to
        // UnitField. An exception stops the remaining steps, and ProcessSuccess is then not set to
        // true.
        try
        {
            ProcessFullArea();
        }
        catch (InvalidOperationException ex)
        {
            Message = ex.Message;
            throw ex;
        }
        try
        {
            ProcessHalfArea();
        }
        catch (InvalidOperationException ex)
        {
            Message = ex.Message;
            throw ex;
        }
        try
        {
            ProcessProfile();
        }
        catch (InvalidOperationException ex)
        {
            Message = ex.Message;
            throw ex;
        }
        ProcessSuccess = true;
    }

    private void ProcessFullArea()
    {
        // At least one full-area id is required; the half-area set may be empty.
        if (FullObjectID.Count < 1)
        {
            ProcessSuccess = false;
            throw new InvalidOperationException("无法准确解析" + UnitLayer.Name + "户型外轮廓信息");
        }
        foreach (Guid item in FullObjectID)
        {
            File3dmObject fileObject = FileProcessing.Objects.FindId(item);
            // Ids missing from the file, or pointing at non-curve geometry, are skipped without
            // error.
            if (fileObject != null && fileObject.Geometry.ObjectType == ObjectType.Curve)
            {
                Curve curve = (Curve)fileObject.Geometry;
                if (!curve.IsClosed)
                {
                    ProcessSuccess = false;
                    throw new InvalidOperationException(UnitLayer.Name + "户型外轮廓存在未闭合曲线，请检查后重试");
                }
                if (!curve.TryGetPolyline(out Polyline polyline))
                {
                    ProcessSuccess = false;
                    throw new InvalidOperationException("无法准确解析" + UnitLayer.Name + "户型外轮廓信息");
                }
                // A polyline of two or fewer points encloses nothing and is skipped rather than
                // rejected. The area is taken from the original curve. Example: closed rectangles
                // of 10 by 8 and 2 by 3 add 80 and 6, giving FullArea 86, and both curves join
                // UnitField.
                if (polyline.Count > 2)
                {
                    double area = AreaMassProperties.Compute(curve).Area;
                    if (area < 0.01)
                    {
                        throw new InvalidOperationException(UnitLayer.Name + "有一个或多个面积过小的曲线，请检查后重试");
                    }
                    FullAreaField.Add(polyline);
                    FullArea += area;
                    UnitField.Add(curve);
                }
            }
        }
    }

    private void ProcessHalfArea()
    {
        foreach (Guid item in HalfObjectID)
        {
            File3dmObject fileObject = FileProcessing.Objects.FindId(item);
            if (fileObject != null && fileObject.Geometry.ObjectType == ObjectType.Curve)
            {
                Curve curve = (Curve)fileObject.Geometry;
                if (!curve.IsClosed)
                {
                    ProcessSuccess = false;
                    throw new InvalidOperationException(UnitLayer.Name + "户型半面积存在未闭合曲线，请检查后重试");
                }
                if (!curve.TryGetPolyline(out Polyline polyline))
                {
                    ProcessSuccess = false;
                    throw new InvalidOperationException("无法准确解析" + UnitLayer.Name + "户型半面积线信息");
                }
                HalfAreaField.Add(polyline);
                // Each half-area outline counts for half its enclosed area: a closed 6 by 4
                // polyline adds 24 / 2 = 12 to HalfArea. Unlike the full pass, this pass has no
                // point-count or minimum-area check.
                HalfArea += AreaMassProperties.Compute(polyline.ToNurbsCurve()).Area / 2.0;
                UnitField.Add(polyline.ToNurbsCurve());
            }
        }
    }

    private void ProcessProfile()
    {
        // Uses the active document's absolute tolerance, not a value from FileProcessing. Pieces
        // that do not touch union into separate curves, so the union must give exactly one curve
        // that is also a polyline; UnitProfile then holds a copy of it.
        Curve[] unionCurves = Curve.CreateBooleanUnion(UnitField, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        if (unionCurves.Length == 1 && unionCurves[0].TryGetPolyline(out Polyline profile))
        {
            UnitProfile = new Polyline(profile);
            return;
        }
        ProcessSuccess = false;
        throw new InvalidOperationException("无法准确解析" + UnitLayer.Name + "户型外轮廓信息");
    }
}
