/*
 * Picks the Brep face whose bounding-box centre has the lowest Z and returns that face through
 * surface. Its outer loop comes back as a polyline, converted directly when possible and otherwise
 * approximated with ToPolyline.
 */
using Rhino.Geometry;

namespace MyToolkit
{
    public class Geometry_3D
    {
        // 获取白模最底下的面域
        public static Polyline GetBrepBottomProfile(Brep brep, out Surface surface)
        {
            var faces = brep.Faces;

            int bottomIndex = 0;
            double zMin = double.MaxValue;
            for (int i = 0; i < faces.Count; i++)
            {
                var bbox = faces[i].GetBoundingBox(false);
                var pt = bbox.Center;
                // Strict comparison keeps the earliest face when centres tie.
                if (pt.Z < zMin)
                {
                    zMin = pt.Z;
                    bottomIndex = i;
                }
            }

            var bottomFace = faces[bottomIndex];

            surface = bottomFace;

            // 曲线外轮廓先离散成多段线
            var outer = bottomFace.OuterLoop.To3dCurve();
            if (!outer.TryGetPolyline(out Polyline pl))
                pl = outer.ToPolyline(0.01, 0.1, 0, 0).ToPolyline();

            return pl;
        }
    }
}
