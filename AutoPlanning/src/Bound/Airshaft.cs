using Rhino.Geometry;

namespace AutoPlanning.Bound
{
    /// <summary>
    /// Airshaft outline: a void, so its whole area is taken off the floor area.
    /// </summary>
    public class Airshaft : FunctionBound
    {
        public Airshaft(Polyline polyline, Vector3d buildingBaseOffsetVector, Vector3d? baseOffsetVector = null, string id = null)
            : base(polyline, buildingBaseOffsetVector, baseOffsetVector, id) { }

        public Airshaft(Airshaft airshaft) : base(airshaft) { }

        /// <summary>
        /// The floor area loses Area / AreaFactor for this shaft.
        /// </summary>
        public double AreaFactor { get; } = 1.0;
    }
}
