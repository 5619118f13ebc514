using System.Linq;
using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// The box around a main facade's points, from which the facade's spacing zone is offset.
    /// </summary>
    public class MainFacadeControlBound : FunctionBound
    {
        public MainFacadeControlBound(Polyline boundingProfile, Vector3d buildingBaseOffsetVector)
            : base(boundingProfile, buildingBaseOffsetVector) { }

        public MainFacadeControlBound(MainFacadeControlBound bound) : base(bound) { }

        /// <summary>
        /// The facade's outward normal on the given building plane: square to the box's longer
        /// side, pointing from the building's origin to the box.
        /// </summary>
        public Vector3d GetOffsetDirection(Plane buildingPlane)
        {
            Vector3d side = ProfileVectors.OrderByDescending(v => v.Length).First();
            Vector3d normal = new Vector3d(-side.Y, side.X, 0);
            normal.Unitize();
            Vector3d center = BuildingBaseOffsetVector;
            Vector3d walked = Vector3d.Zero;
            foreach (Vector3d v in ProfileVectors)
            {
                walked += v;
                center += walked / ProfileVectors.Count;
            }
            if (normal * center < 0)
            {
                normal = -normal;
            }
            return normal.X * buildingPlane.XAxis + normal.Y * buildingPlane.YAxis;
        }
    }
}
