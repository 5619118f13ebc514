using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// An outer wall zone whose windows the sunlight analysis checks.
    /// </summary>
    public class SunCalBound : FunctionBound
    {
        public SunCalBound(Polyline polyline, Vector3d buildingBaseOffsetVector, Vector3d? baseOffsetVector = null, string id = null)
            : base(polyline, buildingBaseOffsetVector, baseOffsetVector, id) { }

        public SunCalBound(SunCalBound bound) : base(bound) { }
    }
}
