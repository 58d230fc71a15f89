/*
 * Builds a closed arrow outline that bends along an arc around the world origin in the XY plane.
 * The head sits at the point (0, radius) and the shaft sweeps counterclockwise through the given
 * angle. The outer and inner shaft edges are concentric arcs. The far end is either a second head
 * or a flat cut, chosen by a menu toggle. A second toggle rotates the whole shape back by half the
 * angle so that it lies symmetric about the +Y axis. Write and Read save both toggles.
 * SolveInstance outputs the loop segments, the joined curve, a hatch from a planar brep and the
 * corner points.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Arrow_arc : GH_Component
    {
        // to add to the menu and store state:
        private bool centre;

        /// <summary>
        /// Defaults to a double-headed arrow; a saved file replaces this with its stored value
        /// through Read.
        /// </summary>
        private bool ends = true;

        public Arrow_arc()
          : base("Arc Arrow", "Arc Arrow",
              "Creates a 2D arrow in an arc shape",
              "Design", "Arrows")
        {
        }

        protected override string HelpDescription => """
                                                      <html><body><h1>Arc Arrow Help</h1><p>Creates a 2D arrow based on an arc geometry. Adjust parameters to define the radius, length, shaft width, and arrowhead proportions.</p><p>Includes options for <b>double-ended</b> arrows and <b>centered</b> orientations.</p></body></html>
                                                      """;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Radius", "radius", "Radius of the arrow's arc", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Angle", "angle", "Length of the arrow", GH_ParamAccess.item, 90);
            pManager.AddNumberParameter("Width", "width", "Width of the shaft", GH_ParamAccess.item, 2);
            // Has no default, so an unconnected Head makes GetData return false, which lets
            // SolveInstance derive the head length.
            pManager.AddNumberParameter("Head", "head", "Length of the head", GH_ParamAccess.item);
            pManager.AddNumberParameter("Barb", "barb", "Width of the barbs", GH_ParamAccess.item, 0.7);

            for (var i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddGenericParameter("Hatch", "hatch", "Hatches can be exported to Adobe Illustrator as solid objects", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "points", "Control Points", GH_ParamAccess.list);

            pManager.HideParameter(1);
            pManager.HideParameter(2);
        }

        protected override void AppendAdditionalComponentMenuItems(
            ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendItem(menu, "Double Ended Arrows", (s, e) => {
                RecordUndoEvent("Toggle Double End Arrow");
                ends = !ends;
                ExpireSolution(true);
            }, true, ends);

            Menu_AppendItem(menu, "Centre", (s, e) => {
                RecordUndoEvent("Toggle Centre");
                centre = !centre;
                ExpireSolution(true);
            }, true, centre);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("ends", ends);
            writer.SetBoolean("centre", centre);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("ends", ref ends);
            reader.TryGetBoolean("centre", ref centre);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var radius = 10.0;
            var angle  = 90.0;
            var width  = 2.0;
            double head = 0;
            var barb   = 0.7;

            DA.GetData(0, ref radius);
            DA.GetData(1, ref angle);
            DA.GetData(2, ref width);
            bool auto_head = !DA.GetData(3, ref head);
            DA.GetData(4, ref barb);

            // With the defaults, head is (2 + 0.7 + 0.7) × 0.7 = 2.38; it uses the full width
            // because width is halved only afterwards.
            if (auto_head) head = (width + barb + barb) * 0.7;

            double tol   = 0.01;
            // Converts degrees to radians, so 90 becomes π/2.
            double theta = angle / 180 * Math.PI;
            width *= 0.5;

            int n_pts = ends ? 10 : 7;

            var pLine = new PolyCurve();

            double z = 0;
            // Head corners at the angle-zero end, with the shaft centred on radius: with the
            // defaults they are (0, 11), (0, 11.7), (2.38, 10), (0, 8.3) and (0, 9), and the tip
            // points along +X.
            Point3d[] pts = [
                new Point3d(z,  width + radius, 0),
                new Point3d(z,  width + barb + radius, 0),
                new Point3d(head,     radius, 0),
                new Point3d(z, -width - barb + radius, 0),
                new Point3d(z, -width + radius, 0)
            ];

            // The far end is either a copy of the head turned to point along -X, or just the outer
            // and inner shaft edge points.
            var start_pts = new Point3d[ends? 5 : 2];
            if (ends) {
                Array.Copy(pts, start_pts, 5);
                start_pts[2] = new Point3d(-head, radius, 0);
            } else {
                start_pts[0] = pts[0];
                start_pts[1] = pts[4];
            }
            // A rotation about the Z axis through the origin keeps every point at its distance
            // from the origin, so the far end lies at angle theta on the same circles.
            for (int i = 0; i < start_pts.Length; i++) start_pts[i].Transform(Transform.Rotation(theta, Point3d.Origin));

            // Start tangent for both arcs: at a point (0, r), -X is tangent to the circle about
            // the origin, so each arc to the rotated point runs along that circle.
            var @in = new Vector3d(-Vector3d.XAxis);

            // End pts
            var end_arcs = new Curve[] {
                new ArcCurve(new Arc(pts[0], @in, start_pts[0])),
                new ArcCurve(new Arc(pts[^1], @in, start_pts[^1]))
            };
            // Reversed so that it runs from the far end back to pts[0], the last step of the loop.
            end_arcs[0].Reverse();

            // Set up points
            var poly_line = new Curve[n_pts];

            // Outside
            for (var i = 0; i < 4; i++) poly_line[i] = new LineCurve(pts[i], pts[i + 1]);

            // End curves
            poly_line[4]         = end_arcs[1];
            // Slot 4 takes the inner arc from pts[4] and the last slot the reversed outer arc; the
            // far-end segments then fill the slots between in reverse order, so with ends slot 5
            // runs from start_pts[4] to [3] and slot 8 from [1] to [0], and without ends slot 5 is
            // the flat cut from start_pts[1] to [0].
            poly_line[n_pts - 1] = end_arcs[0];

            // Inside
            for (var i = 0; i < start_pts.Length - 1; i++) poly_line[n_pts - 2 - i] = new LineCurve(start_pts[i + 1], start_pts[i]);

            // Create arrow in home plane
            Hatch pln_hatch;
            // Output corners are the five head points followed by the far-end points, 10 or 7 in
            // all, the same count as the segments, so one loop can rotate both.
            var centre_pts = new Point3d[n_pts];

            Array.Copy(pts, centre_pts, 5);
            Array.Copy(start_pts, 0, centre_pts, 5, start_pts.Length);

            // Rotating back by half the angle puts both ends at equal angles on either side of the
            // +Y axis; with angle 90, the head moves from 90° to 45° and the far end from 180° to
            // 135°.
            if (centre) {
                var tform = Transform.Rotation(-0.5 * theta, Point3d.Origin);
                for (var i = 0; i < poly_line.Length; i++) {
                    poly_line[i].Transform(tform);
                    centre_pts[i].Transform(tform);
                }
            }

            // Close curves
            for (var i = 0; i < n_pts; i++) pLine.AppendSegment(poly_line[i]);
            // Takes the first planar brep built from the segment loop, within the 0.01 tolerance.
            var pln_brep = Brep.CreatePlanarBreps(poly_line, tol)[0];
            // Builds the hatch from brep face 0 with pattern index 0 and its base point at the
            // origin.
            pln_hatch = Hatch.CreateFromBrep(pln_brep, 0, 0, 0, 0, Point3d.Origin);

            DA.SetDataList(0, poly_line);
            DA.SetData(1, pLine);
            DA.SetData(2, pln_hatch);
            // The points output carries the corners after any centring rotation.
            DA.SetDataList(3, centre_pts);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Arrow_Arc;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("530B5479-4D43-4826-88C9-C81084E26723");
    }
}
