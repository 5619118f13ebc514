using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// A zone that marks the building's main facade.
    /// </summary>
    public class MainFacadeBound : FunctionBound
    {
        public MainFacadeBound(Polyline polyline, Vector3d buildingBaseOffsetVector, Vector3d? baseOffsetVector = null, string id = null)
            : base(polyline, buildingBaseOffsetVector, baseOffsetVector, id) { }

        public MainFacadeBound(MainFacadeBound bound) : base(bound) { }
    }
}
