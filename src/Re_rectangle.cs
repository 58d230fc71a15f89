/*
 * Builds a rectangle, pill or rounded outline around reference geometry in Grasshopper, with
 * optional concentric offsets. SolveInstance reads the inputs and settles one radius per corner
 * from Radii, Keeps and Match. It then moves the geometry into a frame aligned with world XY to
 * measure its box, and for curve references it measures existing corner sizes from square-bounded
 * pieces. Each offset is drawn centred on the world origin by rectangle or super_rectangle and
 * moved back with the inverse transform. super_rectangle relies on side_vals to place blend
 * control points along each side; the menu-chosen shape field picks the corner style, and pt_list
 * carries the base corner points to DrawViewportWires.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Re_rectangle : GH_Component
    {
        /// <summary>
        /// Blend is the fallback style: shape values 0 and 3, and any stored value other than 1 or
        /// 2, build spline corners.
        /// </summary>
        public enum corner_type { Arc, Blend, Chamfer }

        /// <summary>
        /// Index of the checked menu item in labels; read in SolveInstance to pick the corner style
        /// and saved with the document.
        /// </summary>
        private int shape;
        /// <summary>
        /// Captions in index order, so shape 1 gives Arc corners, 2 Chamfer, and 0 and 3 the Blend
        /// spline, with 3 also scaling radii by 1.5.
        /// </summary>
        private readonly string[] labels = { "C2 Corners", "Arc Corners", "Chamfered Corners", "C2 Arc Corners" };
        /// <summary>
        /// Corner points of the zero-offset shape from the last solve, moved back into the
        /// reference plane; DrawViewportWires labels them, so the list is cleared at the start of
        /// every solve.
        /// </summary>
        List<Point3d> pt_list = new List<Point3d>();
        /// <summary>
        /// Height of those labels; SolveInstance sets it to 2 on every run, so 0.75 only holds
        /// before the first solve.
        /// </summary>
        private double text_size = 0.75;


        public Re_rectangle()
          : base("Re_rectangle", "Re_rectangle",
              "Construct a rectangle, pill or circle around a reference geometry",
              "Design", "2D Tools")
        {
        }
        protected override string HelpDescription => @"<html><body><h1>Re_rectangle Help</h1><p>Constructs a rectangle, pill shape, or rounded box based on reference geometry.</p><p>This tool allows you to:</p><ul><li><b>Generate Offsets:</b> Create multiple concentric shapes using the Offset input.</li><li><b>Customize Corners:</b> Choose between Arc, Chamfered, and Blended (C2) corner styles via the component menu.</li><li><b>Control Radii:</b> Set individual radii for each of the four corners or use the 'Match' parameter to sync them with existing geometry dimensions.</li></ul></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Items may be any geometry; nulls are removed and the rest unwrapped before use, and
            // only the first item's type decides whether corner sizes are measured.
            pManager.AddGenericParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.list);
            // Each offset adds a concentric shape; SolveInstance inserts a zero offset at the
            // front for the base shape, and every offset is applied on all four sides.
            pManager.AddNumberParameter("Offset", "offset", "Description", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radii", "radii", "You can add multiple dimensions for multiple radii", GH_ParamAccess.list);
            pManager.AddNumberParameter("Blends", "blends", "Control how much the corners blend into the sides", GH_ParamAccess.list);
            // When given, the booleans are matched to corners 0 to 3 and padded with false; a true
            // corner takes its size from the measured reference instead of from Radii.
            pManager.AddBooleanParameter("Keeps", "keeps", "which corners should match the originals", GH_ParamAccess.list);
            // Match only has an effect when corner sizes are measured from a curve reference.
            pManager.AddIntegerParameter("Match", "match", "Description", GH_ParamAccess.item);
            // Every input is optional, so SolveInstance tells a missing input from a supplied one
            // by the false return of the Get calls and picks defaults from that.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Joined and Points use branch {i} for offset index i; Curves and Offsets are routed
            // as described in SolveInstance.
            pManager.AddCurveParameter("Curves", "curves", "The initial rectangle as separate curves", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Offsets", "offsets", "The offset rectangles as separate curves", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Joined", "joined", "The rectangle as joined curves", GH_ParamAccess.tree);
            pManager.AddPointParameter("Points", "points", "The corner points", GH_ParamAccess.tree);
            pManager.AddTextParameter("Values", "values", "The various dimensions of the initial geometry", GH_ParamAccess.list);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
            // Hides the preview of Joined, which draws the same outlines as Curves and Offsets.
            pManager.HideParameter(2);
        }


        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            for (int i = 0; i < labels.Length; i++)
            {
                int index = i; // local to avoid closure issues

                Menu_AppendItem(menu, labels[index], (s, e) =>
                {
                    // Choosing the already checked style returns early, so no undo record or
                    // recompute is made.
                    if (shape == index) return;
                    // The undo record is taken before shape changes so that undo restores the
                    // previous style.
                    RecordUndoEvent("Corner Type Change");
                    shape = index;
                    // Expiring re-runs SolveInstance, which reads the new shape.
                    ExpireSolution(true);
                }, true, shape == index);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Saves the corner style under "s"; Read looks up the same key.
            writer.SetInt32("s", shape);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // When the key is missing, TryGetInt32 leaves shape at its current value.
            reader.TryGetInt32("s",ref shape);
            return base.Read(reader);
        }

        /// <summary>
        /// Works in four stages: settle a per-corner radius list, align the reference to world XY
        /// and measure it, optionally replace radii with measured corner sizes, then build one
        /// shape per offset and move it back.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputs = new List<object>();
            // pt_list is refilled below from the base shape, so labels from the previous solve are
            // dropped here.
            pt_list.Clear();

            // Without geometry the solve stops and every output stays empty.
            if (!DA.GetDataList(0, inputs)) { return; }

            ID_Tools_Library.ID_Tools_Class.remove_nulls(inputs);

            GeometryBase[] geos = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(inputs);
            // count is the number of geometry items; for a single-face Brep it is later replaced
            // by that Brep's edge count.
            int count = geos.Length;


            List<double> offsets = new List<double>();
            List<double> radii = new List<double>();
            List<double> blends = new List<double>();
            List<bool> keeps = new List<bool>();
            int match = 0;
            DA.GetDataList(1, offsets);
            // Each flag is true when that input had no data, and the flags decide the defaults
            // below.
            bool no_radii = !DA.GetDataList(2, radii);
            bool no_blends = !DA.GetDataList(3, blends);
            bool no_keeps = !DA.GetDataList(4, keeps);
            bool no_match = !DA.GetData(5, ref match);

            // 0.72 is the default blend, the same value corner uses and shape 3 forces.
            if (no_blends) blends = new List<double>() { 0.72 };



            // less only receives values when Keeps is absent and Radii is given.
            double[] less = { 0, 0, 0, 0 };
            // Without Keeps: no Radii gives four zero radii with every corner kept, so measured
            // sizes are used for curve references; with Radii, no corner is kept.
            if (no_keeps)
            {
                if (no_radii)
                {
                    radii = new List<double>(4) { 0, 0, 0, 0 };
                    keeps = new List<bool>(4) { true, true, true, true };
                }
                else
                {
                    keeps = new List<bool>(4) { false, false, false, false };

                    less = ID_Tools_Library.ID_Tools_Class.corner_vals(radii);
                    radii = new List<double>(less);
                }
            }
            else
            {
                // With Keeps, both lists are padded to four so corners 0 to 3 can be indexed.
                if (keeps.Count < 4)
                {
                    int cnt = 4 - keeps.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        keeps.Add(false);
                    }
                }
                // Short radii lists are padded with their last value; an empty one with zeros.
                if (radii.Count < 4)
                {
                    double val = radii.Count > 0 ? radii[^1] : 0;
                    int cnt = 4 - radii.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        radii.Add(val);
                    }
                }
                // A copy of the padded radii is taken because the loop below overwrites radii
                // while still reading values in order.
                double[] arr = new double[radii.Count];
                for (int i = 0; i < radii.Count; i++)
                    arr[i] = radii[i];

                int id = 0;

                // Kept corners get 0 and the others take the radii values in order, skipping kept
                // positions. Example: Keeps {true,false} and Radii {3,5} pad to {T,F,F,F} and
                // {3,5,5,5}, giving radii {0,3,5,5}.
                for (int i = 0; i < 4; i++)
                {
                    if (keeps[i])
                    {
                        radii[i] = 0;
                    }
                    else
                    {
                        radii[i] = arr[id++];
                    }

                }
            }


            // Index 0 becomes the base shape at zero offset, so the loops below treat i == 0 as
            // the base and i > 0 as user offsets.
            offsets.Insert(0, 0);
            text_size = 2;
            // Match picks one of the four corners; a negative input counts back from corner 3.
            match = (match % 4 + 4) % 4;

            //display values
            var values_arr = new string[6];
            // Menu index 1 maps to Arc and 2 to Chamfer; 0, 3 and any other value keep the Blend
            // spline.
            corner_type c_type = corner_type.Blend;
            if (shape == 1)
            {
                c_type = corner_type.Arc;
            }
            else if (shape == 2)
            {
                c_type = corner_type.Chamfer;
            }

            // Radii and blends both pass through corner_vals, and indices 0 to 3 of the results
            // are used per corner from here on.
            var corner_radii = ID_Tools_Library.ID_Tools_Class.corner_vals(radii);
            var corner_blends = ID_Tools_Library.ID_Tools_Class.corner_vals(blends);

            // The C2 Arc style enlarges each corner radius by half and forces a 0.72 blend,
            // ignoring the Blends input; radius 2 becomes 3.
            if (shape == 3)
            {
                for (int i = 0; i < 4; i++)
                {
                    corner_radii[i] *= 1.5;
                    corner_blends[i] = 0.72;
                }
            }

            radii = new List<double>(corner_radii);


            // The union box of all items gives the overall extent; bb_plane derives a plane from
            // it, and fwd and bkwd map between that plane and world XY.
            var bb_main = ID_Tools_Library.ID_Tools_Class.bb_union(geos);

            var pl1 = ID_Tools_Library.ID_Tools_Class.bb_plane(bb_main, 0.01);
            var fwd = Transform.PlaneToPlane(pl1, Plane.WorldXY);
            var bkwd = Transform.PlaneToPlane(Plane.WorldXY, pl1);
            // The geometry is moved into the world XY frame and the box is recomputed, so widths,
            // heights and corner tests below are measured axis-aligned in that frame.
            ID_Tools_Library.ID_Tools_Class.TransformGeos(geos, fwd);
            bb_main = ID_Tools_Library.ID_Tools_Class.bb_union(geos);

            // Reference width and height, used for the base shape and reported in Values.
            double dif_x = bb_main.Max.X - bb_main.Min.X;
            double dif_y = bb_main.Max.Y - bb_main.Min.Y;

            // Only the first item's type is checked, so a list that starts with a curve is
            // measured as curves.
            bool isCrv = geos[0] is Curve;
            BoundingBox[] boxes;
            
            // A single Brep with one face is treated as its outline: its naked edges become the
            // curves to measure, and count switches to the edge count.
            if (!isCrv && count == 1 && geos[0] is Brep)
            {
                Brep brp = (Brep)geos[0];
                if (brp.Faces.Count == 1)
                {
                    var new_crvs = brp.DuplicateEdgeCurves(true);
                    isCrv = true;
                    boxes = ID_Tools_Library.ID_Tools_Class.bb_each(new_crvs, 0);
                    count = new_crvs.Length;
                }
                else boxes = ID_Tools_Library.ID_Tools_Class.bb_each(geos, 0);
            }
            else boxes = ID_Tools_Library.ID_Tools_Class.bb_each(geos, 0);

            // Measures existing corners: a piece of the outline whose bounding box is square and
            // sits at a corner of the overall box is taken as that corner, and its side length is
            // taken as the corner size. For non-curve references this is skipped, so kept corners
            // stay at zero and Match has no effect.
            if (isCrv)
            {
                //the geometry was either a C2 curve, arc curve, chamfered curve or C2/arc curve
                var main_pts = bb_corner_pts(bb_main);

                // lengths[k] is the measured size of corner k in bb_corner_pts order; it stays 0
                // when no piece matches.
                var lengths = new double[4];

                for (int i = 0; i < count; i++)
                {
                    var local_pts = bb_corner_pts(boxes[i]);

                    // Squared height and width of the piece's box, measured from corner 0 to
                    // corner 1 and from corner 0 to corner 3.
                    var local_dist = local_pts[0].DistanceToSquared(local_pts[1]);
                    var local_dist2 = local_pts[0].DistanceToSquared(local_pts[3]);

                    // Square test on squared lengths: a radius 2 quarter arc has a 2 by 2 box and
                    // passes, while a straight side's box has zero height or width and fails
                    // unless the side is shorter than 0.1.
                    if (Math.Abs(local_dist - local_dist2) < 0.01)
                    {
                        for (int jj = 0; jj < 4; jj++)
                        {
                            // A square piece counts for corner jj when its own corner jj lies
                            // within 0.2 of the overall box's corner jj; a piece that spans the
                            // whole box can match several corners.
                            if (ID_Tools_Library.ID_Tools_Class.IsClose(local_pts[jj], main_pts[jj], 0.2))
                            {
                                // The size is the square root of the squared height, rounded to
                                // four places; a later match for the same corner overwrites an
                                // earlier one.
                                lengths[jj] = Math.Round(Math.Sqrt(local_dist), 4);
                            }
                        }
                    }
                }
                //now we have our start values
                if (!no_match)
                {
                    // With Match given, every corner takes the measured size of the chosen corner,
                    // overriding Radii and Keeps.
                    radii = new List<double>(4)
                    {
                        lengths[match],
                        lengths[match],
                        lengths[match],
                        lengths[match]
                    };
                }
                else
                {
                    // Otherwise only kept corners take measured sizes: a 10 by 6 reference with
                    // radius 2 arcs and Keeps {true} gives corner 0 radius 2, and the others keep
                    // their Radii values.
                    for (int i = 0; i < 4; i++)
                    {
                        if (keeps[i]) radii[i] = lengths[i];
                    }
                }




                //display dimensions
                values_arr = new string[]
                {
                    dif_x.ToString("0.###"), dif_y.ToString("0.###"),
                    lengths[0].ToString("0.###"),
                    lengths[1].ToString("0.###"),
                    lengths[2].ToString("0.###"),
                    lengths[3].ToString("0.###")
                };
            }

            //Calculate the dimensions

            int crv_count = offsets.Count;
            // Each offset is added on both sides: offset 1 on a reference 10 wide gives 12, and
            // offset -1 gives 8.
            double[] xs = Array.ConvertAll(offsets.ToArray(), n => n * 2 + dif_x);

            double[] ys = Array.ConvertAll(offsets.ToArray(), n => n * 2 + dif_y);

            //start the outputs
            DataTree<Curve> base_out = new DataTree<Curve>();
            // Curves gets the base shape, Offsets the user offsets, Joined one PolyCurve per
            // offset and Points four corners per offset.
            DataTree<Curve> offset_out = new DataTree<Curve>();
            DataTree<Curve> joined_out = new DataTree<Curve>();
            DataTree<Point3d> pt_out = new DataTree<Point3d>();


            for (int i = 0; i < crv_count; i++)
            {
                // Branch {i} keeps each offset's curves and points apart in the trees.
                GH_Path pth = new GH_Path(i);


                // Corner points for this offset, built centred on the world origin in
                // bb_corner_pts order and then moved back into the reference plane.
                Point3d[] local_pt = corner_pts(xs[i], ys[i]);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(local_pt, bkwd);
                pt_out.AddRange(local_pt, pth);
                // Only the base shape's corners are labelled in the viewport.
                if (i == 0) pt_list.AddRange(local_pt);

                // flat is true when every corner radius is zero, so plain line segments are
                // enough.
                bool flat = true;
                for (int j = 0, lim = radii.Count; j < lim; j++)
                {
                    if (radii[j] != 0)
                    {
                        flat = false;
                        break;
                    }
                }

                if (flat)
                {
                    Curve[] local_rect = rectangle(xs[i], ys[i]);
                    ID_Tools_Library.ID_Tools_Class.TransformGeos(local_rect, bkwd);


                    // The base shape goes to Curves with no explicit path; a single user offset
                    // goes to Offsets the same way, while several offsets each get branch {i}.
                    if (i == 0) base_out.AddRange(local_rect);
                    else if (crv_count == 2) offset_out.AddRange(local_rect);
                    else offset_out.AddRange(local_rect, pth);
                    // The segments already run end to start in loop order, so appending them in
                    // sequence joins them into one PolyCurve.
                    PolyCurve pc = new PolyCurve();
                    for (int j = 0, lim = local_rect.Length; j < lim; j++)
                    {
                        pc.AppendSegment(local_rect[j]);
                    }
                    joined_out.Add(pc, pth);
                }
                else
                {
                    // A negative radius is made positive and enlarged by half, so -2 becomes 3;
                    // after the first pass no negatives remain, so later passes leave the list
                    // alone.
                    for (int ii = 0; ii < 4; ii++)
                    {
                        if (radii[ii] < 0) radii[ii] *= -1.5;
                    }

                    // Each corner radius grows with the offset; an array is built per corner
                    // across all offsets, and only index i is used. Radius 2 with offset 1 gives
                    // 3.
                    double[] xxs = Array.ConvertAll(offsets.ToArray(), n => n + radii[0]);
                    double[] yys = Array.ConvertAll(offsets.ToArray(), n => n + radii[1]);
                    double[] xxs2 = Array.ConvertAll(offsets.ToArray(), n => n + radii[2]);
                    double[] yys2 = Array.ConvertAll(offsets.ToArray(), n => n + radii[3]);

                    // Clamping at zero lets a large inward offset make a corner sharp: radius 2
                    // with offset -3 gives 0 rather than -1.
                    xxs = Array.ConvertAll(xxs, n => Math.Max(n, 0));
                    yys = Array.ConvertAll(yys, n => Math.Max(n, 0));
                    xxs2 = Array.ConvertAll(xxs2, n => Math.Max(n, 0));
                    yys2 = Array.ConvertAll(yys2, n => Math.Max(n, 0));


                    var local_rad = new double[] { xxs[i], yys[i], xxs2[i], yys2[i] };

                    // super_rectangle may shrink local_rad so that neighbouring corners fit along
                    // a side; only this per-offset array changes, not radii.
                    var local_rect = super_rectangle(xs[i], ys[i], ref local_rad, c_type, corner_blends);
                    ID_Tools_Library.ID_Tools_Class.TransformGeos(local_rect, bkwd);


                    if (i == 0) base_out.AddRange(local_rect);
                    else if (crv_count == 2) offset_out.AddRange(local_rect);
                    else offset_out.AddRange(local_rect, pth);

                    PolyCurve pc = new PolyCurve();
                    for (int j = 0, lim = local_rect.Length; j < lim; j++)
                    {
                        pc.AppendSegment(local_rect[j]);
                    }
                    joined_out.Add(pc, pth);
                }
            }


            // Usage text sent to the Notes output.
            string notes = "1 radii input, gives a Rectangle with C2 corners (all the same)\r\n" +
                "Multi radii input, gives rectangle with multi corner sizes\r\n" +
                "No radii input, gives a Simple Rectangle\r\n" +
                "'Blends' at 0 plus radii input, gives a chamfered rectangle\r\n" +
                "'Blends' at 1 plus radii input, gives a rectangle with arc corners\r\n" +
                "'Keep' is a list of true/false that indicates which corners should match the original values\r\n" +
                "'Match' makes all of the radii the same as the corner chosen (0-3)";

            DA.SetDataTree(0, base_out);
            DA.SetDataTree(1, offset_out);
            DA.SetDataTree(2, joined_out);
            DA.SetDataTree(3, pt_out);
            // For curve references Values holds the width, height and four measured corner sizes
            // to three decimals; otherwise it holds six null entries.
            DA.SetDataList(4, values_arr);
            DA.SetData(5, notes);
        }
        /// <summary>
        /// Corners of a box's XY extent at z = 0 in the order that defines corner indices
        /// throughout: 0 min X min Y, 1 min X max Y, 2 max X max Y, 3 max X min Y.
        /// </summary>
        public Point3d[] bb_corner_pts(BoundingBox bb)
        {

            return new Point3d[] { new Point3d(bb.Min.X, bb.Min.Y, 0), new Point3d(bb.Min.X, bb.Max.Y, 0), new Point3d(bb.Max.X, bb.Max.Y, 0), new Point3d(bb.Max.X, bb.Min.Y, 0) };
        }
        /// <summary>
        /// Gives the same corner order as bb_corner_pts for a rectangle x wide and y high, centred
        /// on the origin.
        /// </summary>
        private Point3d[] corner_pts(double x, double y)
        {
            x *= 0.5;
            y *= 0.5;

            return new Point3d[] { new Point3d(-x, -y, 0), new Point3d(-x, y, 0), new Point3d(x, y, 0), new Point3d(x, -y, 0) };
        }
        /// <summary>
        /// Four lines for a rectangle x wide and y high, centred on the origin, running from corner
        /// 0 to 1 to 2 to 3 and back, so each segment starts where the last ends.
        /// </summary>
        public Curve[] rectangle(double x, double y)
        {
            x *= 0.5;
            y *= 0.5;
            Point3d[] pts = {
    new Point3d(-x, -y, 0),
    new Point3d(-x,  y, 0),
    new Point3d( x,  y, 0),
    new Point3d( x, -y, 0)
};

            Curve[] crvs = {
    new LineCurve(pts[0], pts[1]),
    new LineCurve(pts[1], pts[2]),
    new LineCurve(pts[2], pts[3]),
    new LineCurve(pts[3], pts[0])
};

            return crvs;


        }
        /// <summary>
        /// Builds one corner piece in a local frame where the corner sits at the origin and its
        /// sides lie along +X and +Y, then applies transform to the curve and to the points
        /// returned in pt_list. x_limit and y_limit pull the X-side end and the Y-side end toward
        /// the origin.
        /// </summary>
        public static Curve corner(double radius, Transform transform, out Point3d[] pt_list, corner_type c_type = corner_type.Blend, double blend = 0.72, int ptnum = 4, int degree = 6, double x_limit = 0, double y_limit = 0)
        {
            //returns a single corner curve at the correct location according to the radius
            //the points are returned through the pt_list array
            if (c_type == corner_type.Arc)
            {
                Point3d[] pt = {
        new Point3d(radius - x_limit, 0, 0),
        new Point3d(0, radius - y_limit, 0)
    };
                // The arc starts on the X side heading in -X and ends on the Y side; with no
                // limits it is a quarter circle of the given radius centred at (radius, radius).
                ArcCurve crv = new ArcCurve(new Arc(pt[0], -Vector3d.XAxis, pt[1]));

                ID_Tools_Library.ID_Tools_Class.TransformGeos(pt, transform);
                crv.Transform(transform);

                pt_list = pt;

                return crv;
            }
            else if (c_type == corner_type.Chamfer)
            {
                Point3d[] pt = {
        new Point3d(radius - x_limit, 0, 0),
        new Point3d(0, radius - y_limit, 0)
    };
                // The chamfer is a straight line between the same two end points the arc uses.
                LineCurve crv = new LineCurve(new Point3d(radius - x_limit, 0, 0), new Point3d(0, radius - y_limit, 0));

                ID_Tools_Library.ID_Tools_Class.TransformGeos(pt, transform);
                crv.Transform(transform);

                pt_list = pt;
                return crv;
            }
            else
            {
                // The blend lays ptnum control points on each side, covering radius * blend in
                // total: radius 4, blend 0.72 and ptnum 4 give X values 4, 3.04, 2.08 and 1.12.
                double increment = (radius * blend) / (ptnum - 1);
                Point3d[] pt = new Point3d[ptnum * 2];
                double[] vals = new double[ptnum];
                for (int i = 0; i < ptnum; i++)
                {
                    vals[i] = radius - (i * increment);
                }
                for (int i = 0; i < ptnum; i++)
                {

                    pt[i] = new Point3d(vals[i], 0, 0);
                    // The Y side mirrors the X side in reverse order, so the points run from
                    // (radius, 0) in toward the corner and back out to (0, radius).
                    pt[i + ptnum] = new Point3d(0, vals[ptnum - i - 1], 0);
                }


                // Only the outermost points move, where the corner meets its neighbours.
                pt[0].X -= x_limit; //remove overlap
                pt[ptnum * 2 - 1].Y -= y_limit; //remove overlap

                ID_Tools_Library.ID_Tools_Class.TransformGeos(pt, transform);
                pt_list = pt;

                // The first and last two control points lie on the straight sides, so the curve
                // starts and ends tangent to them.
                return Curve.CreateControlPointCurve(pt, degree);



            }
        }
        /// <summary>
        /// Builds the closed outline of a rectangle x wide and y high, centred on the origin, with
        /// corner sizes rads in corner order. Arc and Chamfer corners become separate arcs or lines
        /// with straight sides between them; Blend corners become splines through control points
        /// that side_vals places along each side. The Arc/Chamfer clamps write into rads; the Blend
        /// path shifts rads and restores its order before returning.
        /// </summary>
        public Curve[] super_rectangle(double x, double y, ref double[] rads, corner_type ctype, double[] blds, int degree = 6)
        {
            x *= 0.5;
            // At most eight pieces are needed, four corners and four sides; the array is trimmed
            // to the number used.
            Curve[] crv_list = new Curve[8];

            y *= 0.5;

            if (ctype == corner_type.Arc || ctype == corner_type.Chamfer)
            {
                // Original radii, used to tell equal neighbours apart from unequal ones after
                // earlier clamps have changed rads.
                double[] store_rads = { rads[0], rads[1], rads[2], rads[3] };

                // Left side, y * 2 long, is shared by corners 0 and 1. If they overrun it, equal
                // radii both become half the side, giving a half-round end; otherwise corner 1
                // takes what corner 0 leaves. Height 6 with radii 4 and 4 gives 3 and 3; radii 5
                // and 2 give 5 and 1.
                if (rads[0] + rads[1] >= y * 2)
                {
                    if (store_rads[0] == store_rads[1])
                    {
                        rads[1] = y;
                        rads[0] = y;
                    }
                    else
                    {
                        rads[1] = y * 2 - rads[0];
                    }
                }
                // Bottom side, shared by corners 0 and 3: equal radii larger than half the side
                // both drop to half; otherwise corner 3 takes what corner 0 leaves.
                if (rads[0] + rads[3] >= x * 2)
                {
                    if (store_rads[0] == store_rads[3])
                        if (x < rads[0])
                        {
                            rads[0] = x;
                            rads[3] = x;
                        }
                        else
                        {
                            rads[3] = x * 2 - rads[0];
                        }
                    else
                    {
                        rads[3] = x * 2 - rads[0];
                    }
                }
                // Top side, shared by corners 1 and 2, using corner 1's radius as it stands after
                // the left-side clamp.
                if (rads[1] + rads[2] >= x * 2)
                {
                    if (store_rads[1] == store_rads[2])
                        if (x < rads[1])
                        {
                            rads[1] = x;
                            rads[2] = x;
                        }
                        else
                        {
                            rads[2] = x * 2 - rads[1];
                        }
                    else
                    {
                        rads[2] = x * 2 - rads[1];
                    }
                }
                // Right side, shared by corners 2 and 3; here corner 2 gives way, and corner 3
                // keeps its size unless both were equal and larger than half the side.
                if (rads[2] + rads[3] >= y * 2)
                {
                    if (store_rads[2] == store_rads[3])
                        if (y < rads[3])
                        {
                            rads[3] = y;
                            rads[2] = y;
                        }
                        else
                        {
                            rads[2] = y * 2 - rads[3];
                        }
                    else if (rads[2] > y * 2 - rads[3])
                    {
                        rads[2] = y * 2 - rads[3];
                    }
                }
                int cnt = 0;

                // A side whose two corners use its whole length gets no straight segment, so the
                // neighbouring corner pieces meet directly.
                bool l = (rads[0] + rads[1] >= y * 2);
                bool t = (rads[1] + rads[2] >= x * 2);
                bool r = (rads[2] + rads[3] >= y * 2);
                bool b = (rads[3] + rads[0] >= x * 2);

                // Pieces go round from corner 0, up the left side, across the top, down the right
                // side and back along the bottom, each ending where the next starts; a zero radius
                // leaves a sharp corner with no piece.
                if (rads[0] != 0)
                {
                    if (ctype == corner_type.Arc)
                    {
                        crv_list[cnt++] = new ArcCurve(new Arc(new Point3d(-x + rads[0], -y, 0), new Vector3d(-1, 0, 0), new Point3d(-x, -y + rads[0], 0)));
                    }
                    else
                    {
                        crv_list[cnt++] = new LineCurve(new Point3d(-x + rads[0], -y, 0), new Point3d(-x, -y + rads[0], 0));
                    }
                }
                if (!l) crv_list[cnt++] = new LineCurve(new Point3d(-x, -y + rads[0], 0), new Point3d(-x, y - rads[1], 0));

                if (rads[1] != 0)
                {
                    if (ctype == corner_type.Arc)
                    {
                        crv_list[cnt++] = new ArcCurve(new Arc(new Point3d(-x, +y - rads[1], 0), new Vector3d(0, 1, 0), new Point3d(-x + rads[1], +y, 0)));
                    }
                    else crv_list[cnt++] = new LineCurve(new Point3d(-x, y - rads[1], 0), new Point3d(-x + rads[1], y, 0));
                }
                if (!t) crv_list[cnt++] = new LineCurve(new Point3d(-x + rads[1], y, 0), new Point3d(x - rads[2], y, 0));

                if (rads[2] != 0)
                {
                    if (ctype == corner_type.Arc)
                    {
                        crv_list[cnt++] = new ArcCurve(new Arc(new Point3d(x - rads[2], y, 0), new Vector3d(1, 0, 0), new Point3d(x, y - rads[2], 0)));
                    }
                    else crv_list[cnt++] = new LineCurve(new Point3d(x - rads[2], y, 0), new Point3d(x, y - rads[2], 0));
                }
                if (!r) crv_list[cnt++] = new LineCurve(new Point3d(x, y - rads[2], 0), new Point3d(x, -y + rads[3], 0));

                if (rads[3] != 0)
                {
                    if (ctype == corner_type.Arc)
                    {
                        crv_list[cnt++] = new ArcCurve(new Arc(new Point3d(x, -y + rads[3], 0), new Vector3d(0, -1, 0), new Point3d(x - rads[3], -y, 0)));
                    }
                    else crv_list[cnt++] = new LineCurve(new Point3d(x, -y + rads[3], 0), new Point3d(x - rads[3], -y, 0));
                }

                if (!b) crv_list[cnt++] = new LineCurve(new Point3d(x - rads[3], -y, 0), new Point3d(-x + rads[0], -y, 0));

                Array.Resize(ref crv_list, cnt);
                return crv_list;
            }

            // Blend path. types[k] records how the two corner blends on side k relate, as set by
            // side_vals: 0 heavy overlap, 1 partial overlap, 2 touching, 3 a straight stretch
            // between them.
            int[] types = { 3, 3, 3, 3 };
            // Side k lies between corners k - 1 and k: the values of the first call go on the
            // bottom edge between corners 3 and 0, the second on the left edge, the third on the
            // top edge and the fourth on the right edge, as the loop below places them.
            double[] left = side_vals(-x, rads[3], rads[0], blds[3], blds[0], out types[0]);
            double[] top = side_vals(y, rads[0], rads[1], blds[0], blds[1], out types[1]);
            double[] right = side_vals(x, rads[1], rads[2], blds[1], blds[2], out types[2]);
            double[] bottom = side_vals(-y, rads[2], rads[3], blds[2], blds[3], out types[3]);

            // Eight points per side, with side k at indices 8k to 8k + 7; points 4 to 7 of one
            // side and 0 to 3 of the next surround the corner between them.
            Point3d[] pts = new Point3d[4 * 8];

            for (int i = 0; i < 8; i++)
            {
                pts[i] = new Point3d(left[i], -y, 0);
                pts[i + 8] = new Point3d(-x, top[i], 0);
                pts[i + 16] = new Point3d(right[i], y, 0);
                pts[i + 24] = new Point3d(x, bottom[i], 0);
            }




            // When every side overlaps (type 0 or 1) no straight stretch exists, so the whole
            // outline becomes one closed spline, as for a pill or circle.
            if (types[0] < 2 && types[1] < 2 && types[2] < 2 && types[3] < 2)
            {
                int[] n_types = new int[4];

                // A type 0 side contributes its first three values and a type 1 side its first
                // five, the ones side_vals keeps.
                n_types[0] = types[0] == 1 ? 5 : 3;
                n_types[1] = types[1] == 1 ? 5 : 3;
                n_types[2] = types[2] == 1 ? 5 : 3;
                n_types[3] = types[3] == 1 ? 5 : 3;

                int control_length = n_types[0] + n_types[1] + n_types[2] + n_types[3];
                // One extra slot repeats the first point at the end so the control polygon closes.
                Point3d[] control_pt_list = new Point3d[control_length + 1];

                int cnt;
                // The loop starts at the middle value of the bottom side, pts[1] of three or
                // pts[2] of five, and the earlier bottom points go at the end so the polygon wraps
                // round.
                if (n_types[0] == 3)
                {
                    control_pt_list[0] = pts[1];
                    control_pt_list[control_length] = pts[1];
                    control_pt_list[1] = pts[2];
                    control_pt_list[control_length - 1] = pts[0];
                    cnt = 2;
                }
                else
                {
                    control_pt_list[0] = pts[2];
                    control_pt_list[control_length] = pts[2];
                    control_pt_list[1] = pts[3];
                    control_pt_list[2] = pts[4];
                    control_pt_list[control_length - 1] = pts[1];
                    control_pt_list[control_length - 2] = pts[0];
                    cnt = 3;
                }



                for (int i = 1; i < 4; i++)
                {
                    Array.Copy(pts, i * 8, control_pt_list, cnt, n_types[i]);
                    cnt += n_types[i];
                }

                Curve crv1 = Curve.CreateControlPointCurve(control_pt_list, degree);
                // The seam is moved to the curve point nearest the first control point, so the
                // curve starts mid-bottom.
                crv1.ClosestPoint(control_pt_list[0], out double close_t);
                crv1.ChangeClosedCurveSeam(close_t);
                return new Curve[] { crv1 };
            }

            // A mixed case must start at a side of type 2 or 3. If the bottom side overlaps, the
            // right, then the top, then the left side is chosen; the all-overlap case has already
            // returned, so one of them qualifies.
            int astart = 0, starttype = 0;
            if (types[0] < 2)
            {
                astart = 24;
                starttype = 3;

                if (types[3] < 2)
                {
                    astart = 16;
                    starttype = 2;

                    if (types[2] < 2)
                    {
                        astart = 8;
                        starttype = 1;
                    }
                }
            }

            // pts, rads and types are shifted by the same number of sides (astart is eight times
            // starttype), so index 0 refers to the chosen start side and the corner after it.
            ID_Tools_Library.ID_Tools_Class.CircularShift(pts, astart);
            ID_Tools_Library.ID_Tools_Class.CircularShift(rads, starttype);
            ID_Tools_Library.ID_Tools_Class.CircularShift(types, starttype);


            // done has one slot per corner and side in loop order: done[2k] is corner k and
            // done[2k + 1] the side after it, so pieces already spanned by a spline are not built
            // twice.
            bool[] done = new bool[8];
            int cnt2 = 0;

            for (int ij = 0; ij < 4; ij++)
            {
                int ii = ij * 2;
                // A zero corner gets no piece; the straight sides meet at the sharp corner.
                if (!done[ii] && rads[ij] == 0)
                {
                    done[ii] = true;
                }
                else if (!done[ii] && types[ij] > 1)
                {
                    // The side after this corner also has room, so the corner is a single
                    // eight-point blend from the last four points of this side to the first four
                    // points of the next.
                    if (types[(ij + 1) % 4] > 1)
                    {
                        Point3d[] control_pts = new Point3d[8];
                        Array.Copy(pts, 4, control_pts, 0, 8);
                        crv_list[cnt2++] = Curve.CreateControlPointCurve(control_pts, degree);
                        done[ii] = true;
                    }
                    else if (types[(ij + 2) % 4] > 1)
                    {
                        // The next side overlaps, so one spline runs through it to the side after.
                        // N is 5 for a type 1 side and 3 for type 0, matching the values side_vals
                        // keeps.
                        int N = types[(ij + 1) % 4] > 0 ? 5 : 3;
                        Point3d[] control_pts = new Point3d[8 + N];
                        Array.Copy(pts, 4, control_pts, 0, 4 + N);
                        Array.Copy(pts, 16, control_pts, 4 + N, 4);
                        crv_list[cnt2++] = Curve.CreateControlPointCurve(control_pts, degree);
                        // Marks this corner, the overlapped side and the next corner as done,
                        // wrapping index 8 round to 0.
                        if (ij == 0)
                        {
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                        }
                        else if (ij == 1)
                        {
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                        }
                        else if (ij == 2)
                        {
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                        }
                        else
                        {
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                        }
                    }
                    else if (types[(ij + 3) % 4] > 1)
                    {
                        // Two overlapping sides in a row: the spline spans three corners and both
                        // sides, and ends on the first four points of the third side.
                        int N = types[(ij + 1) % 4] > 0 ? 5 : 3;
                        int O = types[(ij + 2) % 4] > 0 ? 5 : 3;
                        Point3d[] control_pts = new Point3d[8 + N + O];
                        Array.Copy(pts, 4, control_pts, 0, 4 + N);
                        Array.Copy(pts, 16, control_pts, 4 + N, O);
                        Array.Copy(pts, 24, control_pts, 4 + N + O, 4);
                        crv_list[cnt2++] = NurbsCurve.Create(false, degree, control_pts);
                        if (ij == 0)
                        {
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                        }
                        else if (ij == 1)
                        {
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                        }
                        else if (ij == 2)
                        {
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                        }
                        else
                        {
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                        }
                    }
                    else
                    {
                        // The three following sides all overlap, so one spline runs round to the
                        // far end of this same side, which is left for its straight segment.
                        int N = types[(ij + 1) % 4] > 0 ? 5 : 3;
                        int O = types[(ij + 2) % 4] > 0 ? 5 : 3;
                        int P = types[(ij + 3) % 4] > 0 ? 5 : 3;
                        Point3d[] control_pts = new Point3d[8 + N + O + P];
                        Array.Copy(pts, 4, control_pts, 0, 4 + N);
                        Array.Copy(pts, 16, control_pts, 4 + N, O);
                        Array.Copy(pts, 24, control_pts, 4 + N + O, P);
                        Array.Copy(pts, 0, control_pts, 4 + N + O + P, 4);
                        crv_list[cnt2++] = Curve.CreateControlPointCurve(control_pts, degree);
                        if (ij == 0)
                        {
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                        }
                        else if (ij == 1)
                        {
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                        }
                        else if (ij == 2)
                        {
                            done[4] = true;
                            done[5] = true;
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                        }
                        else
                        {
                            done[6] = true;
                            done[7] = true;
                            done[0] = true;
                            done[1] = true;
                            done[2] = true;
                            done[3] = true;
                            done[4] = true;
                        }
                    }
                }


                // Brings the next side's block to index 0, so pts[3] and pts[4] are the inner ends
                // of its straight stretch when it has one.
                ID_Tools_Library.ID_Tools_Class.CircularShift(pts, 8);

                // A type 3 side that no spline spans gets a straight segment between its two
                // corner blends; a type 2 side gets none because its blends meet.
                if (!done[ii + 1] && types[(ij + 1) % 4] == 3)
                {
                    crv_list[cnt2++] = new LineCurve(pts[3], pts[4]);
                }
            }

            Array.Resize(ref crv_list, cnt2);

            // Shifts rads back so the caller's array keeps corner order 0 to 3.
            ID_Tools_Library.ID_Tools_Class.CircularShift(rads, -starttype);
            return crv_list;
        }
        /// <summary>
        /// Returns eight coordinates along one side of half-length |diff|, centred on zero, with
        /// four blend control values at radA's end and four at radB's end. The returned values run
        /// from radA's corner toward radB's corner. type_num records how the two blends overlap,
        /// and in overlap cases only the leading values are meaningful.
        /// </summary>
        public static double[] side_vals(double diff, double radA, double radB, double blendA, double blendB, out int type_num)
        {
            // A negative diff means the side runs toward negative coordinates: the ends' radii and
            // blends are swapped so the sums below work with a positive half-length, and the kept
            // values are reversed before returning.
            bool swap = diff < 0;
            if (swap)
            {
                diff *= -1;
                ID_Tools_Library.ID_Tools_Class.Swap(ref radA, ref radB);
                ID_Tools_Library.ID_Tools_Class.Swap(ref blendA, ref blendB);
            }



            // Spacing of each end's control values is a third of radius times blend; radius 2 and
            // blend 0.72 give about 0.48.
            double delta_Aa = radA * 0.3333 * blendA;
            double delta_Bb = radB * 0.3333 * blendB;

            double[] vals = new double[8];

            // vals[3] is where corner A's blend starts, radA in from the -diff end; vals[2] to
            // vals[0] step back toward that end.
            vals[3] = radA - diff;

            vals[2] = vals[3] - delta_Aa;
            vals[1] = vals[2] - delta_Aa;
            vals[0] = vals[1] - delta_Aa;

            // vals[4] is where corner B's blend starts, radB in from the +diff end, and vals[5] to
            // vals[7] step on toward it. Half-length 5, radii 2 and 2, blend 0.72 give -4.44,
            // -3.96, -3.48, -3, 3, 3.48, 3.96, 4.44: type 3, with a straight stretch from -3 to 3.
            vals[4] = diff - radB;

            vals[5] = vals[4] + delta_Bb;
            vals[6] = vals[5] + delta_Bb;
            vals[7] = vals[6] + delta_Bb;

            type_num = 3;

            // Corner A's share of the side; a merged middle value is placed at this fraction
            // between the outer values still kept.
            double mid_val2 = radA / (radA + radB);

            // Heavy overlap keeps three values: the outer two and a merged middle. Half-length 2,
            // radii 4 and 4, blend 0.72 give vals[1] about 0.08 against vals[6] about -0.08, so
            // the result starts -0.88, 0, 0.88.
            if (vals[1] > vals[6])
            {
                double new_mid_val2 = (vals[7] - vals[0]) * mid_val2 + vals[0];
                type_num = 0;

                vals[1] = new_mid_val2;
                vals[2] = vals[7];

                if (swap) ID_Tools_Library.ID_Tools_Class.Reverse(vals, 0, 2);
            }
            else if (vals[2] > vals[5])
            {
                // Partial overlap keeps five values: the two outer pairs and a merged middle.
                double new_mid_val2 = (vals[6] - vals[1]) * mid_val2 + vals[1];
                type_num = 1;

                vals[2] = new_mid_val2;
                vals[3] = vals[6];
                vals[4] = vals[7];

                if (swap) ID_Tools_Library.ID_Tools_Class.Reverse(vals, 0, 4);
            }
            else if (vals[3] > vals[4])
            {
                // The two blend starts cross slightly; all eight values stay, and the middle two
                // merge into one point.
                double new_mid_val2 = (vals[5] - vals[2]) * mid_val2 + vals[2];

                type_num = 2;

                vals[3] = new_mid_val2;
                vals[4] = new_mid_val2;

                if (swap) ID_Tools_Library.ID_Tools_Class.Reverse(vals, 0, 7);
            }
            else
            {
                // No overlap: the side keeps a straight stretch between vals[3] and vals[4].
                if (swap) ID_Tools_Library.ID_Tools_Class.Reverse(vals, 0, 7);
            }

            // A zero radius at one end and a radius equal to the whole side at the other counts as
            // touching, so no straight segment is drawn for that side.
            if (radA == 0 && radB == (diff * 2) || radA == (diff * 2) && radB == 0)
            {
                type_num = 2;
            }

            return vals;
        }

        /// <summary>
        /// Draws the index of each base corner at its point, the same index that Keeps and Match
        /// refer to.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            // The camera frame gives a plane facing the view; moving only its origin to each point
            // keeps every label readable.
            args.Viewport.GetCameraFrame(out Plane pl);

            for (int i = 0; i < pt_list.Count; i++)
            {
                pl.Origin = pt_list[i];
                using Text3d text = new Text3d($"{i}", pl, text_size);
                args.Display.Draw3dText(text, System.Drawing.Color.White);
            }
        }

        protected override System.Drawing.Bitmap Icon => ID_Tools.Properties.Resources.Re_Rectangle;
        public override Guid ComponentGuid => new Guid("6281A492-880A-4FEB-80F8-D9AAA33A65F1");
    }
}
