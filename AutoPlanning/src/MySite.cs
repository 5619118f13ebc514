/*
 * Holds site data: curves for the red line and two setback lines, a height limit, and runtime-only
 * fields excluded from JSON. ReferencedCurve and ReferencedBrep tie geometry to a document object
 * by Guid. While an ID is set, each read fetches the object's geometry from the active document
 * again, returning null if that object no longer exists. Only when the ID is empty is the stored
 * value returned.
 */
using Newtonsoft.Json;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ViewModel;
using ViewModel.MyAttribute;

namespace AutoPlanning
{
    public class MySiteObj
    {

        public ReferencedCurve SiteRedline { get; set; }
        public ReferencedCurve SetbackMulti { get; set; }
        public ReferencedCurve SetbackHighrise { get; set; }
        [Obsolete]
        [JsonIgnore]
        public string Location { get; set; }

        public double MaxHeight { get; set; }
        [Incomplete(null)]
        [JsonIgnore]
        public bool Restricted { get; set; }
        [Obsolete]
        [JsonIgnore]
        public Mesh CtrlBoundingObj { get; set; }
        /// <summary>
        /// Ignored by JSON, like the red line lists below, so a loaded object has an empty list
        /// here and null for those two.
        /// </summary>
        [JsonIgnore]
        public List<Mesh> SurroundingMesh { get; set; } = new List<Mesh>();
        [JsonIgnore]
        public List<Curve> SiteRedlineSouth { get; set; }
        [JsonIgnore]
        public List<Curve> SiteRedlineNorth { get; set; }
        public MySiteObj() { }
    }
    public class ReferencedCurve
    {
        public Guid ID { get; set; }

        private Curve curve { get; set; }

        public Curve Curve
        {
            get
            {
                if (ID != Guid.Empty)
                {
                    if (Rhino.RhinoDoc.ActiveDoc.Objects.FindId(ID) == null)
                        return null;
                    // The cached curve is replaced from the document, so a value set through the
                    // setter is overwritten on the next read while ID is set.
                    curve = new ObjRef(Rhino.RhinoDoc.ActiveDoc, ID).Curve();
                }
                return curve;
            }
            set
            {
                curve = value;
            }
        }

        public ReferencedCurve(Guid id)
        {
            ID = id;
        }
    }
    public class ReferencedBrep
    {
        public Guid ID { get; set; }

        private Brep brep { get; set; }

        public Brep Brep
        {
            get
            {
                if (ID != Guid.Empty)
                {
                    if (Rhino.RhinoDoc.ActiveDoc.Objects.FindId(ID) == null) return null;
                    // As with ReferencedCurve, the stored brep is refreshed from the document on
                    // each read while ID is set.
                    brep = new ObjRef(Rhino.RhinoDoc.ActiveDoc, ID).Brep();
                }
                return brep;
            }
            set
            {
                brep = value;
            }
        }

        public ReferencedBrep(Guid id)
        {
            ID = id;
        }
    }
}
