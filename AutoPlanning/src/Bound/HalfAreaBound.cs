using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// A zone that counts for half of its area in the floor area.
    /// </summary>
    public class HalfAreaBound : FunctionBound
    {
        public HalfAreaBound(Polyline polyline, Vector3d buildingBaseOffsetVector, Vector3d? baseOffsetVector = null, string id = null)
            : base(polyline, buildingBaseOffsetVector, baseOffsetVector, id) { }

        public HalfAreaBound(HalfAreaBound bound) : base(bound) { }
    }
}
