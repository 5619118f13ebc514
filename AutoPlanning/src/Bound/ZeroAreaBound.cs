using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// A zone that counts for none of its area in the floor area.
    /// </summary>
    public class ZeroAreaBound : FunctionBound
    {
        public ZeroAreaBound(Polyline polyline, Vector3d buildingBaseOffsetVector, Vector3d? baseOffsetVector = null, string id = null)
            : base(polyline, buildingBaseOffsetVector, baseOffsetVector, id) { }

        public ZeroAreaBound(ZeroAreaBound bound) : base(bound) { }
    }
}
