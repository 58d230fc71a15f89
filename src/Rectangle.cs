/*
 * Builds a rectangle centred on the origin whose corners are rounded with arcs, cut with chamfers,
 * or blended with smooth control-point curves; the style comes from a right-click menu index saved
 * with the document. SolveInstance reads the size, per-corner radii and blend factors, limits the
 * radii, then either joins arcs or chamfer lines with straight sides, or asks side_vals for
 * control-point positions along each side and strings them into smooth curves, merging corners
 * whose regions overlap. It leaves corner points and formatted radii in fields that
 * DrawViewportWires reads afterwards to label each corner in the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;
using Rhino.DocObjects;
using Rhino.Display;

using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{
    public class Rectangle : GH_Component   // change the base if this is a dynamic component
    {
        /// <summary>
        /// Construction method chosen from the menu index: Arc for index 1, Chamfer for 2, and
        /// Blend for both 0 and 3.
        /// </summary>
        public enum corner_type : int
        {
            Arc,
            Blend,
            Chamfer,
        }

        /// <summary>
        /// Menu index for the corner style, saved under the key "s"; index 3 also scales radii by
        /// 1.5 and forces blends to 0.72 before building blended corners.
        /// </summary>
        int shape = 0;
        readonly string[] labels =              // add labels for any new shapes, also the order here needs to match the GH editor
        {
            "C2 Corners",
            "Arc Corners",
            "Chamfered Corners",
            "C2 Arc Corners",
        };


        /// <summary>
        /// Corner points and radius labels from the latest solve, read by DrawViewportWires; both
        /// are reset at the start of each solve, so a zero-size rectangle draws empty labels at the
        /// origin.
        /// </summary>
        Point3d[] pt_list = new Point3d[4];
        string[] radii_text = new string[4];


        public Rectangle() : base("Rectangle", "Rectangle", "Description", "Design", "2D Shapes")
        {
        }
        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Rectangle Help</h1>" +
                    "<p>Creates a rectangle with customizable dimensions and corner styles. " +
                    "You can choose between sharp corners, chamfered edges, or various types of rounded (Arc) and blended corners.</p>" +
                    "<p>Key features include:</p>" +
                    "<ul>" +
                    "<li><b>Individual Corner Control:</b> Set unique radii or blend values for each of the four corners.</li>" +
                    "<li><b>Corner Types:</b> Switch between C2 Corners, Arc Corners, Chamfered Corners, and C2 Arc Corners via the component menu.</li>" +
                    "<li><b>Geometry Outputs:</b> Provides the joined curve, individual segments, and corner points for further analysis.</li>" +
                    "</ul>" +
                    "</body></html>";
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("X", "x", "The X Dimension", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Y", "y", "The Y Dimension", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Radii", "radii", "You can add multiple dimensions for multiple radii", GH_ParamAccess.list);
            pManager.AddNumberParameter("Blends", "blends", "Control how much the corners blend into the sides", GH_ParamAccess.list);

            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "The rectangle as separate curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Joined", "joined", "The rectangle as joined curves", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "points", "The corner points", GH_ParamAccess.list);
            // The notes output is set before the zero-size check, so it appears even when no
            // geometry is produced.
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
            pManager.HideParameter(1);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            for (int i = 0; i < labels.Length; i++)
            {
                // A per-iteration copy, so each menu handler keeps its own index rather than the
                // shared loop variable.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Choosing the current style is ignored, so no undo step or recompute happens.
                    if (shape == idx) return;
                    RecordUndoEvent("Corner Type Change");
                    shape = idx;
                    ExpireSolution(true);
                }, true, shape == idx);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("s", shape);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // If the key is missing, shape keeps its current value.
            reader.TryGetInt32("s", ref shape);
            return base.Read(reader);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string note = "No radii input, gives a Simple Rectangle\r\n" +
                "\t\t1 radii input, gives a Rectangle with C2 corners (all the same)\r\n" +
                "\t\tMulti radii input, gives rectangle with multi corner sizes";
            DA.SetData(3, note);

            double x = 10.0;
            double y = 10.0;
            List<double> radii = new List<double>();
            List<double> blends = new List<double>();

            DA.GetData(0, ref x);
            DA.GetData(1, ref y);

            // With no radii every corner is sharp; with no blends each corner uses 0.72.
            if (!DA.GetDataList(2, radii))
            {
                radii = new List<double> { 0, 0, 0, 0 };
            }

            if (!DA.GetDataList(3, blends))
            {
                blends = new List<double> { 0.72, 0.72, 0.72, 0.72 };
            }

            pt_list = new Point3d[4];
            radii_text = new string[] { "", "", "", "" };

            // A zero width or height returns before any curves or points are output.
            if (x == 0 || y == 0)
                return;

            // Passed as the degree of the control-point curves below, not as a point count.
            int points_per_curve = 6;

            PolyCurve pcurve = new PolyCurve();

            // The library helper's results are read below as indices 0 to 3, in the corner order
            // of cpts.
            double[] radii_vals = ID_Tools_Class.corner_vals(radii);
            double[] blend_vals = ID_Tools_Class.corner_vals(blends);

            corner_type c_type = corner_type.Blend;

            if (shape == 1)
                c_type = corner_type.Arc;
            else if (shape == 2)
                c_type = corner_type.Chamfer;
            else if (shape == 3)
                for (int ptr = 0; ptr < 4; ++ptr)
                {
                    radii_vals[ptr] *= 1.5;
                    blend_vals[ptr] = 0.72;
                }



            // Each radius is capped at the smaller full dimension, before halving: with X 10 and Y
            // 6, a radius of 8 becomes 6. The arc and chamfer branch trims further where
            // neighbouring corners collide.
            double smaller = x > y ? y : x;
            for (int ptr = 0; ptr < 4; ++ptr)
            {
                if (radii_vals[ptr] > smaller)
                    radii_vals[ptr] = smaller;
            }

            // From here x and y are half-sizes; corner 0 is bottom-left and the order runs
            // clockwise to bottom-right.
            x *= 0.5;
            y *= 0.5;

            Point3d[] cpts = new Point3d[]
            {
                new Point3d( -x, -y, 0),
                new Point3d( -x, y, 0),
                new Point3d( x, y, 0),
                new Point3d( x, -y, 0),
            };
            DA.SetDataList(2, cpts);
            for (int idx = 0; idx < 4; idx++)
                pt_list[idx] = cpts[idx];

            // Room for up to four corner pieces and four straight sides, trimmed later to the
            // number actually built.
            Curve[] crvs = new Curve[8];
            if (c_type == corner_type.Arc || c_type == corner_type.Chamfer)
            {
                // Keeping a copy for later
                double[] old_rads = new double[] { radii_vals[0], radii_vals[1], radii_vals[2], radii_vals[3] };

                // Don't overlap
                if (radii_vals[0] + radii_vals[1] >= y * 2)
                {
                    // Left side, corners 0 and 1, length 2y: equal original radii are both cut to
                    // y, otherwise corner 1 gets what corner 0 leaves. old_rads keeps pre-trim
                    // values because earlier steps change radii_vals before later sides are
                    // compared.
                    if (old_rads[0] == old_rads[1])
                    {
                        radii_vals[1] = y;
                        radii_vals[0] = y;
                    }
                    else
                        radii_vals[1] = y * 2 - radii_vals[0];
                }

                // Bottom side between corners 0 and 3, length 2x: equal radii end at x, otherwise
                // corner 3 takes the remainder.
                bool b_done = radii_vals[0] + radii_vals[3] >= x * 2;
                if (b_done)
                {
                    if (old_rads[0] == old_rads[3])
                    {
                        if (x < radii_vals[0])
                        {
                            radii_vals[0] = x;
                            radii_vals[3] = x;
                        }
                        else
                            radii_vals[3] = x * 2 - radii_vals[0];
                    }
                    else
                        radii_vals[3] = x * 2 - radii_vals[0];
                }


                // Top side between corners 1 and 2, length 2x, trimmed by the same rule.
                bool r_done = radii_vals[1] + radii_vals[2] >= x * 2;
                if (r_done)
                {
                    if (old_rads[1] == old_rads[2])
                    {
                        if (x < radii_vals[1])
                        {
                            radii_vals[1] = x;
                            radii_vals[2] = x;
                        }
                        else
                            radii_vals[2] = x * 2 - radii_vals[1];
                    }
                    else
                        radii_vals[2] = x * 2 - radii_vals[1];
                }

                // Right side between corners 2 and 3, length 2y: corner 3 keeps its value and
                // corner 2 is cut to the remainder when needed.
                bool t_done = radii_vals[2] + radii_vals[3] >= y * 2;
                if (t_done)
                {
                    if (old_rads[2] == old_rads[3])
                    {
                        if (y < radii_vals[3])
                        {
                            radii_vals[3] = y;
                            radii_vals[2] = y;
                        }
                        else
                            radii_vals[2] = y * 2 - radii_vals[3];
                    }
                    else if (radii_vals[2] > y * 2 - radii_vals[3])
                        radii_vals[2] = y * 2 - radii_vals[3];
                }

                // Recomputed from the trimmed radii, each flag is true when its side's two corners
                // use the whole side, so that side gets no straight line. X 10, Y 6, radii 4: left
                // and right trim to 3 each, dropping both vertical lines, while top and bottom
                // keep lines of length 4.
                b_done = radii_vals[0] + radii_vals[1] >= y * 2;
                r_done = radii_vals[1] + radii_vals[2] >= x * 2;
                t_done = radii_vals[2] + radii_vals[3] >= y * 2;
                bool l_done = radii_vals[3] + radii_vals[0] >= x * 2;

                int counter = 0;

                // Segments are added clockwise from corner 0: corner, left side, corner 1, top,
                // corner 2, right, corner 3, bottom, each starting where the last ended, so the
                // polycurve closes. A zero radius adds no corner piece and the sides meet at the
                // sharp corner.
                if (radii_vals[0] != 0)
                {
                    // This Arc constructor takes a start point, the tangent at that start and an
                    // end point; starting on the bottom edge heading -X gives a quarter circle
                    // tangent to both sides.
                    if (c_type == corner_type.Arc)
                        crvs[counter++] = new ArcCurve(new Arc(new Point3d(-x + radii_vals[0], -y, 0), new Vector3d(-1, 0, 0), new Point3d(-x, -y + radii_vals[0], 0)));
                    else
                        crvs[counter++] = new LineCurve(new Point3d(-x + radii_vals[0], -y, 0), new Point3d(-x, -y + radii_vals[0], 0));
                }

                if (!b_done)
                    crvs[counter++] = new LineCurve(new Point3d(-x, -y + radii_vals[0], 0), new Point3d(-x, y - radii_vals[1], 0));

                if (radii_vals[1] != 0)
                {
                    if (c_type == corner_type.Arc)
                        crvs[counter++] = new ArcCurve(new Arc(new Point3d(-x, y - radii_vals[1], 0), new Vector3d(0, 1, 0), new Point3d(-x + radii_vals[1], y, 0)));
                    else
                        crvs[counter++] = new LineCurve(new Point3d(-x, y - radii_vals[1], 0), new Point3d(-x + radii_vals[1], y, 0));
                }

                if (!r_done)
                    crvs[counter++] = new LineCurve(new Point3d(-x + radii_vals[1], y, 0), new Point3d(x - radii_vals[2], y, 0));

                if (radii_vals[2] != 0)
                {
                    if (c_type == corner_type.Arc)
                        crvs[counter++] = new ArcCurve(new Arc(new Point3d(x - radii_vals[2], y, 0), new Vector3d(1, 0, 0), new Point3d(x, y - radii_vals[2], 0)));
                    else
                        crvs[counter++] = new LineCurve(new Point3d(x - radii_vals[2], y, 0), new Point3d(x, y - radii_vals[2], 0));
                }

                if (!t_done)
                    crvs[counter++] = new LineCurve(new Point3d(x, y - radii_vals[2], 0), new Point3d(x, -y + radii_vals[3], 0));

                if (radii_vals[3] != 0)
                {
                    if (c_type == corner_type.Arc)
                        crvs[counter++] = new ArcCurve(new Arc(new Point3d(x, -y + radii_vals[3], 0), new Vector3d(0, -1, 0), new Point3d(x - radii_vals[3], -y, 0)));
                    else
                        crvs[counter++] = new LineCurve(new Point3d(x, -y + radii_vals[3], 0), new Point3d(x - radii_vals[3], -y, 0));
                }

                if (!l_done)
                    crvs[counter++] = new LineCurve(new Point3d(x - radii_vals[3], -y, 0), new Point3d(-x + radii_vals[0], -y, 0));

                // Drops the unused slots so the outputs hold only built segments.
                Array.Resize(ref crvs, counter);
                for (int idx = 0; idx < counter; idx++)
                    pcurve.AppendSegment(crvs[idx]);

                DA.SetDataList(0, crvs);
                DA.SetData(1, pcurve);
                // Labels keep up to three decimals; a tiny negative radius formats as "-0" and is
                // shown as "0".
                radii_text = new string[] { radii_vals[0].ToString("0.###"), radii_vals[1].ToString("0.###"), radii_vals[2].ToString("0.###"), radii_vals[3].ToString("0.###") };
                for (int i = 0; i < 4; ++i)
                {
                    if (radii_text[i] == "-0")
                        radii_text[i] = "0";
                }
            }
            else
            {
                // Blend path: side_vals returns eight coordinates per side and a type in num_pts:
                // 0 or 1 for heavily overlapping corner regions, 2 when they just cross, 3 when a
                // straight gap remains. Negative first arguments make the bottom run right to left
                // and the right side top to bottom, so every side follows the clockwise order.
                int[] num_pts = new int[4] { 3, 3, 3, 3 };
                double[] bottom_xs = side_vals(-x, radii_vals[3], radii_vals[0], blend_vals[3], blend_vals[0], out num_pts[0]);
                double[] left_ys = side_vals(y, radii_vals[0], radii_vals[1], blend_vals[0], blend_vals[1], out num_pts[1]);
                double[] top_xs = side_vals(x, radii_vals[1], radii_vals[2], blend_vals[1], blend_vals[2], out num_pts[2]);
                double[] right_ys = side_vals(-y, radii_vals[2], radii_vals[3], blend_vals[2], blend_vals[3], out num_pts[3]);

                // Four blocks of eight points: bottom, left, top, right. A corner's eight control
                // points are the last four of one block and the first four of the next, so corner
                // 0 uses indices 4 to 11; for types 0 and 1 only the first 3 or 5 entries of a
                // block are used.
                Point3d[] curve_pts = new Point3d[8 * 4];

                for (int idx = 0; idx < 8; idx++)
                {
                    curve_pts[idx]      = new Point3d(bottom_xs[idx], -y, 0);
                    curve_pts[8 + idx]  = new Point3d(-x, left_ys[idx], 0);
                    curve_pts[16 + idx] = new Point3d(top_xs[idx],  y,  0);
                    curve_pts[24 + idx] = new Point3d(x, right_ys[idx], 0);
                }

                // When every side overlaps heavily, no separate pieces remain and the whole
                // outline becomes one closed control-point curve, with each side contributing 3
                // points for type 0 or 5 for type 1.
                if (num_pts[0] < 2 && num_pts[1] < 2 && num_pts[2] < 2 && num_pts[3] < 2)
                {
                    int[] offsets = { 0, 0, 0, 0 };
                    offsets[0] = num_pts[0] == 1 ? 5 : 3;
                    offsets[1] = num_pts[1] == 1 ? 5 : 3;
                    offsets[2] = num_pts[2] == 1 ? 5 : 3;
                    offsets[3] = num_pts[3] == 1 ? 5 : 3;

                    int total = offsets[0] + offsets[1] + offsets[2] + offsets[3];

                    Point3d[] my_pts = new Point3d[total+1];
                    int pos = 0;

                    // The bottom side's points are split so the curve starts at its middle point
                    // and the first and last control points coincide, closing it: with 3 points
                    // the order is 1, 2, other sides, 0, 1, and with 5 it is 2, 3, 4, other sides,
                    // 0, 1, 2.
                    if (offsets[0] == 3)
                    {
                        my_pts[0] = curve_pts[1];
                        my_pts[total] = curve_pts[1];
                        my_pts[1] = curve_pts[2];
                        my_pts[total-1] = curve_pts[0];
                        pos = 2;
                    }
                    else
                    {
                        my_pts[0] = curve_pts[2];
                        my_pts[total] = curve_pts[2];
                        my_pts[1] = curve_pts[3];
                        my_pts[2] = curve_pts[4];
                        my_pts[total - 1] = curve_pts[1];
                        my_pts[total - 2] = curve_pts[0];
                        pos = 3;
                    }

                    // The other three sides are copied in order after the bottom's leading points,
                    // filling exactly up to the slots kept for its trailing points.
                    for (int idx = 1; idx < 4; idx++)
                    {
                        Array.Copy(curve_pts, idx * 8, my_pts, pos, offsets[idx]);
                        pos += offsets[idx];
                    }
                    // points_per_curve is the degree here; the seam is then moved to the curve
                    // point nearest the first control point.
                    Curve cpcurve = Curve.CreateControlPointCurve(my_pts, points_per_curve);
                    cpcurve.ClosestPoint(my_pts[0], out double t);
                    cpcurve.ChangeClosedCurveSeam(t);
                    // Undoes the 1.5 scaling of C2 Arc Corners so the labels show the entered
                    // radii.
                    if (shape == 3)
                        radii_vals = Array.ConvertAll(radii_vals, n => n / 1.5);
                    radii_text = new string[] { radii_vals[0].ToString("0.###"), radii_vals[1].ToString("0.###"), radii_vals[2].ToString("0.###"), radii_vals[3].ToString("0.###") };
                    for (int i = 0; i < 4; ++i)
                    {
                        if (radii_text[i] == "-0")
                            radii_text[i] = "0";
                    }
                    crvs = new Curve[] { cpcurve };

                    DA.SetDataList(0, crvs);
                    DA.SetData(1, cpcurve);
                    return;
                }

                // Bottom left;
                int start = 0;
                int end = 0;

                // The segment loop below must start at a side that is not heavily overlapped. If
                // side 0 is, the rotation amount is chosen by checking side 3, then side 2, with
                // side 1 as the fallback, which the all-sides case above makes sufficient. Points
                // shift by eight per side so their blocks stay aligned with radii_vals and
                // num_pts.
                if (num_pts[0] < 2)
                {
                    start = 24;
                    end = 3;

                    if (num_pts[3] < 2)
                    {
                        start = 16;
                        end = 2;

                        if (num_pts[2] < 2)
                        {
                            start = 8;
                            end = 1;
                        }
                    }
                }

                ID_Tools_Class.CircularShift<Point3d>(curve_pts, start);
                ID_Tools_Class.CircularShift<double>(radii_vals, end);
                ID_Tools_Class.CircularShift<int>(num_pts, end);

                // Marks pieces already built or not needed: even slots are corners and odd slots
                // the side after each corner, so one merged curve can claim several.
                bool[] oks = new bool[8];

                int my_pos = 0;
                for (int count = 0; count < 4; ++count)
                {
                    int idx = count * 2;
                    // A zero-radius corner needs no curve; the straight lines of its sides reach
                    // the sharp corner.
                    if (!oks[idx] && radii_vals[count] == 0)
                    {
                        oks[idx] = true;
                    }
                    else if (!oks[idx] && num_pts[count] > 1)
                    {
                        // Corner count sits between side count and side count+1; when both sides
                        // keep their own points, the corner gets an eight-point curve from indices
                        // 4 to 11.
                        if (num_pts[(count + 1) % 4] > 1) // right side is a curve - join the next one as well
                        {
                            Point3d[] my_pts = new Point3d[8];
                            Array.Copy(curve_pts, 4, my_pts, 0, 8);

                            crvs[my_pos++] = Curve.CreateControlPointCurve(my_pts, points_per_curve);
                            oks[idx] = true;
                        }
                        else if (num_pts[(count + 2) % 4] > 1) // top side is a curve
                        {
                            // The next side is heavily overlapped, so this corner, that side and
                            // the following corner form one curve: 4 points from this side, the
                            // squeezed side's 5 or 3 points (type 1 or 0), and 4 from the side
                            // after. Both corners and the side between are marked done.
                            int points_to_add = num_pts[(count + 1) % 4] > 0 ? 5 : 3;

                            Point3d[] my_pts = new Point3d[8 + points_to_add];
                            Array.Copy(curve_pts, 4, my_pts, 0, 4 + points_to_add);
                            Array.Copy(curve_pts, 16, my_pts, 4 + points_to_add, 4);

                            crvs[my_pos++] = Curve.CreateControlPointCurve(my_pts, points_per_curve);
                            for (int i = 0; i < 3; ++i)
                                oks[(idx + i) % 8] = true;
                        }
                        else if(num_pts[(count+3)%4] > 1)
                        {
                            // Two squeezed sides in a row: the curve spans three corners, is built
                            // with NurbsCurve.Create from the collected points, and marks five
                            // slots.
                            int points_to_add = num_pts[(count + 1) % 4] > 0 ? 5 : 3;
                            int points_to_add_2 = num_pts[(count + 2) % 4] > 0 ? 5 : 3;
                            Point3d[] my_pts = new Point3d[8 + points_to_add + points_to_add_2];
                            Array.Copy(curve_pts, 4, my_pts, 0, 4 + points_to_add);
                            Array.Copy(curve_pts, 16, my_pts, 4 + points_to_add, points_to_add_2);
                            Array.Copy(curve_pts, 24, my_pts, 4 + points_to_add + points_to_add_2, 4);
                            
                            crvs[my_pos++] = NurbsCurve.Create(false, points_per_curve, my_pts);
                            for (int i = 0; i < 5; ++i)
                                oks[(idx + i) % 8] = true;
                        }
                        else
                        {
                            // All three following sides are squeezed: one curve runs from this
                            // side round all four corners back into its first four points, marking
                            // seven slots.
                            int points_to_add = num_pts[(count + 1) % 4] > 0 ? 5 : 3;
                            int points_to_add_2 = num_pts[(count + 2) % 4] > 0 ? 5 : 3;
                            int points_to_add_3 = num_pts[(count + 3) % 4] > 0 ? 5 : 3;
                            Point3d[] my_pts = new Point3d[8 + points_to_add + points_to_add_2 + points_to_add_3];
                            Array.Copy(curve_pts, 4, my_pts, 0, 4 + points_to_add);
                            Array.Copy(curve_pts, 16, my_pts, 4 + points_to_add, points_to_add_2);
                            Array.Copy(curve_pts, 24, my_pts, 4 + points_to_add + points_to_add_2, points_to_add_3);
                            Array.Copy(curve_pts, 0, my_pts, 4 + points_to_add + points_to_add_2 + points_to_add_3, 4);
                            crvs[my_pos++] = Curve.CreateControlPointCurve(my_pts, points_per_curve);
                            for (int i = 0; i < 7; ++i)
                                oks[(idx + i) % 8] = true;
                        }
                    }
                    // Rotates the point blocks by one side, so the side just passed sits at 0 to 7
                    // and the next corner is again read from indices 4 to 11.
                    ID_Tools_Class.CircularShift<Point3d>(curve_pts, 8);
                    // Only type 3 sides have a gap between their corner regions, bridged by a
                    // straight line between the inner ends; on type 2 sides the corner curves
                    // already meet.
                    if (!oks[(idx + 1) % 8] && num_pts[(count + 1) % 4] == 3)
                    {
                        crvs[my_pos++] = new LineCurve(curve_pts[3], curve_pts[4]);
                    }
                }

                Array.Resize(ref crvs, my_pos);
                for (int idx = 0; idx < my_pos; idx++)
                    pcurve.AppendSegment(crvs[idx]);

                DA.SetDataList(0, crvs);
                DA.SetData(1, pcurve);
                // Rotates the radii back so the labels line up with cpts and pt_list.
                ID_Tools_Class.CircularShift<double>(radii_vals, -end);
                if (shape == 3)
                {
                    radii_vals = Array.ConvertAll(radii_vals, n => n / 1.5);
                }
                radii_text = new string[] { radii_vals[0].ToString("0.###"), radii_vals[1].ToString("0.###"), radii_vals[2].ToString("0.###"), radii_vals[3].ToString("0.###") };
                for (int i = 0; i < 4; ++i)
                {
                    if (radii_text[i] == "-0")
                        radii_text[i] = "0";
                }
            }
        }

        /// <summary>
        /// Returns eight coordinates along one side, on that side's own axis from -|diff| to
        /// +|diff|: four control positions easing out of corner A and four into corner B. It sets
        /// type_num to how much the two corner regions overlap. Each corner reaches inward by its
        /// radius, and the three steps back toward the corner are each radius × 0.3333 × blend
        /// long, so blend 1 puts the outer point about at the corner.
        /// </summary>
        public static double[] side_vals(double diff, double radA, double radB, double blendA, double blendB, out int type_num)
        {
            // The diff sorts out the shape of the side - could be concave if < 0
            bool flipped = diff < 0;
            // A negative diff runs the side the other way: values are computed for the positive
            // case with the corners swapped, then the used entries are reversed.
            if(flipped)
            {
                diff *= -1;
                ID_Tools_Class.Swap(ref radA, ref radB);
                ID_Tools_Class.Swap(ref blendA, ref blendB);
            }

            double blendA_val = radA * 0.3333 * blendA;
            double blendB_val = radB * 0.3333 * blendB;

            double[] vals = new double[8];
            // Example: diff 5, both radii 4, blend 0.72 gives steps of about 0.96, so vals ≈
            // -3.88, -2.92, -1.96, -1, 1, 1.96, 2.92, 3.88; nothing crosses, so the type is 3 with
            // a straight gap from -1 to 1.
            vals[3] = radA - diff;
            vals[2] = vals[3] - blendA_val;
            vals[1] = vals[2] - blendA_val;
            vals[0] = vals[1] - blendA_val;

            vals[4] = diff - radB;
            vals[5] = vals[4] + blendB_val;
            vals[6] = vals[5] + blendB_val;
            vals[7] = vals[6] + blendB_val;

            type_num = 3;

            // Corner A's share of the overlap, used to place the single shared point; equal radii
            // put it midway.
            double fif = radA / (radA + radB);

            // Heavy overlap: the corners' second points have crossed, so only three values remain
            // (A's outer point, one shared point, B's outer point) and the type is 0.
            if (vals[1] > vals[6]) // One point
            {
                double middle = (vals[7] - vals[0]) * fif + vals[0];
                type_num = 0;
                vals[1] = middle;
                vals[2] = vals[7];
                if (flipped)
                {
                    ID_Tools_Class.Reverse(vals, 0, 2);
                }
            }
            else if (vals[2] > vals[5]) // Two points
            {
                // Five values remain, with the shared point in the middle; the type is 1.
                double middle = (vals[6] - vals[1]) * fif + vals[1];
                type_num = 1;
                vals[2] = middle;
                vals[3] = vals[6];
                vals[4] = vals[7];
                if (flipped)
                {
                    ID_Tools_Class.Reverse(vals, 0, 4);
                }
            }
            else if (vals[3] > vals[4]) // Curve
            {
                // Light overlap: the inner ends have crossed, so both become one shared point and
                // all eight values stay; the type is 2.
                double middle = (vals[5] - vals[2]) * fif + vals[2];
                type_num = 2;
                vals[3] = middle;
                vals[4] = middle;
                if (flipped)
                {
                    ID_Tools_Class.Reverse(vals, 0, 7);
                }
            }
            else
            {
                // No overlap leaves a straight gap between vals[3] and vals[4], and the type stays
                // 3.
                if (flipped)
                {
                    ID_Tools_Class.Reverse(vals, 0, 7);
                }
            }

            // A sharp end with the other radius spanning the whole side makes the inner ends meet
            // exactly; type 2 keeps a zero-length gap line from being added.
            if ((radA == 0 && radB == diff * 2) || (radA == diff * 2 && radB == 0))
            {
                type_num = 2;
            }
            return vals;
        }


        /// <summary>
        /// Labels each corner with its radius text from the last solve, using the camera frame so
        /// the text faces the viewer.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            double text_size = 0.75;
            double offset = text_size * 0.5;

            Vector3d[] moves = new Vector3d[]
            {
                new Vector3d(-offset, -offset, 0),
                new Vector3d(-offset, offset, 0),
                new Vector3d(offset, offset, 0),
                new Vector3d(offset, -offset, 0)
            };

            args.Viewport.GetCameraFrame(out Plane my_plane);

            for(int idx = 0; idx < 4; ++idx)
            {
                my_plane.Origin = pt_list[idx];

                // Bottom corners drop their label one more text height so it sits below the point;
                // each label then moves half a text height diagonally outward from its corner.
                if (idx == 0 || idx == 3)
                    my_plane.Transform(Transform.Translation(-my_plane.YAxis * text_size));

                my_plane.Transform(Transform.Translation(moves[idx]));

                using Text3d label = new Text3d(radii_text[idx].ToString(), my_plane, text_size);
                // Left corners are right-aligned so their text extends away from the rectangle.
                if (idx == 0 || idx == 1)
                    label.HorizontalAlignment = TextHorizontalAlignment.Right;

                args.Display.Draw3dText(label, Color.White);
                args.Display.DrawPoint(pt_list[idx], Color.White);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Rectangle;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("09EAEFA2-2502-4C59-9793-BE47D89BDB86"); }
        }
    }
}
