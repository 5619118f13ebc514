using System;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// A bound's outline (an airshaft, a half- or zero-area zone, a sunlight or main facade zone)
    /// kept as edge vectors relative to its own base plane, so it can be moved, re-planed or
    /// mirrored and redrawn without losing its shape.
    /// </summary>
    public class FunctionBound
    {
        public string ID { get; private set; }
        Polyline tempProfile;
        public Plane BasePlane { get; private set; }
        public Polyline Profile { get; private set; }
        public List<Vector3d> ProfileVectors { get; private set; }


        /// <summary>
        /// Contour of the bound
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="buildingBaseOffsetVector">
        /// offset vector between BaseBuildingPlane and bound</param>
        /// <param name="baseOffsetVector">
        /// offset vector between BasePlane and profile</param>
        /// <param name="id">the stored id; a new one when null</param>
        public FunctionBound(
            Polyline polyline,
            Vector3d buildingBaseOffsetVector,
            Vector3d? baseOffsetVector = null,
            string id = null
            )
        {
            ID = id ?? Guid.NewGuid().ToString();
            // The input polyline is copied, so later changes to the caller's polyline do not reach
            // this bound.
            tempProfile = new Polyline(polyline);
            if (baseOffsetVector == null)
            {
                BaseOffsetVector = Vector3d.Zero;
            }
            else
            {
                BaseOffsetVector = new Vector3d((Vector3d)baseOffsetVector);
            }
            BuildingBaseOffsetVector = new Vector3d(buildingBaseOffsetVector);
            // The building plane starts as world XY; SetBaseBuildingPlane must be called to place
            // the bound in a rotated or moved building.
            BaseBuildingPlane = Plane.WorldXY;
            // SetBasePlane must run before Initialize, because DrawProfile reads BasePlane and
            // CalArea reads the drawn Profile.
            SetBasePlane();
            Initialize();
        }


        /// <summary>
        /// Contour of the bound
        /// </summary>
        /// <param name="bound"></param>
        public FunctionBound(FunctionBound bound)
        {
            ID = bound.ID;
            tempProfile = new Polyline(bound.tempProfile);
            BaseOffsetVector = new Vector3d(bound.BaseOffsetVector);
            BuildingBaseOffsetVector = new Vector3d(bound.BuildingBaseOffsetVector);
            BaseBuildingPlane = new Plane(bound.BaseBuildingPlane);
            SetBasePlane();
            Initialize();
            // The source's current edges carry any mirror already applied to it, as its offset does.
            ProfileVectors = new List<Vector3d>(bound.ProfileVectors);
            DrawProfile();
        }

        public Vector3d BaseOffsetVector { get; private set; }
        public Vector3d BuildingBaseOffsetVector { get; private set; }
        public Plane BaseBuildingPlane { get; private set; }
        public double Area { get; private set; }

        void Initialize()
        {
            SetProfileVectors();
            DrawProfile();
            CalArea();
        }

        void SetProfileVectors()
        {
            ProfileVectors = new List<Vector3d>();
            // A polyline of n points gives n-1 edge vectors; a closed outline repeats its first
            // point, so the vectors sum to zero.
            for (int i = 0; i < tempProfile.Count - 1; i++)
            {
                Vector3d vec = tempProfile[i + 1] - tempProfile[i];
                ProfileVectors.Add(vec);
            }
        }

        void SetBasePlane()
        {
            // The offset is read in building-plane coordinates: offset (2,3,0) on a plane rotated
            // 90 degrees moves the origin 2 along that plane's X axis and 3 along its Y axis.
            Vector3d offset = BuildingBaseOffsetVector.X * BaseBuildingPlane.XAxis
                + BuildingBaseOffsetVector.Y * BaseBuildingPlane.YAxis
                + BuildingBaseOffsetVector.Z * BaseBuildingPlane.ZAxis;
            Point3d origin = BaseBuildingPlane.Origin + offset;
            BasePlane = new Plane(origin, BaseBuildingPlane.XAxis, BaseBuildingPlane.YAxis);

        }

        void SetBasePlane(Plane plane)
        {
            BasePlane = new Plane(plane);
            // Stores the offset in building-plane coordinates, as SetBasePlane() reads it.
            Vector3d offset = BasePlane.Origin - BaseBuildingPlane.Origin;
            BuildingBaseOffsetVector = new Vector3d(offset * BaseBuildingPlane.XAxis, offset * BaseBuildingPlane.YAxis, offset * BaseBuildingPlane.ZAxis);
            DrawProfile();
        }

        public void SetBaseBuildingPlane(Plane plane)
        {
            BaseBuildingPlane = new Plane(plane);
            SetBasePlane();
            DrawProfile();
        }

        public void DrawProfile()
        {
            List<Point3d> points = new List<Point3d>();
            // The first vertex sits at BaseOffsetVector, expressed in BasePlane axes.
            Point3d start_point = BasePlane.Origin +
                BaseOffsetVector.X * BasePlane.XAxis +
                BaseOffsetVector.Y * BasePlane.YAxis +
                BaseOffsetVector.Z * BasePlane.ZAxis;
            points.Add(start_point);
            foreach (Vector3d vec in ProfileVectors)
            {
                double dx = vec.X, dy = vec.Y, dz = vec.Z;
                // Each stored edge is re-expressed in BasePlane axes, so rotating the plane
                // rotates the whole outline.
                start_point +=
                    BasePlane.XAxis * dx +
                    BasePlane.YAxis * dy +
                    BasePlane.ZAxis * dz;
                points.Add(start_point);
            }
            Profile = new Polyline(points);
        }

        /// <summary>
        /// Negating X of the offset and of every edge flips the outline about the base plane's Y
        /// axis; Area stays unchanged because it is not recomputed.
        /// </summary>
        public void SelfMirrorByYAxis()
        {
            BaseOffsetVector = new Vector3d(
                BaseOffsetVector.X * -1,
                BaseOffsetVector.Y,
                BaseOffsetVector.Z);
            for (int i = 0; i < ProfileVectors.Count; i++)
            {
                ProfileVectors[i] = new Vector3d(
                    ProfileVectors[i].X * -1,
                    ProfileVectors[i].Y,
                    ProfileVectors[i].Z);
            }
            SetBasePlane();
            DrawProfile();
        }


        /// <summary>
        /// Flips the bound's position across the building's Y axis without changing its shape.
        /// </summary>
        void MirrorLocationInBuilding()
        {
            BuildingBaseOffsetVector = new Vector3d(
                BuildingBaseOffsetVector.X * -1,
                BuildingBaseOffsetVector.Y,
                BuildingBaseOffsetVector.Z);
        }
        public void MirrorInBuilding()
        {
            // Position is flipped first, so the following SetBasePlane builds the plane from the
            // mirrored offset.
            MirrorLocationInBuilding();
            SelfMirrorByYAxis();
        }
        void CalArea()
        {
            // compute the area of the profile
            AreaMassProperties areaMp = AreaMassProperties.Compute(Profile.ToNurbsCurve());
            // Area is only valid for a closed, planar profile; an open polyline gives no area
            // properties, and the area is then 0.
            Area = areaMp?.Area ?? 0;
        }
    }

}
