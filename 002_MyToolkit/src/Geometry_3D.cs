using Rhino.Geometry;

namespace MyToolkit
{
    public class Geometry_3D
    {
        // 获取白模最底下的面域
        public static Polyline GetBrepBottomProfile(Brep brep, out Surface surface)
        {
            var faces = brep.Faces;

            int indexH = 0;
            double zMinT = double.MaxValue;
            // The face whose bounding box centre has the lowest Z is taken as the bottom face. On
            // a tie, the earlier face is kept.
            for (int i = 0; i < faces.Count; i++)
            {
                var bbox = faces[i].GetBoundingBox(false);
                var pt = bbox.Center;
                if (pt.Z < zMinT)
                {
                    zMinT = pt.Z;
                    indexH = i;
                }
            }

            var tempFace = faces[indexH];

            surface = tempFace;

            // TryGetPolyline's result is ignored, so a curved outer loop gives an empty or invalid
            // polyline.
            tempFace.OuterLoop.To3dCurve().TryGetPolyline(out Polyline pl);

            return pl;
        }
    }
}
