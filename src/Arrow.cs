/*
 * Builds a flat, closed arrow outline in the world XY plane that points along +X and is centred on
 * the origin. It returns the outline as separate line segments, one joined curve, a hatch and the
 * corner points. A right-click toggle, stored by Write and Read, switches between a single head
 * with a flat tail (seven corners) and heads at both ends (ten corners). SolveInstance lays out
 * the corners, joins each to the next with wraparound to close the loop, and makes the hatch from
 * a planar brep of that loop.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Arrow : GH_Component
    {
        // to add to the menu and store state:
        private bool ends;

        public Arrow()
          : base("Arrow", "Arrow",
              "Creates a flat arrow shape",
              "Design", "Arrows")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Arrow Help</h1><p>Creates a flat arrow shape</p><ul><li><b>Length:</b> The overall length of the arrow.</li><li><b>Width:</b> The thickness of the shaft.</li><li><b>Head:</b> The size of the arrowhead.</li><li><b>Barb:</b> The width of the decorative barbs.</li></ul><p>Includes a right-click menu option to toggle between single and double-ended arrows.</p></body </html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Length", "length", "Overall length of the arrow", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Width", "width", "Width of the shaft", GH_ParamAccess.item, 2.5);
            pManager.AddNumberParameter("Head", "head", "Length of the head", GH_ParamAccess.item, 2.5);
            pManager.AddNumberParameter("Barb", "barb", "Width of the barbs", GH_ParamAccess.item, 0.75);

            // All inputs may stay unconnected and fall back to their registered defaults.
            for (var i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddGenericParameter("Hatch", "hatch", "Hatches can be exported to Adobe Illustrator as solid objects", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "points", "Control Points", GH_ParamAccess.list);

            // Turns off the viewport preview of the joined curve and the hatch, which trace the
            // same outline as the segments.
            pManager.HideParameter(1);
            pManager.HideParameter(2);
        }

        protected override void AppendAdditionalComponentMenuItems(
            ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Records an undo step before flipping the toggle, then re-solves so the outline
            // switches shape at once.
            Menu_AppendItem(menu, "Double Ended Arrows", (s, e) => {
                RecordUndoEvent("Toggle Double End Arrow");
                ends = !ends;
                ExpireSolution(true);
            }, true, ends);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key "ends" must match the one Read looks up.
            writer.SetBoolean("ends", ends);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("ends", ref ends);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Fallbacks if GetData supplies nothing; they equal the registered defaults.
            var length = 10.0;
            var width = 2.5;
            var head = 2.5;
            var barb = 0.75;

            DA.GetData(0, ref length);
            DA.GetData(1, ref width);
            DA.GetData(2, ref head);
            DA.GetData(3, ref barb);

            // Halving turns length and width into distances from the centre: with the defaults the
            // tip sits at x 5, the shaft edges at y ±1.25, and shaft is 2.5, the x where the head
            // begins.
            length *= 0.5;
            width *= 0.5;
            double shaft = length - head;

            // Each corner starts one segment, so points and segments have the same count.
            int n_pts = ends ? 10 : 7;

            var pts = new Point3d[n_pts];
            var poly_line = new Curve[n_pts];

            var poly_curve = new PolyCurve();

            // Set up points
            if (ends) {
                // Corners run clockwise from the right tip through the lower barb and shaft edge,
                // then the mirrored left head and the upper edge; the barb is added outside the
                // shaft, so with the defaults the barbs reach y ±2.0.
                pts[0] = new Point3d(length, 0, 0);
                pts[1] = new Point3d(shaft, -(width + barb), 0);
                pts[2] = new Point3d(shaft, -width, 0);
                pts[3] = new Point3d(-shaft, -width, 0);
                pts[4] = new Point3d(-shaft, -(width + barb), 0);
                pts[5] = new Point3d(-length, 0, 0);
                pts[6] = new Point3d(-shaft, width + barb, 0);
                pts[7] = new Point3d(-shaft, width, 0);
                pts[8] = new Point3d(shaft, width, 0);
                pts[9] = new Point3d(shaft, width + barb, 0);
            } else {
                // The left end is a flat tail at x = -length, spanning y = -width to y = +width,
                // instead of a second head.
                pts[0] = new Point3d(length, 0, 0);
                pts[1] = new Point3d(shaft, -(width + barb), 0);
                pts[2] = new Point3d(shaft, -width, 0);
                pts[3] = new Point3d(-length, -width, 0);
                pts[4] = new Point3d(-length, width, 0);
                pts[5] = new Point3d(shaft, width, 0);
                pts[6] = new Point3d(shaft, width + barb, 0);
            }

            // make curves
            for (var i = 0; i < n_pts; i++) {
                // The index (i + 1) % n_pts links the last corner back to the first, which closes
                // the outline.
                Curve poly_seg = new LineCurve(pts[i], pts[(i + 1) % n_pts]);

                poly_line[i] = poly_seg;
                poly_curve.AppendSegment(poly_seg);
            }

            double tol = 0.01;

            // Takes the first planar brep built from the closed segment loop. None is built when the
            // outline crosses itself or has no area, and then there is no hatch.
            var pln_brep = Brep.CreatePlanarBreps(poly_line, tol)?.FirstOrDefault();
            // Builds the hatch from brep face 0 with pattern index 0 and its base point at the
            // origin.
            var pln_hatch = pln_brep == null ? null : Hatch.CreateFromBrep(
                pln_brep, 0, 0,
                0, 0, Point3d.Origin
            );

            DA.SetDataList(0, poly_line);
            DA.SetData(1, poly_curve);
            DA.SetData(2, pln_hatch);
            // The corner points are output in outline order, starting at the right tip.
            DA.SetDataList(3, pts);
        }

        /// <summary>
        /// Transforms each element of the given array in place, because indexing an array yields
        /// the element itself, and returns that same array rather than a copy.
        /// </summary>
        public static Point3d[] transform_pts(Point3d[] pts, Transform transform)
        {
            for (var i = 0; i < pts.Length; i++)
                pts[i].Transform(transform);

            return pts;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Arrow;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2CF50F6C-CEDB-4839-BAA0-B63B67ED3F5C");
    }
}
