/*
 * Draws buildings in Rhino viewports through a display conduit: shaded building solids colored by
 * validity, floor lines, dashed clearance outlines, annotations, text and comment dots. In
 * detail-plan mode it also draws a colored solid for each unit on each floor, with a screen-space
 * legend. Callers fill the public lists and flags, and Rhino calls CalculateBoundingBox,
 * PostDrawObjects and DrawForeground on each redraw. GetUnitEntities builds the unit solids,
 * legends and colors on the first detail-plan draw and keeps them until UnitEntitiesUptoData is
 * cleared. Colors come from a fixed hex palette picked by how many unit types there are, or are
 * random past fifteen types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Drawing;
using MyToolkit;
using Color = System.Drawing.Color;
using Point = Rhino.Geometry.Point;
using Building = AutoPlanning.Building;
using ViewModel;

namespace AutoPlanning.DisplayConduit
{
    public class BuildingDisplayConduit : Rhino.Display.DisplayConduit
    {
        // a list of hex color for drawing unit entities

        private List<String> hexColors = new List<string>(new string[]
        {
            "282337", "4e583f", "eaa63b", "c86448", "79342d", "4e6181", "66795d", "efc37d", "dc876b", "a15c55", "8fa5b3", "b4c291", "f2d99f", "f0c9bb", "dca396"
});
        private bool _showDetailPlan;


        #region Settings of conduit
        /// <summary>
        /// Colors indexed by a unit type's rank in the area-sorted library list. InitUnitColorList
        /// rebuilds it on each GetUnitEntities call, and it is null until the first call.
        /// </summary>
        List<System.Drawing.Color> unitColors { get; set; }

        /// <summary>
        /// Parses six hex digits as an RGB integer. FromArgb(int) leaves alpha at zero for such a
        /// value, so the outer call forces alpha to 255. For example, "ff8000" gives R 255, G 128,
        /// B 0, fully opaque.
        /// </summary>
        private System.Drawing.Color StringToColor(string hexColor)
        {
            int colorInt = int.Parse(hexColor, System.Globalization.NumberStyles.HexNumber);
            Color color = Color.FromArgb(255, Color.FromArgb(colorInt));
            return color;
        }


        private List<Mesh> _meshes = new List<Mesh> ();
        /// <summary>
        /// The caller's list is held by reference, not copied, so later changes to it appear on the
        /// next redraw.
        /// </summary>
        public List<Mesh> Meshes
        {
            get { return _meshes; }
            set
            {

                _meshes = value;
            }
      
        }


        private List<Brep> _breps = new List<Brep>();

        private List<Curve> _curves= new List<Curve>();

        private List<AnnotationBase> _annotations = new List<AnnotationBase>();
        /// <summary>
        /// Drawn in AnnotationColor only while ShowAnnotation is set, which the constructor leaves
        /// off.
        /// </summary>
        public List<AnnotationBase> Annotations
        {
            get
            {
                return _annotations; 
            }
            set { _annotations = value; }
        }


        private List<TextEntity> _textEntities = new List<TextEntity>();

        /// <summary>
        /// Drawn in TextColor while ShowText is set.
        /// </summary>
        public List<TextEntity> TextEntities
        {
            get { return _textEntities; } 
            set
            {
                _textEntities = value;
            }
        }

        private List<Rhino.Geometry.TextDot> _comments = new List<Rhino.Geometry.TextDot>();

        /// <summary>
        /// Drawn as text dots and also added to the conduit's bounding box, so dots away from the
        /// meshes still fall inside the drawn region.
        /// </summary>
        public List<Rhino.Geometry.TextDot> Comments
        {
            get { return _comments; } 
            set
            {
                _comments = value; 
            }
        }



        private List<Rhino.Geometry.Curve> _detailCurves = new List<Curve>();

        public List<Rhino.Geometry.Curve> DetailCurves
        {
            get { return _detailCurves; }
            set
            {
                _detailCurves = value;
            }
        }


        private List<Rhino.Geometry.TextEntity> _unitTags = new List<Rhino.Geometry.TextEntity>();

        public List<Rhino.Geometry.TextEntity> UnitTags
        {
            get { return _unitTags; }
            set
            {
                _unitTags = value;
            }
        }


        private List<UnitDisplayEntity> _unitEntities = new List<UnitDisplayEntity>();

        /// <summary>
        /// GetUnitEntities replaces this list wholesale, while TransformUnitEntities moves its
        /// solids in place.
        /// </summary>
        public List<UnitDisplayEntity> UnitEntities
        {
            get { return _unitEntities; }
            set
            {
                _unitEntities = value;
            }
        }

        private List<UnitLegend> _unitLegends = new List<UnitLegend>();

        /// <summary>
        /// Holds one entry per distinct unit tag, in the order tags are first met while entities
        /// are built rather than by area. DrawLegend stacks them at the viewport's lower left.
        /// </summary>
        public List<UnitLegend> UnitLegends
        {
            get { return _unitLegends; }
            set
            {
                _unitLegends = value;
            }
        }

        /// <summary>
        /// Also used for the wireframes of building and unit solids.
        /// </summary>
        public System.Drawing.Color CurveColor { get; set; } = System.Drawing.Color.Black;

         /// <summary>
         /// Color of the dashed clearance outlines.
         /// </summary>
         public System.Drawing.Color SupportColor { get; set; } = System.Drawing.Color.Gray;

        public System.Drawing.Color AnnotationColor { get; set; } = Color.Blue;
        public System.Drawing.Color TextColor { get; set; } = System.Drawing.Color.Black;

        public System.Drawing.Color CommentFillColor { get; set; } =System.Drawing.Color.Black;

        public System.Drawing.Color CommentTextColor { get; set; } = System.Drawing.Color.White;

        public System.Drawing.Color BrepColor { get; set; }
 
        public DisplayMaterial BrepMaterial { get; set; }
 
        /// <summary>
        /// Pixel width of each dash segment in the clearance outlines.
        /// </summary>
        public int CurveThickness { get; set; } = 1;

        public List<Building> Buildings { get; set; }


        public bool ShowMeshes { get; set; }

        public bool ShowBreps { get; set; }

        public bool ShowCurves { get; set; }

        public bool ShowAnnotation { get; set; }

        public bool ShowText { get; set; }

        public bool ShowSupportCurves { get; set; }

        /// <summary>
        /// GetUnitEntities sets this flag. While it is false, the next detail-plan draw rebuilds
        /// unit solids, colors and legends, so clearing it is how a change to buildings or unit
        /// types reaches the display.
        /// </summary>
        public bool UnitEntitiesUptoData { get; set; }

        /// <summary>
        /// Turning detail-plan mode on hides the building shading and comment dots, and turning it
        /// off shows both again, overwriting any earlier choice for those two flags. The
        /// detail-plan pass redraws the buildings translucent instead.
        /// </summary>
        public bool ShowDetailPlan
        {
            get { return _showDetailPlan; }
            set {
                _showDetailPlan = value;
                if (_showDetailPlan)
                {
                    ShowBreps = false;
                    ShowComments = false;
                }
                else
                {
                    ShowBreps = true;
                    ShowComments = true;
                }
            }
        }


        public bool ShowComments { get; set; }
        #endregion


        /// <summary>
        /// ShowDetailPlan is assigned last because its setter forces ShowBreps and ShowComments, so
        /// both end up true here.
        /// </summary>
        public BuildingDisplayConduit(List<Building> buildings = null, List<Mesh> meshes = null)
        {
            Buildings = buildings ?? new List<Building>();
            Meshes = meshes ?? new List<Mesh>();
            Annotations = new List<AnnotationBase>();
            TextEntities = new List<TextEntity>();
            UnitEntities = new List<UnitDisplayEntity>();

            BrepMaterial = new DisplayMaterial();
            BrepMaterial.Diffuse = Color.FromArgb(209,213,232 );

            ShowBreps = true;
            ShowCurves = true;
            ShowSupportCurves = true;
            ShowText = true;
            ShowComments = true;
            ShowMeshes = false;
            ShowAnnotation = false;
            UnitEntitiesUptoData = false;
            ShowDetailPlan = false;
        }


        /// <summary>
        /// Same effect as assigning Meshes: the given list replaces the old one by reference.
        /// </summary>
        public void UpdateMesh(List<Mesh> meshes)
        {
            _meshes = meshes;
        }

        /// <summary>
        /// Transform unit entities when building changed
        /// </summary>
        /// <param name="building"></param>
        /// <param name="transform"></param>
        public void TransformUnitEntities(Building building, Transform transform)
        {
            // Moves the cached unit solids of one building in place by matching BuildingID, so
            // they follow the building without a rebuild. Legends and colors stay unchanged.
            foreach(var e in UnitEntities)
            {
                if (e.BuildingID == building.ID)
                {
                    e.UnitBrep.Transform(transform);
                }
            }
        }

        #region Overrided functions
        /// <summary>
        /// Extends the box Rhino uses for view clipping by the meshes and comment dots.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            foreach (var item in Meshes)
            {
                // Passing false asks for a quick box, which may be looser than the exact one but
                // still encloses the mesh.
                e.IncludeBoundingBox(item.GetBoundingBox(false));
            }


            foreach (var item in Comments)
            {
                e.IncludeBoundingBox(item.GetBoundingBox(false));
            }


        }




        /// <summary>
        /// Draws after Rhino's own objects in this order: false-color meshes, per-building shading,
        /// floor lines and clearances, annotations, text, comment dots, then the detail-plan pass.
        /// Materials are created fresh on every redraw.
        /// </summary>
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);

            // Emission gives a flat color that ignores lighting, so valid buildings render white
            // and invalid ones red.
            DisplayMaterial WhiteBrush = new DisplayMaterial();
            WhiteBrush.Emission = Color.White; 
            DisplayMaterial RedBrush = new DisplayMaterial();
            RedBrush.Emission = Color.Red;

            if (ShowMeshes == true)
            {
                foreach (Mesh mesh in Meshes)
                {
                    e.Display.DrawMeshFalseColors(mesh);
                }
            }
            foreach (Building b in Buildings)
            {
                if (ShowBreps == true)
                {
                    DisplayMaterial currentBrush;

                        currentBrush = b.IsValid ? WhiteBrush : RedBrush;

                    foreach (Brep brep in b.BuildingRealBreps) {

                        e.Display.DrawBrepShaded(brep, currentBrush);
                        e.Display.DrawBrepWires(brep, CurveColor, 0);
                    }
                }
                if (ShowCurves == true)
                {
                    foreach (Curve c in b.LayerLines)
                    {
                        e.Display.DrawCurve(c, CurveColor);
                    }

                }

                if(ShowSupportCurves == true)
                {
                    DrawBuildingSupportLine(e, b);
                }
            }
            if(ShowAnnotation == true)
            {
                foreach (AnnotationBase ad in Annotations)
                {
                    e.Display.DrawAnnotation(ad, AnnotationColor);
                }
            }
            if(ShowText == true)
            {
                foreach (TextEntity te in TextEntities)
                {
                    e.Display.DrawText(te, TextColor);
                }
            }

            if (ShowComments == true)
            {
                foreach (var td in  Comments)
                {
                    e.Display.DrawDot(td, CommentFillColor, CommentTextColor, CommentFillColor);
                }
            }

            // The unit solids are drawn first, then every building solid is drawn again with 0.9
            // transparency on both sides, so the building shell reads as a faint white skin over
            // the colored units.
            if (ShowDetailPlan == true)
            {
                // The rebuild runs once after the flag is cleared, not on every frame.
                if (UnitEntitiesUptoData == false)
                {
                    GetUnitEntities();
                }

                foreach (var entity in UnitEntities)
                {
                    // A new material per unit on each frame carries that unit type's color.
                    DisplayMaterial displayMaterial = new DisplayMaterial();
                    displayMaterial.Diffuse = entity.DisplayColor;
                    e.Display.DrawBrepShaded(entity.UnitBrep, displayMaterial);
                    e.Display.DrawBrepWires(entity.UnitBrep, CurveColor, 0);

                }
                DisplayMaterial EntityBrush = new DisplayMaterial();
                EntityBrush.Transparency = 0.9;
                EntityBrush.BackTransparency = 0.9;
                EntityBrush.Emission = Color.White;
                foreach (Building b in Buildings)
                {
                    foreach (Brep brep in b.BuildingRealBreps)
                    {

                        e.Display.DrawBrepShaded(brep, EntityBrush);
                        e.Display.DrawBrepWires(brep, CurveColor, 0);
                    }
                }

            }
        }

        /// <summary>
        /// The legend is drawn here, after the scene and in screen pixels, so it stays fixed while
        /// the view moves.
        /// </summary>
        protected override void DrawForeground(DrawEventArgs e)
        {
            if (ShowDetailPlan)
                DrawLegend(e);

        }
        #endregion

        /// <summary>
        /// Each legend is a 30x30 solid swatch of its color with the tag as a label to its right.
        /// </summary>
        private void DrawLegend(DrawEventArgs e)
        {
            for (int i = 0; i < UnitLegends.Count; i++)
            {
                UnitLegend ul = UnitLegends[i];
                int width = 30;
                int height = 30;

                // 创建一个Bitmap对象，用于绘制图例
                using Bitmap legendBitmap = new Bitmap(width, height);
                using Graphics g = Graphics.FromImage(legendBitmap);

                g.Clear(ul.Color);

                // Each viewport places the legend by its own size.
                int viewWidth = e.Viewport.Bounds.Width;
                int viewHeight = e.Viewport.Bounds.Height;
                int unitLegendPosX = 50; // X坐标
                // Legends stack upward from the bottom in 50-pixel steps, with the last one
                // lowest. With three legends in an 800-pixel-high view, i = 0, 1, 2 give Y = 600,
                // 650 and 700.
                int unitLegendPosY = viewHeight - (UnitLegends.Count - i) * 50 - 50; // Y坐标

                // The label text is centered on x = 100 and on the swatch's vertical middle.
                int labelPosX = 50 + 50;

                using DisplayBitmap displayBitmap = new DisplayBitmap(legendBitmap);
                e.Display.DrawBitmap(displayBitmap, unitLegendPosX, unitLegendPosY);
                e.Display.Draw2dText(ul.Tag ?? "", Color.Black, new Point2d(labelPosX, unitLegendPosY + height/2), true);
            }

        }

        /// <summary>
        /// Uses the high-rise clearance for high-rise buildings and the multistory one otherwise,
        /// all drawn as dashes.
        /// </summary>
        private void DrawBuildingSupportLine(DrawEventArgs e, Building building)
        {
            Curve clearance = building.IsHighrise ? building.HighriseClearance : building.MultistoryClearance;
            DrawDashCurve(e, clearance, SupportColor, CurveThickness);
            if (building.FireClimbingClearance != null)
            {
                DrawDashCurve(e, building.FireClimbingClearance.ToNurbsCurve(), SupportColor, CurveThickness);
                // The fire-climbing clearance is indexed as four points. Besides its outline,
                // dashed lines join point 0 to 2 and 1 to 3, which cross as an X when the points
                // are corners in order.
                Curve curve = new Line(building.FireClimbingClearance[0], building.FireClimbingClearance[2]).ToNurbsCurve();
                Curve curve2 = new Line(building.FireClimbingClearance[1], building.FireClimbingClearance[3]).ToNurbsCurve();
                DrawDashCurve(e, curve, SupportColor, CurveThickness);
                DrawDashCurve(e, curve2, SupportColor, CurveThickness);
            }

        }



        /// <summary>
        /// Splits the curve into segments of at most one model unit and draws every other one as a
        /// dash. A curve of length 4.3 gives 5 segments; an open curve then yields points 0 to 5
        /// and dashes 0–1, 2–3 and 4–5.
        /// </summary>
        private void DrawDashCurve(DrawEventArgs e, Curve curve, System.Drawing.Color color, int thickness)
        {
            Rhino.Geometry.Point3d[] dash;

            // Rounding up keeps each segment, length divided by count, no longer than one unit.
            int dupCount = Convert.ToInt32(Math.Ceiling(curve.GetLength() / 1.0));


            // A failed division throws rather than skipping the curve, so the exception leaves
            // PostDrawObjects before later items are drawn.
            if (curve.DivideByCount(dupCount, true, out dash) == null)
            {
                throw new InvalidOperationException("Dash Style Initialization Failed");
            }

            for (var i = 0; i < dash.Length; i++)
            {
                // The wrap-around joins a closed curve's last even point back to the first; an
                // open curve's last point starts no dash.
                if (i % 2 == 0 && (curve.IsClosed || i + 1 < dash.Length))
                {
                    var p1 = dash[i];
                    var p2 = dash[(i + 1) % dash.Length];
                    e.Display.DrawCurve(new Line(p1, p2).ToNurbsCurve(), color, thickness);
                }

            }
        }


        /// <summary>
        /// Rebuilds unit solids and legends from every building's template, making one solid per
        /// unit of each prototype on each non-refuge level. A prototype with 4 units and 10 levels,
        /// one of them a refuge floor, gives 36 solids. Needs EditViewModel.Instance and an active
        /// Rhino document.
        /// </summary>
        public void GetUnitEntities()
        {
            // Distinct tags across all buildings set how many palette colors are needed.
            List<string> unitTags = Buildings.SelectMany(building => building.Template.BuildingPrototypes)
    .SelectMany(prototype => prototype.UnitsOneFloor)
    .Select(unit => unit.Tag)
    .Distinct().ToList();

            // get the count
            int count = unitTags.Count;

            InitUnitColorList(count);

            List<MyUnit> unitTypeLibraryOrdered = new List<MyUnit>();

            // keep the library units that are in use, then sort them by descending average area
            foreach (MyUnit tag in EditViewModel.Instance.UnitTypeLibrary)
            {
                // Library entries whose tag no building uses are dropped, so color ranks count
                // only the types in use.
                if(unitTags.Contains(tag.Tag))
                    unitTypeLibraryOrdered.Add(tag);
            }

            // Rank 0 is the largest average area and takes the first color in unitColors.
            unitTypeLibraryOrdered = unitTypeLibraryOrdered.OrderByDescending(u => u.AreaRange.AverageArea).ToList();

            // New lists rather than Clear, so lists handed out earlier keep their old contents.
            UnitEntities = new List<UnitDisplayEntity>();
            UnitLegends = new List<UnitLegend>();

            foreach (Building building in Buildings) // for each building
            {
                foreach (BuildingPrototype bp in building.Template.BuildingPrototypes) // for building prototype
                {
                    var heightData = bp.HeightData;

                    foreach (var level in bp.Levels)    // for each level
                    {
                        // skip refugeFloor
                        if (level.Type == LevelType.RefugeFloor)
                            continue; // skip this iteration
                        foreach (MyUnit unit in bp.UnitsOneFloor) // for each unit
                        {
                            // A unit whose solid cannot be built is left out and adds no legend
                            // entry.
                            UnitDisplayEntity newEntity = DrawUnitEntity(unit, level, unitTypeLibraryOrdered, building.ID);
                            if(newEntity != null)
                                UnitEntities.Add(newEntity);
                        }
                    }
                }

            }

            UnitEntitiesUptoData = true;
        }



        /// <summary>
        /// Builds one unit's solid: its outline points are placed at the level's CurHeight, joined
        /// as a polyline, extruded up by the level's Height and capped with the document's absolute
        /// tolerance. Returns null if the extrusion or capping fails. Adding the tag's legend on
        /// first use is a side effect.
        /// </summary>
        private UnitDisplayEntity? DrawUnitEntity(MyUnit unit, BuildingLevel level, List<MyUnit> unitOrderedList,string buildingID)
        {
            List<Rhino.Geometry.Point3d> unitPointList= new List<Rhino.Geometry.Point3d>();


            foreach (var pt in unit.RealUnitPoints)
            {
                Rhino.Geometry.Point3d rhPt = new Rhino.Geometry.Point3d(pt.X, pt.Y, level.CurHeight);
                unitPointList.Add(rhPt);
            }

            Rhino.Geometry.NurbsCurve crvUnit = new Polyline(unitPointList).ToNurbsCurve();

            Brep? unitBrep = null;

            Surface? su = Surface.CreateExtrusion(crvUnit, new Vector3d(0, 0, level.Height));
            
            if (su != null) unitBrep = su.ToBrep().CapPlanarHoles(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);


            if(unitBrep !=null)
            {

                // get the index of this unit
                int tmpIdx = unitOrderedList.FindIndex(item => item.Tag == unit.Tag);

                // The color comes from the tag's rank in the area-sorted list, so every unit of
                // one type shares a color across buildings and levels.
                System.Drawing.Color color = unitColors[tmpIdx];
                UnitDisplayEntity entity = new UnitDisplayEntity(unitBrep, unit.Tag, color,buildingID);

                // Legend entries are unique by tag.
                if (!UnitLegends.Any(item => item.Tag == unit.Tag))
                {
                    UnitLegends.Add(new UnitLegend(unit.Tag, color));
                }

                return entity;
            }
            else
            {
                return null;
            }



        }
    

        /// <summary>
        /// Init the List of color for unit displaying
        /// </summary>
        /// <param name="count"></param>
        private void InitUnitColorList(int count)
        {
            // Picks palette indices by count band and always adds the whole band, so 3 types get
            // five colors and only the first three are used. The bands for up to 10 and up to 15
            // types cycle through the palette's groups of five, so neighboring ranks get colors
            // from different groups. Zero, or more than 15 types, falls through to random colors.
            unitColors = new List<Color>();

            List<int> unitIndexInHex = new List<int>();

            // READ from hex color
            if (count <=5 && count > 0)
            {
                unitIndexInHex = new List<int>(new int[] {5,6,7,8, 9 });
            }
            else if(count > 5 && count <= 10)
            {
                unitIndexInHex = new List<int>(new int[] { 5,10,6,11,7,12,8,13,9,14 });

            }else if(count > 10 && count <= 15)
            {
                unitIndexInHex = new List<int>(new int[] { 0, 5,10,1,6,11,2,7,12,3,8,4,13,9,14 });
            }else
            {
                // For zero types this adds nothing, and the count <= 15 branch below then finds an
                // empty index list.
                RandomUnitColors(count);
            }


            if(count <= 15)
            {
                foreach (int index in unitIndexInHex)
                {
                    Color tmpColor = StringToColor(hexColors[index]);
                    unitColors.Add(tmpColor);
                }

            }

           
        }

        /// <summary>
        /// Seeds from the clock's tick count by folding its high and low 32 bits together, so runs
        /// differ. Next(255) yields 0 to 254 for each channel.
        /// </summary>
        private void RandomUnitColors(int count)
        {
            DateTime ticks = DateTime.Now;
            long value = unchecked(ticks.Ticks);
            Random ran = new Random(unchecked((int)(value & 0xffffffffL) | (int)(value >> 32)));

            for (int i = 0; i < count; i++)
            {
                // Generate random RGB values
                int red = ran.Next(255);
                int green = ran.Next(255);
                int blue = ran.Next(255);

                // When red and green sum above 400, blue is replaced by the excess, which keeps
                // very bright red-green mixes low in blue; red 230 and green 200 give blue 30.
                blue = (red + green)> 400 ? red+green-400 : blue;
                blue = blue > 255 ? 255 : blue;


                // Create a new color using the random RGB values
                System.Drawing.Color randomColor = System.Drawing.Color.FromArgb(red, green, blue);

                unitColors.Add(randomColor);
            }

        }


    }
}
