/*
 * Starts layout generation for groups of buildings. The constructor stores the groups and an
 * algorithm index and dispatches at once to one of three search modes. Each mode creates
 * MyGeneration objects with the same groups and a mode number (0, 1 or 2) and calls one search
 * method on each. Position search first builds a point grid from the site red line through
 * Solver.SiteCurveGrid, while random population passes only an angle index and a rotation flag.
 * Within a mode, the branch depends on whether the site angle allows rotation and whether any
 * group starts with a point building.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace AutoPlanning
{
    class GenerationIterator
    {
        public static int IterationTimes = 0;
        public List<List<Building>> OriginalBuildings { get; set; }
        public int AlgorithmIndex { get; set; }
        public bool SiteRotatable { get; set; }
        public GenerationIterator(List<List<Building>> originalBuildings, int algorithmIndex)
        {

            OriginalBuildings = originalBuildings;
            AlgorithmIndex = algorithmIndex;
            // Set here but not used by Iterate, which checks the site angle again itself.
            SiteRotatable = Solver.SiteAngleLargeEnough(5);

            // The constructor runs the whole search, so creating an instance starts generation.
            Iterate();
        }
        /// <summary>
        /// Returns true as soon as one group's first building is a point building. An empty
        /// OriginalBuildings list gives false, so the non-point branches run.
        /// </summary>
        private bool ThereIsPointBuilding()
        {
            bool thereIsPointBuilding = false;
            for (int i = 0; i < OriginalBuildings.Count; i++)
            {
                // Looks only at the first building of each group. An empty group throws here.
                if (OriginalBuildings[i][0].IsPointBuilding())
                {
                    thereIsPointBuilding = true;
                    break;
                }
            }
            return thereIsPointBuilding;
        }
        private void Iterate()
        {
            // An index other than 0, 1 or 2 matches no case, so no generation runs and no
            // exception is raised.
            switch (AlgorithmIndex)
            {
                case 0:
                    // Search position
                    IterateSearchPosition();
                    break;
                case 1:
                    // Surrounding population
                    DoSurroundingPopulation();
                    break;
                case 2:
                    // Random population
                    IterateRandomPopulation();
                    break;
            }
        }

        public void IterateSearchPosition()
        {
            bool rotatable = Solver.SiteAngleLargeEnough(5);
            var curve = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            // A missing red line curve stops the search with RedLineInvalid before any grid or
            // MyGeneration is created.
            if (curve == null)
            {
                throw new InvalidOperationException("RedLineInvalid");
            }
            List<Point3d> points = new List<Point3d>();
            if (rotatable)
            {
                if (ThereIsPointBuilding())
                {
                    for (int i = 0; i < Solver.angleRange.Count; i++)
                    {
                        // The same grid is rebuilt on every pass through the loop. Each pass gets
                        // a new MyGeneration and a different angle index i.
                        points = Solver.SiteCurveGrid(true, OriginalBuildings, curve);
                        var generation = new MyGeneration(OriginalBuildings, 0);
                        generation.SearchPositionWithPointAndRotation(i, points);
                    }
                    // new way to generate
                    var generation3 = new MyGeneration(OriginalBuildings, 0);
                    // After the rotated passes, the point-building case makes one more run on a
                    // grid built without rotation, using angle index 0. This way both grid kinds
                    // are searched.
                    points = Solver.SiteCurveGrid(false, OriginalBuildings, curve);
                    generation3.SearchPositionWithPointWithoutRotation(0, points);
                }
                else
                {
                    for (int j = 0; j < 2; j++)
                    {
                        points = Solver.SiteCurveGrid(true, OriginalBuildings, curve);
                        var generation = new MyGeneration(OriginalBuildings, 0);
                        // j=0 runs without rotation and j=1 runs with it.
                        generation.SearchPositionWithoutPointButWithRotation(Convert.ToBoolean(j), points);
                    }



                }


            }
            else
            {
                // When rotation is not allowed, point buildings still go through every angle
                // index, but each pass uses a non-rotated grid and the non-rotated search.
                if (ThereIsPointBuilding())
                {
                    for (int j = 0; j < Solver.angleRange.Count; j++)
                    {
                        points = Solver.SiteCurveGrid(false, OriginalBuildings, curve);
                        var generation = new MyGeneration(OriginalBuildings, 0);
                        generation.SearchPositionWithPointWithoutRotation(j, points);
                    }

                }
                else
                {
                    // With no point buildings and no rotation only one case is left, so a single
                    // generation runs on one grid.
                    points = Solver.SiteCurveGrid(false, OriginalBuildings, curve);
                    var generation = new MyGeneration(OriginalBuildings, 0);
                    generation.SearchPositionWithoutPointWithoutRotation(points);
                }

            };

        }

        public void DoSurroundingPopulation()
        {
            // Mode 1 needs no grid, curve check or angle check here. One MyGeneration carries out
            // the whole surrounding search.
            var generation = new MyGeneration(OriginalBuildings, 1);
            generation.SearchSurroundingPopulation();
        }

        public void IterateRandomPopulation()
        {

            // Same branching as IterateSearchPosition. Point buildings loop over every angle
            // index, and the others run without and with rotation.
            if (Solver.SiteAngleLargeEnough(5))
            {
                if (ThereIsPointBuilding())
                {
                    // The second argument is the rotation flag. It is true for every angle index
                    // here, and one unrotated run at index 0 follows the loop.
                    for (int j = 0; j < Solver.angleRange.Count; j++)
                    {

                        var generation = new MyGeneration(OriginalBuildings, 2);
                        generation.SearchRandomPopulation(j, true);
                    }
                    var generation1 = new MyGeneration(OriginalBuildings, 2);
                    generation1.SearchRandomPopulation(0, false);
                }
                else
                {
                    // i=0 gives false and i=1 gives true, so the unrotated run comes first. Both
                    // use angle index 0.
                    for (int i = 0; i < 2; i++)
                    {
                        var rotatable = Convert.ToBoolean(i);
                        var generation = new MyGeneration(OriginalBuildings, 2);
                        generation.SearchRandomPopulation(0, rotatable);
                    }


                }

            }
            else
            {


                if (ThereIsPointBuilding())
                {
                    // Point buildings still try each angle index, but the flag stays false because
                    // the site angle does not allow rotation.
                    for (int j = 0; j < Solver.angleRange.Count; j++)
                    {
                        var generation = new MyGeneration(OriginalBuildings, 2);
                        generation.SearchRandomPopulation(j, false);
                    }

                }
                else
                {
                    // This runs once, with angle index 0 and no rotation.
                    var generation = new MyGeneration(OriginalBuildings, 2);
                    generation.SearchRandomPopulation(0, false);
                }

            }

        }

        /// <summary>
        /// Builds the grid with rotation when the site angle allows it. The choice is returned
        /// through rotatable.
        /// </summary>
        private List<Point3d> CreateSearchPositionGrid(out bool rotatable)
        {
            var curve = MySiteManager.Instance.MysiteObj.SiteRedline.Curve;
            if (curve == null)
            {
                throw new InvalidOperationException("RedLineInvalid");
            }
            // The curve is checked before the angle, so a missing red line throws before rotatable
            // gets a value.
            rotatable = Solver.SiteAngleLargeEnough(5);

            return Solver.SiteCurveGrid(rotatable, OriginalBuildings, curve);
        }




    }

}
