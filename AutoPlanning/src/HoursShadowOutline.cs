/*
 * Estimates sun shading on a ground mesh by casting rays from sample points along sun directions
 * and counting how many rays hit building volumes. ShadowOutline keeps the mesh faces whose
 * centres are blocked in more than 12 directions and returns the boundary loops of that region.
 * ShadowColorMesh colours each vertex by its remaining unshaded time, using SunBlockHours. Both
 * methods negate the incoming vectors first, so rays leave the point toward the sun. Before
 * casting rays, each test builds a triangle from the point out along the first and last directions
 * and keeps only buildings whose footprint meets it.
 */
using AutoPlanning.Manager;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace AutoPlanning
{
    public class HoursShadowOutline
    {
        public static Polyline[] ShadowOutline(Mesh meshPlane, List<Building> buildings, List<Vector3d> tempSunlights)
        {
            // The incoming vectors are reversed so that rays cast from a ground point travel
            // toward the sun rather than away from it.
            var lights = new List<Vector3d>();

            foreach (var item in tempSunlights)
            {
                lights.Add(-item);
            }

            var bL = new Brep[buildings.Count];
            var profileList = new Polyline[buildings.Count];
            for (int i = 0; i < buildings.Count; i++)
            {
                var curve = buildings[i].Profile.BoundingProfile.ToNurbsCurve();
                // Each building becomes a closed solid: its bounding profile is extruded straight
                // up by its height, and the planar ends are capped at a 0.001 tolerance.
                var brepBase = Surface.CreateExtrusion(curve, new Vector3d(0, 0, buildings[i].Height)).ToBrep();
                var brep = brepBase.CapPlanarHoles(0.001);

                bL[i] = brep;
                profileList[i] = buildings[i].Profile.BoundingProfile;
            }
            var faceCount = meshPlane.Faces.Count;
            Point3d[] faceCenters = new Point3d[faceCount];

            for (int i = 0; i < faceCount; i++)
            {
                faceCenters[i] = meshPlane.Faces.GetFaceCenter(i);
            }
            // The new mesh copies every vertex in the same order, so face indices taken from
            // meshPlane stay valid when those faces are re-added.
            var meshPlaneNew = new Mesh();

            foreach (Point3f meshPt in meshPlane.Vertices)
            {
                Point3d mpt = (Point3d)meshPt;
                meshPlaneNew.Vertices.Add(mpt);
            }

            bool[] results = new bool[meshPlane.Faces.Count];

            // Each iteration writes only its own slot of results, so the parallel loop needs no
            // locking.
            Parallel.For(0, faceCount, i =>
            {
                results[i] = IsNoZone(faceCenters[i], lights, buildings, bL);
            });

            for (int i = 0; i < results.Length; i++)
            {
                if (results[i]) meshPlaneNew.Faces.AddFace(meshPlane.Faces.GetFace(i));
            }

            // The open edges of the kept faces trace the outline of the shaded region, one
            // polyline for each boundary loop.
            var outlines = meshPlaneNew.GetNakedEdges();

            return outlines;
        }

        /// <summary>
        /// Returns true when more than 12 sun directions are blocked; for example, 13 blocked rays
        /// out of 20 gives true and 12 gives false. lights must not be empty, since lights[0] is
        /// read.
        /// </summary>
        public static bool IsNoZone(Point3d samplePt, List<Vector3d> lights, List<Building> buildings, Brep[] bL)
        {
            int hits = 0;
            int[] hitState = new int[lights.Count];

            // Scaling by 1e10 pushes the corners far enough out that the triangle covers the whole
            // sweep of sun directions, from the first one to the last.
            var testPoint1 = samplePt + lights[0] * Math.Pow(10, 10);
            var testPoint2 = samplePt + lights.Last() * Math.Pow(10, 10);

            var pl = new Polyline(new[] { samplePt, testPoint1, testPoint2 });

            var selBrepList = new List<Brep>();
            for (int i = 0, n = buildings.Count; i < n; i++)
            {
                if (MyToolkit.Intersection_Toolkit.PolygonPolygonIntersect(pl, buildings[i].Profile.BoundingProfile))
                {
                    selBrepList.Add(bL[i]);
                }
            }

            // Every direction writes its own hitState slot with 0 or 1, so the count can be summed
            // afterwards without locking.
            Parallel.For(0, lights.Count, i =>
            {
                var ray = new Ray3d(samplePt, lights[i]);

                bool isHit = false;
                if (selBrepList.Count > 0)
                {
                    foreach (var brep in selBrepList)
                    {
                        Brep[] breps = { brep };
                        // RayShoot returns the points the ray hits, so a non-empty result means
                        // this solid blocks the direction; the loop stops at the first blocker.
                        if (Intersection.RayShoot(ray, breps, 1).Length != 0)
                        {
                            isHit = true;
                            break;
                        }
                    }
                }

                if (isHit) hitState[i] = 1;
            });

            foreach (int n in hitState) hits += n;

            if (hits > 12)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 返回荫蔽时间（单位：半小时）
        /// </summary>
        public static int SunBlockHours(Point3d samplePt, List<Vector3d> lights, List<Building> buildings, Brep[] brepList, Polyline[] profileList, bool isContinue= true)
        {
            // A point inside a building's real footprint and below its roof returns 48 at once, a
            // full day in the half-hour units named in the summary.
            for (int i = 0, n = buildings.Count; i < n; i++)
            {
                if (samplePt.Z < buildings[i].Height && MyToolkit.Intersection_Toolkit.PointInPolygon(samplePt, buildings[i].Profile.RealProfile))
                {
                    return 48;
                }
            }

            int[] hitState = new int[lights.Count];
            var testPoint1 = samplePt + lights[0] * Math.Pow(10, 10);
            var testPoint2 = samplePt + lights.Last() * Math.Pow(10, 10);
            // Flattening both far corners to the point's height keeps the culling triangle
            // horizontal, so the footprint test works in plan.
            testPoint1.Z = samplePt.Z;//创建场景检测线射线
            testPoint2.Z = samplePt.Z;//创建场景检测线射线
            var pl = new Polyline(new[] { samplePt, testPoint1, testPoint2, samplePt });
            var selBrepList = new List<Brep>();
            for (int i = 0; i < buildings.Count; i++)
            {
                if (MyToolkit.Intersection_Toolkit.PolygonPolygonIntersect(pl, buildings[i].Profile.BoundingProfile))
                {
                    // Planned buildings are culled by their bounding profile but tested with their
                    // Volume; the outside breps that follow are culled with profileList, which
                    // runs parallel to brepList.
                    selBrepList.Add(buildings[i].Volume);
                }
            }
            for (int i = 0; i < brepList.Length; i++)
            {
                if (MyToolkit.Intersection_Toolkit.PolygonPolygonIntersect(pl, profileList[i]))
                {
                    selBrepList.Add(brepList[i]);
                }
            }


            Parallel.For(0, lights.Count, i =>
            {
                var ray = new Ray3d(samplePt, lights[i]);
                bool isHit = false;
                if (selBrepList.Count > 0)
                {
                    foreach (var brep in selBrepList)
                    {
                        Brep[] breps = { brep };
                        if (Intersection.RayShoot(ray, breps, 1).Length != 0)
                        {
                            isHit = true;
                            break;
                        }
                    }
                }
                if (isHit) hitState[i] = 1;
            });



            // The result counts blocked directions, so one unit equals one sun-direction sample.
            return hitState.Sum();
        }

        public static Mesh ShadowColorMesh(Mesh meshPlane, List<Building> buildings, List<Brep> outBuildings, List<Vector3d> tempSunlights)
        {
            // Indexed by the count of unshaded sun units left: 0 and 1 give red, higher counts
            // move through the other colours. With nine entries, only indices 0 to 8 exist.
            var colors = new[]
            {
                Color.Red, Color.Red,Color.Yellow,Color.Green, Color.Cyan, Color.Blue, Color.Magenta, Color.Aqua, Color.Orange
            };
            var lights = new List<Vector3d>();

            foreach (var item in tempSunlights)
            {
                lights.Add(-item);
            }
            // With 17 directions this is 8, the largest index colors allows; more than 17
            // directions can produce an index past the end of colors.
            int sunLightHours = lights.Count / 2;

            var brepList = new Brep[outBuildings.Count];
            var profileList = new Polyline[outBuildings.Count];
            for (int i = 0; i < outBuildings.Count; i++)
            {
                brepList[i] = outBuildings[i];
                // Each outside brep's bottom outline is kept only for the footprint culling in
                // SunBlockHours.
                var bottom = MyToolkit.Geometry_3D.GetBrepBottomProfile(outBuildings[i], out _);
                profileList[i] = bottom;
            }

            int vCount = meshPlane.Vertices.Count;

            // Fills the mesh with white whenever the colour count does not match the vertex count,
            // so the indexed writes below stay in range.
            if (meshPlane.VertexColors.Count != meshPlane.Vertices.Count)
            {
                meshPlane.VertexColors.CreateMonotoneMesh(Color.White);
            }

            // Colours the input mesh in place and returns the same instance; each vertex index is
            // written by exactly one iteration.
            Parallel.For(0, vCount, i =>
            {
                Point3d mpt = (Point3d)meshPlane.Vertices[i];
                // Example: 16 directions give sunLightHours 8; with 5 blocked, integer division
                // gives 5/2 = 2, so d = 6 and the vertex is Magenta. The Max keeps d from going
                // below 0.
                var d= Math.Max(sunLightHours-SunBlockHours(mpt, lights, buildings, brepList, profileList) /2,0);

                var color = colors[d];//每两个小时一个颜色

                meshPlane.VertexColors[i]=color;
            });
            return meshPlane;
        }
    }
}
