/*
 * Represents a building type made of one prototype, or of a left and right prototype joined side
 * by side, together with an outline profile and summary values: area, height data, tag and ID. The
 * dual constructor looks up both prototypes by tag, mirrors them if asked, and moves them so their
 * interface segments face each other across the origin. It then merges their outlines into one
 * profile. The single-prototype and copy constructors copy prototypes and profiles. After the
 * prototype list is edited, ResetFromPrototypes must be called to re-derive tag, area and height.
 * SimilarTo compares prototypes index by index.
 */
using MyToolkit;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace AutoPlanning
{
    public class BuildingTemplate
    {
        #region Properties
        /// <summary>
        /// For a dual template, index 0 is the left prototype and index 1 the right;
        /// ResetFromPrototypes reads them back by these indices.
        /// </summary>
        public List<BuildingPrototype> BuildingPrototypes { get; set; }
        public BuildingProfile TemplateProfile { get; set; }
        public ViewModel.DualComposition DualComposition { get; set; }
        public BuildingPrototype LeftBuildingPrototype { get; set; }
        public BuildingPrototype RightBuildingPrototype { get; set; }

        //*Saved Param*//
        public double Area { get; private set; }
        /// <summary>
        /// Architectural height taken from HeightData, which CalHeight derives from the prototype
        /// with the most floors.
        /// </summary>
        public double Height { get; private set; }
        /// <summary>
        /// A new HeightData built from the tallest prototype's data, not that prototype's own
        /// object.
        /// </summary>
        public ViewModel.HeightData HeightData { get; set; }
        /// <summary>
        /// Holds one of two fixed strings; the value assigned by the dual constructor turns on
        /// left/right handling in the copy constructor and ResetFromPrototypes.
        /// </summary>
        public string CompositionTag { get; private set; }
        /// <summary>
        /// "Left-Right" tag pair for dual templates, otherwise the prototype's tag, or "/" when it
        /// is null.
        /// </summary>
        public string Tag { get; private set; }
        /// <summary>
        /// GUID string, unless the copy constructor keeps the source's ID.
        /// </summary>
        public string ID { get; private set; }
        #endregion

        /// <summary>
        /// Order matters: RePopulateBuildingPrototype positions and fills both prototypes, which
        /// GetTemplateProfile needs, and CalArea and CalHeight need the filled list. Tags "A" and
        /// "B" give Tag "A-B".
        /// </summary>
        public BuildingTemplate(ViewModel.DualComposition dualComposition)
        {
            BuildingPrototypes = new List<BuildingPrototype>();
            this.DualComposition = dualComposition;
            TemplateProfile = new BuildingProfile();

            RePopulateBuildingPrototype();
            GetTemplateProfile();

            CompositionTag = "双拼";
            Tag = DualComposition.LeftBuildingTag + "-" + DualComposition.RightBuildingTag;

            CalArea();
            CalHeight();
            NewID();
        }

        /// <summary>
        /// The prototype is copied into the list. A prototype without a BuildingProfile throws
        /// ArgumentException, so no template is produced.
        /// </summary>
        public BuildingTemplate(BuildingPrototype buildingPrototype)
        {
            BuildingPrototypes = new List<BuildingPrototype>();

            CompositionTag = "独栋";
            if (buildingPrototype.Tag == null)
            {
                Tag = "/";
            }
            else
            {
                Tag = buildingPrototype.Tag;
            }
            BuildingPrototypes.Add(new BuildingPrototype(buildingPrototype,false));

            if (buildingPrototype.BuildingProfile == null)
            { throw new ArgumentException("No BuildingProfile found"); }
            TemplateProfile = new BuildingProfile(buildingPrototype.BuildingProfile);

            CalArea();
            CalHeight();
            NewID();
        }

        /// <summary>
        /// Dual sources get fresh left and right copies with recomputed interface segments, and the
        /// list is rebuilt from those two. Other sources have each prototype copied. With newID
        /// false the source's ID is kept.
        /// </summary>
        public BuildingTemplate(BuildingTemplate buildingTemplate,bool newID = false)
        {
            BuildingPrototypes = new List<BuildingPrototype>();

            this.DualComposition = buildingTemplate.DualComposition;

            this.CompositionTag = buildingTemplate.CompositionTag;
            if (CompositionTag =="双拼")
            {
                LeftBuildingPrototype = new BuildingPrototype(buildingTemplate.LeftBuildingPrototype);
                RightBuildingPrototype = new BuildingPrototype(buildingTemplate.RightBuildingPrototype);

                LeftBuildingPrototype.GetInterfaceSegment();
                RightBuildingPrototype.GetInterfaceSegment();

                BuildingPrototypes = new List<BuildingPrototype>() { LeftBuildingPrototype, RightBuildingPrototype };
                TemplateProfile = new BuildingProfile(buildingTemplate.TemplateProfile);
                Tag = LeftBuildingPrototype.Tag + "-" + RightBuildingPrototype.Tag;
            }
            else
            {
                foreach (BuildingPrototype b in buildingTemplate.BuildingPrototypes)
                {
                    BuildingPrototypes.Add(new BuildingPrototype(b, false));
                }
                Tag = BuildingPrototypes[0].Tag ?? "/";
                TemplateProfile = new BuildingProfile(buildingTemplate.TemplateProfile);
            }

            CalArea();
            CalHeight();
            if (newID) { NewID(); }
            else { this.ID = buildingTemplate.ID; }
        }

        /// <summary>
        /// Call after BuildingPrototypes entries are replaced. A dual template needs at least two
        /// entries, and its DualComposition is rebuilt from the new left and right tags.
        /// </summary>
        public void ResetFromPrototypes(bool newId)
        {
            if(CompositionTag =="双拼")
            {
                LeftBuildingPrototype = BuildingPrototypes[0];
                RightBuildingPrototype = BuildingPrototypes[1];
                Tag = LeftBuildingPrototype.Tag + "-" + RightBuildingPrototype.Tag;
                DualComposition = DualComposition.SetComposition(LeftBuildingPrototype.Tag, RightBuildingPrototype.Tag);
            }
            else
            {
                Tag = BuildingPrototypes[0].Tag ?? "/";
            }
            CalArea();
            CalHeight();
            if (newId) { NewID(); }
        }

        /// <summary>
        /// With no argument a fresh GUID is assigned, which is how every shown call uses it.
        /// </summary>
        private void NewID(string id = null)
        {
            if (id != null) { ID = id; }
            else
            {
                ID = Guid.NewGuid().ToString();
            }
        }

        #region Calculation
        /// <summary>
        /// Sum of the prototypes' areas; an empty list gives 0.
        /// </summary>
        private void CalArea()
        {
            Area = 0;
            foreach (var b in BuildingPrototypes)
            {
                Area += b.Area;
            }
        }

        /// <summary>
        /// Uses the prototype with the most floors. The strict &gt; keeps the earliest on ties, and
        /// index stays 0 when all have zero floors; e.g. floor counts 6 and 11 select index 1. An
        /// empty list fails when indexing.
        /// </summary>
        private void CalHeight()
        {
            int maxN = 0;
            int index = 0;
            for (int i = 0; i < BuildingPrototypes.Count; i++)
            {
                BuildingPrototype bp = BuildingPrototypes[i];
                if (bp.HeightData.FloorCount > maxN)
                {
                    maxN = bp.HeightData.FloorCount;
                    index = i;
                }
            }
            BuildingPrototype buildingPrototype = BuildingPrototypes[index];
            HeightData = new ViewModel.HeightData(buildingPrototype.HeightData);
            Height = HeightData.ArchHeight;
        }



        /// <summary>
        /// For each side, takes a copy of the first prototype, built-in before custom, whose tag
        /// equals the composition's tag, and throws if either side has no match.
        /// </summary>
        private void RePopulateBuildingPrototype()
        {
            BuildingPrototypeList buildingPrototypes = new BuildingPrototypeList();
            buildingPrototypes.AddRange(BuildingTypeManager.BuildingPrototypes);
            buildingPrototypes.AddRange(BuildingTypeManager.CustomBuildingPrototypes);

            var compLTag = DualComposition.LeftBuildingTag;
            foreach (var bp in buildingPrototypes)
            {
                if (bp.Tag == compLTag)
                {
                    LeftBuildingPrototype = new BuildingPrototype(bp);
                    break;
                }
            }

            var compRTag = DualComposition.RightBuildingTag;
            foreach (var bp in buildingPrototypes)
            {
                if (bp.Tag == compRTag)
                {
                    RightBuildingPrototype = new BuildingPrototype(bp);
                    break;
                }
            }

            if (LeftBuildingPrototype == null || RightBuildingPrototype == null)
            {
                throw new ArgumentException("No connecting BuildingPrototype found");
            }

            if (DualComposition.LeftBuildingMutationTag == ViewModel.MutationTag.Mirror)
            {
                LeftBuildingPrototype = LeftBuildingPrototype.SelfMirror();
            }
            if (DualComposition.RightBuildingMutationTag == ViewModel.MutationTag.Mirror)
            {
                RightBuildingPrototype = RightBuildingPrototype.SelfMirror();
            }

            var leftInterfaceSeg = LeftBuildingPrototype.RightInterfaceSeg;
            var rightInterfaceSeg = RightBuildingPrototype.LeftInterfaceSeg;
            if (leftInterfaceSeg == null || rightInterfaceSeg == null)
            {
                throw new ArgumentException("No connecting interface found in dual composition");
            }
            // The offsets move the left interface midpoint to (-0.15,0,0) and the right one to
            // (0.15,0,0), leaving a 0.3 gap centred on the origin; e.g. a left midpoint at (5,2,0)
            // gives lOffset (-5.15,-2,0).
            MyPoint midLeft = leftInterfaceSeg.Value.MidPoint;
            Vector3d lOffset = new Point3d(-0.15, 0, 0) - new Point3d(midLeft.X, midLeft.Y, midLeft.Z);
            MyPoint midRight = rightInterfaceSeg.Value.MidPoint;
            Vector3d rOffset = new Point3d(0.15, 0, 0) - new Point3d(midRight.X, midRight.Y, midRight.Z);

            // The shifted profile origins define a shared world-aligned plane at their midpoint.
            Point3d lNewOrigin = LeftBuildingPrototype.BuildingProfile.Plane.Origin + lOffset;
            Point3d rNewOrigin = RightBuildingPrototype.BuildingProfile.Plane.Origin + rOffset;
            Plane newProfilePlane = new Plane((lNewOrigin + rNewOrigin) / 2, Vector3d.XAxis, Vector3d.YAxis);

            // Each prototype stores its offset from the shared origin before being rebased onto
            // it; e.g. origins (-3,0,0) and (5,0,0) give a midpoint (1,0,0) and offsets (-4,0,0)
            // and (4,0,0).
            LeftBuildingPrototype.BuildingProfile.SetBuildingBaseOffsetVector(lNewOrigin-(lNewOrigin + rNewOrigin) / 2);
            LeftBuildingPrototype.SetBaseBuildingPlane(newProfilePlane,true);
            RightBuildingPrototype.BuildingProfile.SetBuildingBaseOffsetVector(rNewOrigin-(lNewOrigin + rNewOrigin) / 2);
            RightBuildingPrototype.SetBaseBuildingPlane(newProfilePlane,true);


            // Left goes in first and right second, the order ResetFromPrototypes relies on.
            BuildingPrototypes.Add(LeftBuildingPrototype);
            BuildingPrototypes.Add(RightBuildingPrototype);
        }

        /// <summary>
        /// Builds the pair's outer outline from two bridging lines between the interface endpoints
        /// plus every drawn segment of both profiles except the interface segments, joined into one
        /// polyline.
        /// </summary>
        private void GetTemplateProfile()
        {
            if (LeftBuildingPrototype == null || RightBuildingPrototype == null)
            {
                throw new ArgumentException("No connecting BuildingPrototype found");
            }

            if (LeftBuildingPrototype.BuildingProfile == null || RightBuildingPrototype.BuildingProfile == null)
            {
                throw new ArgumentException("No BuildingProfile found in dual composition");
            }

            var leftInterfaceSeg = LeftBuildingPrototype.RightInterfaceSeg;
            var rightInterfaceSeg = RightBuildingPrototype.LeftInterfaceSeg;
            if (leftInterfaceSeg == null || rightInterfaceSeg == null)
            {
                throw new ArgumentException("No connecting interface found in dual composition");
            }
            MyLine leftInterface = leftInterfaceSeg.Value;
            MyLine rightInterface = rightInterfaceSeg.Value;

            MyPoint leftFrom = leftInterface.From;
            MyPoint leftTo = leftInterface.To;
            MyPoint rightFrom = rightInterface.From;
            MyPoint rightTo = rightInterface.To;
            Line l = new Line();
            Line r = new Line();
            // Pairs endpoints by Y: when both From points lie within 0.001 in Y they are joined to
            // each other, and the To points likewise; otherwise each From is joined to the other
            // segment's To.
            if (Math.Abs(leftFrom.Y - rightFrom.Y) < 0.001)
            {
                l = new Line(new Point3d(leftFrom.X, leftFrom.Y, leftFrom.Z), new Point3d(rightFrom.X, rightFrom.Y, rightFrom.Z));
                r = new Line(new Point3d(leftTo.X, leftTo.Y, leftTo.Z), new Point3d(rightTo.X, rightTo.Y, rightTo.Z));
            }
            else
            {
                l = new Line(new Point3d(leftFrom.X, leftFrom.Y, leftFrom.Z), new Point3d(rightTo.X, rightTo.Y, rightTo.Z));
                r = new Line(new Point3d(leftTo.X, leftTo.Y, leftTo.Z), new Point3d(rightFrom.X, rightFrom.Y, rightFrom.Z));
            }

            List<Line> lSegs = LeftBuildingPrototype.BuildingProfile.DrawSegments();
            List<Line> rSegs = RightBuildingPrototype.BuildingProfile.DrawSegments();
            List<Curve> curves = new List<Curve>() { l.ToNurbsCurve(), r.ToNurbsCurve() };
            foreach (Line line in lSegs)
            {
                // A segment whose midpoint lies within 0.001 of the interface midpoint is taken as
                // the interface and dropped, so the bridging lines replace it.
                if (leftInterface.MidPoint.DistanceTo(new MyPoint((line.From + line.To) / 2)) > 0.001)
                {
                    curves.Add(line.ToNurbsCurve());
                }
            }
            foreach (Line line in rSegs)
            {
                if (rightInterface.MidPoint.DistanceTo(new MyPoint((line.From + line.To) / 2)) > 0.001)
                {
                    curves.Add(line.ToNurbsCurve());
                }
            }

            // Only the first joined curve is used, and it must convert to a polyline or
            // construction fails.
            Curve[] curveOut = Curve.JoinCurves(curves);

            if (!curveOut[0].TryGetPolyline(out Polyline p))
            {
                throw new InvalidOperationException("Can't analyse the dual composition out profile");
            }

            TemplateProfile = new BuildingProfile();
            // The merged profile takes its base plane from the right prototype's profile.
            TemplateProfile.SetProfile(p, RightBuildingPrototype.BuildingProfile.BaseBuildingPlane);
        }

        /// <summary>
        /// Rebases every prototype and then the template profile onto the given plane.
        /// </summary>
        public void SetBuildingBasePlane(Plane plane)
        {
            foreach(var p in BuildingPrototypes)
            {
                p.SetBaseBuildingPlane(plane,false);
            }
            TemplateProfile.SetBaseBuildingPlane(plane);
        }


        /// <summary>
        /// Requires equal composition tags and SameBaseAs for each prototype at the same index. The
        /// loop runs over this template's count, so the other template needs at least as many
        /// prototypes. With zero prototypes the result stays false.
        /// </summary>
        public bool SimilarTo(BuildingTemplate template)
        {
            bool result = false;
            if (template.CompositionTag.Equals(CompositionTag))
            {
                for(int i=0;i<BuildingPrototypes.Count;i++)
                {
                    BuildingPrototype bp1 = BuildingPrototypes[i];
                    BuildingPrototype bp2 = template.BuildingPrototypes[i];
                    if(bp1.SameBaseAs(bp2))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Draws each prototype, then adds the real and bounding outlines to the active document
        /// only long enough for one redraw before deleting them and redrawing again.
        /// </summary>
        public void DrawInRhino()
        {
            foreach (BuildingPrototype building in BuildingPrototypes)
            {
                building.DrawInRhino(true);
            }

            var curve1Guid = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(TemplateProfile.RealProfile.ToNurbsCurve());
            var curve2Guid = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(TemplateProfile.BoundingProfile.ToNurbsCurve());
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

            Rhino.RhinoDoc.ActiveDoc.Objects.Delete(curve1Guid,true);
            Rhino.RhinoDoc.ActiveDoc.Objects.Delete(curve2Guid,true);
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        }

        public override string ToString()
        {
            return ($"Building Template:{CompositionTag},{Tag},at {TemplateProfile.Plane}");
        }
    }
}
