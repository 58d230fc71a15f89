/*
 * Cuts a list of curves into sections between successive cutting planes and sorts the pieces into
 * one tree branch per section, from branch 0 before the first plane to branch N after the last.
 * SolveInstance first reorders and flips the planes with sort_planes. For each plane in turn it
 * moves the remaining curves into that plane's local frame and cuts them at a low and a high plane
 * set half the gap to either side. Pieces below go to branch n, and pieces above become the
 * remainder for the next plane. Fillet blends and, when the persisted close flag is set, closing
 * lines are built at each cut, with unique_ints and extract_at_index grouping the flattened
 * intersection data per curve. Joined copies of each branch and the cut points in world
 * coordinates form the other outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

using ID_Tools_Library;

namespace ID_Tools
{

    /// <summary>
    /// Grasshopper component that keeps all solve state in locals except the close flag, so every
    /// recompute starts again from fresh duplicates of the input curves.
    /// </summary>
    public class Split_curves : GH_Component
    {
        /// <summary>
        /// When true, each pair of cut points on a cutting plane is joined by a straight closing
        /// segment. It is toggled from the context menu and stored in the document under the key
        /// close.
        /// </summary>
        private Boolean close = true;

        public Split_curves() : base("Split Curves", "Split Curves", "Split cuves with one or more planes", "Design", "Curve Tools") { }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Split Curves Help</h1>" +
                    "<p>Splits a set of <b>curves</b> using multiple <b>cutting planes</b>. The resulting segments are organized into branches based on the sections created by those planes.</p>" +
                    "<ul>" +
                    "<li><b>Fillet:</b> Adds rounded ends at the split points.</li>" +
                    "<li><b>Blend:</b> Controls the smoothness of the fillets.</li>" +
                    "<li><b>Gap:</b> Creates a physical distance between segments separated by the planes.</li>" +
                    "</ul>" +
                    "</body></html>";
            }
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Adds a checked menu item that mirrors close. Clicking it records an undo step before
        /// flipping the flag, so undo restores the earlier value, and then expires the solution to
        /// rebuild the outputs.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "close", (s, e) =>
            {
                RecordUndoEvent("close Toggle");
                close = !close;
                ExpireSolution(true);
            }, true, close);
        }

        /// <summary>
        /// Stores close alongside the base component data so the toggle survives saving and
        /// reopening.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("close", close);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // TryGetBoolean leaves close unchanged when the key is absent, so files saved without
            // it keep the field's initial value of true.
            reader.TryGetBoolean("close", ref close);


            // Expires the solution so the restored flag is used on the next solve.
            ExpireSolution(true);
            return base.Read(reader);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Curves to be split", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Planes", "planes", "Cutting planes", GH_ParamAccess.list);
            pManager.AddNumberParameter("Fillet", "fillet", "Fillet at split", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Blend", "blend", "Blend of fillets", GH_ParamAccess.item, 0.65);
            pManager.AddNumberParameter("Gap", "gap", "Add a gap size between splits", GH_ParamAccess.item, 0);

            // Every input is optional, but SolveInstance still returns without setting outputs
            // when Curves or Planes supply no data. Only Fillet, Blend and Gap really fall back to
            // their defaults.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Split curves by branch", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Joined", "joined", "Joined curve results", GH_ParamAccess.tree);
            pManager.AddPointParameter("Points", "points", "Intersection points", GH_ParamAccess.item);
            // Hides the Joined output from the viewport preview, so the joined copies are not
            // drawn over the split pieces.
            pManager.HideParameter(1);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<Curve> curves_in = new List<Curve>();
            List<Plane> planes = new List<Plane>();
            Double fillet = 0;
            Double blend = 0.65;
            Double gap = 0;


            // Both list reads are checked only after all inputs have been read, so a failed curve
            // or plane read aborts the solve at the return below and sets no outputs.
            Boolean cancel = !DA.GetDataList(0, curves_in);
            cancel |= !DA.GetDataList(1, planes);
            DA.GetData(2, ref fillet);
            DA.GetData(3, ref blend);
            DA.GetData(4, ref gap);

            if (cancel) return;

            // The cut sits half the gap to either side of each plane. A gap of 2 cuts at local Z
            // of -1 and +1 and drops what lies between; a gap of 0 makes both cutting planes
            // coincide at Z=0.
            double half_gap = gap * 0.5;
            // Blends are requested with curvature continuity at both ends, and the Blend input is
            // used as both bulge factors.
            Rhino.Geometry.BlendContinuity blendcont = Rhino.Geometry.BlendContinuity.Curvature;

            int plane_count = planes.Count;
            if (plane_count < 1) return;

            Grasshopper.DataTree<Curve> branches = new Grasshopper.DataTree<Curve>();
            Grasshopper.DataTree<Curve> joined = new Grasshopper.DataTree<Curve>();


            // Creates branches 0 through plane_count up front so every section has a path even
            // when no curve lands in it. N planes give N+1 sections.
            for (int p = 0; p < plane_count + 1; p++)
                branches.AddRange(new List<Curve>(), new GH_Path(p));

            List<Point3d> intersections = new List<Point3d>();
            List<Point3d> temp_pts = new List<Point3d>();
            List<Curve> sub_curves = new List<Curve>();
            int output_cache_size = 0;
            Curve[] remainder_curves;

            output_cache_size = curves_in.Count;
            remainder_curves = new Curve[output_cache_size];
            for (int i = 0; i < output_cache_size; i++)
            {
                // Working copies are needed because curves are transformed and nulled in place
                // during the plane loop.
                remainder_curves[i] = curves_in[i].DuplicateCurve();
            }


            // Planes must run along one direction with matching normals. Each pass sends the local
            // negative-Z side to branch n and carries only the positive side on to the next plane.
            sort_planes(planes);


            // forward_transforms[n] maps plane n onto WorldXY, so cutting reduces to checks on Z,
            // and reverse_transforms[n] undoes that mapping. Both follow the sorted plane order.
            Transform[] forward_transforms = Array.ConvertAll(planes.ToArray(),
                p => Transform.PlaneToPlane(p, Plane.WorldXY));

            Transform[] reverse_transforms = Array.ConvertAll(planes.ToArray(),
                p => Transform.PlaneToPlane(Plane.WorldXY, p));

            // The low and high cutting planes are fixed in the local frame, so one pair serves
            // every plane once the geometry has been moved into that plane's frame.
            Plane low_cutting_plane = new Plane(
                new Point3d(0, 0, -half_gap),
                Vector3d.XAxis,
                Vector3d.YAxis);
            Plane high_cutting_plane = new Plane(
                new Point3d(0, 0, half_gap),
                Vector3d.XAxis,
                Vector3d.YAxis);


            // One pass per sorted plane. Each pass completes branch n with everything between the
            // previous plane and this one, and starts branch n+1.
            for (int n = 0; n < plane_count; n++)
            {
                // remainder_curves arrive in world coordinates from the previous pass and are
                // moved into this plane's frame.
                ID_Tools_Class.TransformGeos(remainder_curves, forward_transforms[n]);

                // Branch n may already hold blends and closing lines that the previous pass placed
                // there in world coordinates. They are moved into this frame too, so the single
                // reverse transform at the end of the pass applies to everything in the branch.
                for (int i = 0; i < branches.Branch(n).Count; i++)
                    branches.Branch(n)[i].Transform(forward_transforms[n]);

                GH_Path path = new GH_Path(n);
                double gap_offset = -half_gap;
                // The boxes are reused by the upper-side loop. That works because remainder_curves
                // entries are only nulled in between, never replaced.
                BoundingBox[] curves_bbs = ID_Tools_Class.bb_each(remainder_curves, 0);
                CurveIntersections[] curve_intersections = new CurveIntersections[output_cache_size];
                int num_intersections = 0;

                // Sorts each remaining curve against the low plane. A curve wholly above waits for
                // the upper pass, one wholly below goes whole into branch n and leaves the
                // remainder, and one that straddles the plane is intersected.
                for (int i = 0; i < output_cache_size; i++)
                {
                    if (remainder_curves[i] == null)
                        continue;

                    if (curves_bbs[i].Min.Z > gap_offset)
                        continue;

                    if (curves_bbs[i].Max.Z < gap_offset)
                    {
                        branches.Add(remainder_curves[i], path);
                        remainder_curves[i] = null;
                        continue;
                    }

                    // A curve whose lowest point lies exactly on the low plane matches neither
                    // test and is left uncut in this pass.
                    if (curves_bbs[i].Min.Z < gap_offset)
                    {
                        curve_intersections[i] = Intersection.CurvePlane(remainder_curves[i], low_cutting_plane, 0.01);
                        num_intersections += curve_intersections[i].Count;
                    }
                }

                // Intersections from all curves are flattened into parallel arrays, with idxs
                // holding the owning curve index, so they can be ordered together across curves.
                int[] idxs = new int[num_intersections];
                Point3d[] intersections_point3d = new Point3d[num_intersections];
                double[] t_param = new double[num_intersections];
                double[] x_param = new double[num_intersections];

                int flat_idx = 0;

                for (int i = 0; i < output_cache_size; i++)
                {
                    if (curve_intersections[i] == null) continue;

                    for (int j = 0; j < curve_intersections[i].Count; j++)
                    {
                        idxs[flat_idx] = i;
                        intersections_point3d[flat_idx] = curve_intersections[i][j].PointA;
                        t_param[flat_idx] = curve_intersections[i][j].ParameterA;
                        x_param[flat_idx] = intersections_point3d[flat_idx].X;
                        flat_idx++;
                    }
                }

                // Both sorts use the same key, descending X, so afterwards idxs,
                // intersections_point3d, t_param and x_param line up entry by entry. The even/odd
                // pairing below therefore runs in X order across all curves, ignoring Y and which
                // curve a point came from.
                System.Array.Sort(
                    intersections_point3d,
                    idxs,
                    Comparer<Point3d>.Create((p1, p2) => p2.X.CompareTo(p1.X)));

                Array.Sort(
                    x_param,
                    t_param,
                    Comparer<double>.Create((p1, p2) => p2.CompareTo(p1)));

                // trim_fils holds a unit-length guide line at each cut point, offset inward by the
                // fillet. Its direction sets the tangent of the fillet blend.
                Curve[] trim_fils = new Curve[num_intersections];
                Point3d break_pt = Point3d.Unset;

                for (int j = 0; j < num_intersections; j++)
                {
                    // x_dir alternates +1, -1, +1... so even entries move fillet towards -X and odd
                    // entries towards +X; consecutive pairs are treated as the two ends of one
                    // opening.
                    double x_dir = 1 - ((j & 1) << 1);
                    Point3d pt = new Point3d(
                        intersections_point3d[j].X - fillet * x_dir,
                        intersections_point3d[j].Y,
                        intersections_point3d[j].Z);
                    if ((j & 1) == 0)
                    {
                        // Even entry: the guide line runs 1 unit toward -X from the offset point,
                        // which is toward its odd partner. break_pt keeps the point for the
                        // closing line.
                        trim_fils[j] = new LineCurve(
                            pt,
                            new Point3d(pt.X - 1, pt.Y, pt.Z));
                        break_pt = pt;
                    }
                    else
                    {
                        // Odd entry: the guide line runs toward +X, again into the opening.
                        trim_fils[j] = new LineCurve(
                            pt,
                            new Point3d(pt.X + 1, pt.Y, pt.Z));
                        // With close on, each even/odd pair is joined by a straight segment across
                        // the opening, e.g. points at X=5 and X=2 with fillet 0.5 give a closing
                        // line from X=4.5 to X=2.5.
                        if (close)
                        {
                            branches.Add(new LineCurve(break_pt, pt), path);
                        }
                    }
                }

                // temp_pts holds this plane's low-side cut points in local coordinates. The
                // high-side points are appended later, before both sets are mapped to world space.
                temp_pts.Clear();
                temp_pts.AddRange(intersections_point3d);


                // Each curve is handled once, with its own cut points, parameters and guide lines
                // pulled out of the flattened arrays in descending-X order.
                int[] unique_idxs = unique_ints(idxs);
                double tol = 0.001;

                for (int i = 0; i < unique_idxs.Length; i++)
                {
                    int idx = unique_idxs[i];
                    Curve curve = remainder_curves[idx];
                    Point3d[] filtered_pts;
                    extract_at_index(intersections_point3d, idxs, idx, out filtered_pts);
                    double[] filtered_params;
                    extract_at_index(t_param, idxs, idx, out filtered_params);

                    Curve[] trim_fil_cache;
                    extract_at_index(trim_fils, idxs, idx, out trim_fil_cache);

                    // Splits the curve at all of its low-plane parameters at once.
                    Curve[] splits = curve.Split(filtered_params);

                    BoundingBox[] bbs = ID_Tools_Class.bb_each(splits, 0);

                    // A piece belongs to the lower side when its bounding-box centre lies below
                    // the low plane. Pieces above are not kept here because the whole curve is
                    // still in remainder_curves and is cut again against the high plane.
                    bool[] join_out_conds = Array.ConvertAll(bbs, b => b.Center.Z < gap_offset);

                    // For each cut point, the first lower-side piece with an end within 0.001 of
                    // it is shortened by the fillet length and bridged to the guide line by a
                    // blend. The search then stops, so each point gets at most one blend, and with
                    // fillet 0 the pieces stay whole.
                    for (int j = 0; j < filtered_pts.Length; j++)
                    {
                        for (int k = 0; k < splits.Length; k++)
                        {
                            if (!join_out_conds[k] || fillet == 0) continue;
                            if (ID_Tools_Class.IsClose(splits[k].PointAtStart, filtered_pts[j], tol))
                            {
                                // Reversing the guide line makes it end at the offset point, since
                                // CreateBlendCurve runs from the end of its first curve to the
                                // start of its second. This reverses the shared trim_fils entry
                                // itself.
                                trim_fil_cache[j].Reverse();
                                // false trims the fillet length from the piece's start. The
                                // shortened curve replaces splits[k], so that version is the one
                                // output below.
                                ID_Tools_Class.shorten_curve(ref splits[k], fillet, false);
                                branches.Add(
                                    Curve.CreateBlendCurve(trim_fil_cache[j], splits[k], blendcont, blend, blend),
                                    path);
                                break;
                            }

                            if (ID_Tools_Class.IsClose(splits[k].PointAtEnd, filtered_pts[j], tol))
                            {
                                // The piece ends at the cut, so it is trimmed at its end and
                                // blended from there into the unreversed guide line, which starts
                                // at the offset point.
                                ID_Tools_Class.shorten_curve(ref splits[k], fillet, true);
                                branches.Add(
                                    Curve.CreateBlendCurve(splits[k], trim_fil_cache[j], blendcont, blend, blend),
                                    path);
                                break;
                            }
                        }
                    }

                    // Lower-side pieces, shortened where filleted, go to branch n.
                    for (int j = 0; j < splits.Length; j++)
                    {
                        if (!join_out_conds[j]) continue;
                        branches.Add(splits[j], path);
                    }
                }



                // Upper pass: the same steps run against the high plane, with results bound for
                // branch n+1 or for the next plane.
                path = new GH_Path(n + 1);
                gap_offset = half_gap;

                {
                    // sub_curves gathers what lies above the high plane. It becomes
                    // remainder_curves for the next plane or, after the last plane, the final
                    // branch.
                    sub_curves = new List<Curve>();
                    CurveIntersections[] sub_curve_intersections = new CurveIntersections[output_cache_size];
                    int num_sub_intersections = 0;
                    for (int i = 0; i < output_cache_size; i++)
                    {
                        if (remainder_curves[i] == null) continue;
                        // Curves wholly above pass through uncut, and curves spanning the high
                        // plane are intersected. Anything else lies at or below the high plane,
                        // was handled by the lower pass or falls inside the gap, and is nulled.
                        if (curves_bbs[i].Min.Z > gap_offset)
                        {
                            sub_curves.Add(remainder_curves[i]);
                            continue;
                        }
                        else if (curves_bbs[i].Min.Z <= gap_offset &&
                            curves_bbs[i].Max.Z > gap_offset)
                        {
                            sub_curve_intersections[i] = Intersection.CurvePlane(remainder_curves[i], high_cutting_plane, 0.01);
                            num_sub_intersections += sub_curve_intersections[i].Count;
                            continue;

                        }
                        remainder_curves[i] = null;
                    }

                    // Arrays are reallocated to the upper-side count. The low-side points survive
                    // only in temp_pts.
                    idxs = new int[num_sub_intersections];
                    intersections_point3d = new Point3d[num_sub_intersections];
                    t_param = new double[num_sub_intersections];
                    x_param = new double[num_sub_intersections];

                    flat_idx = 0;

                    for (int i = 0; i < output_cache_size; i++)
                    {
                        if (sub_curve_intersections[i] == null) continue;

                        for (int j = 0; j < sub_curve_intersections[i].Count; j++)
                        {
                            idxs[flat_idx] = i;
                            intersections_point3d[flat_idx] = sub_curve_intersections[i][j].PointA;
                            t_param[flat_idx] = sub_curve_intersections[i][j].ParameterA;
                            x_param[flat_idx] = intersections_point3d[flat_idx].X;
                            flat_idx++;
                        }
                    }

                    System.Array.Sort(
                        intersections_point3d,
                        idxs,
                        Comparer<Point3d>.Create((p1, p2) => p2.X.CompareTo(p1.X)));

                    Array.Sort(
                        x_param,
                        t_param,
                        Comparer<double>.Create((p1, p2) => p2.CompareTo(p1)));

                    trim_fils = new Curve[num_sub_intersections];
                    break_pt = Point3d.Unset;

                    for (int j = 0; j < num_sub_intersections; j++)
                    {
                        double x_dir = 1 - ((j & 1) << 1);
                        Point3d pt = new Point3d(
                            intersections_point3d[j].X - fillet * x_dir,
                            intersections_point3d[j].Y,
                            intersections_point3d[j].Z);
                        if ((j & 1) == 0)
                        {
                            trim_fils[j] = new LineCurve(
                                pt,
                                new Point3d(pt.X - 1, pt.Y, pt.Z));
                            break_pt = pt;
                        }
                        else
                        {
                            trim_fils[j] = new LineCurve(
                                pt,
                                new Point3d(pt.X + 1, pt.Y, pt.Z));
                            // Closing lines of the upper side go to branch n+1.
                            if (close)
                            {
                                branches.Add(new LineCurve(break_pt, pt), path);
                            }
                        }
                    }


                    unique_idxs = unique_ints(idxs);
                    tol = 0.001;

                    for (int i = 0; i < unique_idxs.Length; i++)
                    {
                        int idx = unique_idxs[i];
                        Curve curve = remainder_curves[idx];
                        Point3d[] filtered_pts;
                        extract_at_index(intersections_point3d, idxs, idx, out filtered_pts);
                        double[] filtered_params;
                        extract_at_index(t_param, idxs, idx, out filtered_params);

                        Curve[] trim_fil_cache;
                        extract_at_index(trim_fils, idxs, idx, out trim_fil_cache);

                        Curve[] splits = curve.Split(filtered_params);

                        BoundingBox[] bbs = ID_Tools_Class.bb_each(splits, 0);

                        // Upper-side pieces are those whose bounding-box centre lies above the
                        // high plane.
                        bool[] join_out_conds = Array.ConvertAll(bbs, b => b.Center.Z > gap_offset);

                        for (int j = 0; j < filtered_pts.Length; j++)
                        {
                            for (int k = 0; k < splits.Length; k++)
                            {
                                if (!join_out_conds[k] || fillet == 0) continue;
                                if (ID_Tools_Class.IsClose(splits[k].PointAtStart, filtered_pts[j], tol))
                                {
                                    trim_fil_cache[j].Reverse();
                                    ID_Tools_Class.shorten_curve(ref splits[k], fillet, false);
                                    branches.Add(
                                        Curve.CreateBlendCurve(trim_fil_cache[j], splits[k], blendcont, blend, blend),
                                        path);
                                    break;
                                }

                                if (ID_Tools_Class.IsClose(splits[k].PointAtEnd, filtered_pts[j], tol))
                                {
                                    ID_Tools_Class.shorten_curve(ref splits[k], fillet, true);
                                    branches.Add(
                                        Curve.CreateBlendCurve(splits[k], trim_fil_cache[j], blendcont, blend, blend),
                                        path);
                                    break;
                                }
                            }
                        }

                        // Upper pieces are not output yet. They join sub_curves and are cut again
                        // by the next plane.
                        for (int j = 0; j < splits.Length; j++)
                        {

                            if (join_out_conds[j])
                                sub_curves.Add(splits[j]);
                        }
                    }
                }

                // Branch n is complete after this pass and is returned to world space.
                for (int i = 0; i < branches.Branch(n).Count; i++)
                    branches.Branch(n)[i].Transform(reverse_transforms[n]);

                // Branch n+1 so far holds only this pass's upper-side blends and closing lines,
                // all in this frame. They go back to world space and are moved into the next
                // plane's frame when its pass begins.
                for (int i = 0; i < branches.Branch(n + 1).Count; i++)
                    branches.Branch(n + 1)[i].Transform(reverse_transforms[n]);

                // The remainder becomes the upper pieces, mapped back to world space for the next
                // plane's forward transform.
                output_cache_size = sub_curves.Count;
                remainder_curves = new Curve[output_cache_size];
                for (int i = 0; i < output_cache_size; i++)
                {
                    remainder_curves[i] = sub_curves[i];
                    remainder_curves[i].Transform(reverse_transforms[n]);
                }

                // Appends the high-plane points to this plane's low-plane points and converts all
                // of them to world coordinates. temp_pts is cleared at each pass, so every plane
                // adds only its own points.
                temp_pts.AddRange(intersections_point3d);
                for (int i = 0; i < temp_pts.Count; i++)
                {
                    Point3d pt = temp_pts[i];
                    pt.Transform(reverse_transforms[n]);
                    intersections.Add(pt);
                }
            }

            // Whatever survived the last plane lies beyond it and forms the final section, branch
            // plane_count.
            branches.AddRange(remainder_curves, new GH_Path(plane_count));

            // Each section is also joined with tolerance 0.001, so pieces, blends and closing
            // lines that share endpoints become single curves under the same branch index.
            for (int b = 0, bc = branches.BranchCount; b < bc; b++)
            {
                joined.AddRange(Curve.JoinCurves(branches.Branches[b], 0.001), new GH_Path(b));
            }

            // The Points output gets one flat list of the cut points from every plane, in world
            // coordinates.
            DA.SetDataTree(0, branches);
            DA.SetDataTree(1, joined);
            DA.SetDataList(2, intersections);
        }

        /// <summary>
        /// Returns the distinct values in ascending order by copying, sorting and compacting in
        /// place, so {3, 1, 3, 0} gives {0, 1, 3}. An array shorter than two is returned as the
        /// same instance.
        /// </summary>
        public static int[] unique_ints(int[] idxs)
        {
            if (idxs.Length < 2)
                return idxs;

            int[] ord = new int[idxs.Length];
            Array.Copy(idxs, ord, idxs.Length);
            Array.Sort(ord);

            // j counts kept values, and ord[0] is always kept.
            int j = 1;
            for (int i = 1; i < ord.Length; i++)
            {
                if (ord[i] != ord[i - 1])
                {
                    ord[j++] = ord[i];
                }
            }

            var uniqueints = new int[j];
            Array.Copy(ord, uniqueints, j);
            return uniqueints;
        }

        /// <summary>
        /// Copies the src entries whose matching idxs entry equals idx, keeping their order, with
        /// one pass to count and a second to fill. idxs must be at least as long as src. For idxs
        /// {2, 0, 2} and idx 2 it returns entries 0 and 2.
        /// </summary>
        public static void extract_at_index<T>(T[] src, int[] idxs, int idx, out T[] temp_out)
        {
            int cache_size = 0;
            int n = src.Length;
            int i;
            for (i = 0; i < n; i++)
            {
                if (idxs[i] == idx)
                {
                    cache_size++;
                }
            }

            temp_out = new T[cache_size];

            int j = 0;
            for (i = 0; i < n; i++)
            {
                if (idxs[i] == idx)
                {
                    temp_out[j++] = src[i];
                }
            }
        }

        /// <summary>
        /// Removes from planes every plane that no curve crosses within tol, and totals crossings
        /// for the planes kept, counting only the first curve found crossing each plane.
        /// </summary>
        public static void get_intersecting_planes(
            List<Plane> planes,
            Curve[] curves, 
            out int intersections, 
            out int pairs, 
            double tol = 0.01)
        {

            int n_planes = planes.Count;
            int n_curves = curves.Length;
            pairs = 0;
            intersections = 0;
            // Walks backwards so RemoveAt does not shift planes not yet visited.
            for (int j = n_planes - 1; j >= 0; j--)
            {
                Plane plane = planes[j];
                bool foundIntersection = false;

                for (int i = 0; i < n_curves; i++)
                {
                    CurveIntersections intersects = Intersection.CurvePlane(curves[i], plane, tol);

                    if (intersects != null &&
                        intersects.Count > 0)
                    {
                        // Integer division: a curve crossing a plane three times adds one pair and
                        // three intersections.
                        pairs += intersects.Count / 2;
                        intersections += intersects.Count;
                        foundIntersection = true;
                        break;
                    }
                }

                if (!foundIntersection)
                {
                    planes.RemoveAt(j);
                }
            }

        }

        /// <summary>
        /// Reorders planes in place into a chain from one extreme plane to the other, ordered by
        /// distance, and flips each plane whose normal points against that chain. SolveInstance
        /// depends on this for its below/above split. A single plane is left untouched.
        /// </summary>
        public static void sort_planes(List<Plane> planes)
        {
            int n = planes.Count;

            if (n == 1) return;

            // Starting below zero makes sure the first pair is taken even when all origins
            // coincide.
            double maxDistance = -1;
            int maxI = 0, maxJ = 0;

            // Find two planes with max separation
            for (int i = 0; i < n - 1; i++)
            {
                Point3d originI = planes[i].Origin;
                for (int j = i + 1; j < n; j++)
                {
                    Point3d originJ = planes[j].Origin;
                    // Squared distance is enough for comparing and avoids a square root.
                    double dist = originI.DistanceToSquared(originJ);

                    if (dist > maxDistance)
                    {
                        maxDistance = dist;
                        maxI = i;
                        maxJ = j;
                    }
                }
            }

            // Order the two extreme indices
            int minIdx = (maxI < maxJ) ? maxI : maxJ;
            int maxIdx = (maxI < maxJ) ? maxJ : maxI;

            Plane minPlane = planes[minIdx];
            Plane maxPlane = planes[maxIdx];

            Vector3d direction = maxPlane.Origin - minPlane.Origin;
            double dotProduct = Vector3d.Multiply(direction, minPlane.ZAxis);

            // Swap the extremes when both z-axes point against the direction between them
            if (Vector3d.Multiply(-direction, maxPlane.ZAxis) > 0 && dotProduct <= 0)
            {
                // After a swap, minIdx may be the larger index. Later steps use only the two
                // indices, not their order.
                ID_Tools_Class.Swap(ref minPlane, ref maxPlane);
                ID_Tools_Class.Swap(ref minIdx, ref maxIdx);
            }

            // Flip all planes to face the same direction
            Vector3d distVector = maxPlane.Origin - minPlane.Origin;
            // Only the sign of each plane's dot product with this direction matters, so a plane
            // perpendicular to it keeps its normal.
            distVector.Unitize();

            for (int i = 0; i < n; i++)
            {
                Plane plane = planes[i];
                if (Vector3d.Multiply(plane.ZAxis, distVector) < 0)
                {
                    // Plane is a struct, so the flipped copy must be written back into the list.
                    plane.Flip();
                    planes[i] = plane;
                }
            }

            // Sort the non-extreme planes based on distance to the origin of the first extreme plane
            int n_het = n - 2;
            // n_het counts the planes between the two extremes. With two planes it is zero and the
            // chain is just the pair.
            int[] sortedIdx = new int[n_het];
            double[] distancesToOrigin = new double[n_het];
            int tempidx = 0;
            Point3d origin = minPlane.Origin;
            
            for (int i = 0; i < n; i++)
            {
                if (i == minIdx || i == maxIdx)
                    continue;
                sortedIdx[tempidx] = i;
                distancesToOrigin[tempidx] = planes[i].Origin.DistanceToSquared(origin);
                tempidx++;
            }
            // Insertion sort by squared distance from the start plane's origin, so distances {9,
            // 1, 4} come out as {1, 4, 9} along with their indices.
            for (int i = 1; i < n_het; i++)
            {
                int tempIndex = sortedIdx[i];
                double tempDistance = distancesToOrigin[i];
                int j = i - 1;
                while (j >= 0 && distancesToOrigin[j] > tempDistance)
                {
                    distancesToOrigin[j + 1] = distancesToOrigin[j];
                    sortedIdx[j + 1] = sortedIdx[j];
                    j--;
                }
                distancesToOrigin[j + 1] = tempDistance;
                sortedIdx[j + 1] = tempIndex;
            }
            // The result is built in a separate array because the sorted indices refer to the
            // unsorted list. It is then copied back so the caller's list changes in place.
            Plane[] sortedPlanes = new Plane[n];
            sortedPlanes[0] = planes[minIdx];
            for (int i = 0; i < n_het; i++)
            {
                sortedPlanes[i + 1] = planes[sortedIdx[i]];
            }
            sortedPlanes[n - 1] = planes[maxIdx];

            for (int i = 0; i < n; i++)
            {
                planes[i] = sortedPlanes[i];
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Split_Curve;
        public override Guid ComponentGuid => new Guid("ADFFFDEE-1523-4AD1-8F85-85BF02B802BD");
}

}
