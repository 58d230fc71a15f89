/*
 * Grasshopper component that sweeps the Profile curves along the Rails curves and outputs breps, a
 * tree of rail-shaped curves and a usage note. Both inputs are exploded and grouped by the
 * library. The profiles are mapped into world XY and flattened, and each rail group is moved into
 * world XY by its own plane. Along every rail segment, frames are built from the rail and the
 * curves returned by the library's offset call. Each profile segment is placed in every frame, and
 * network surfaces span the placed copies and the side curves traced by the profile's ends.
 * Optional planar caps are added, and each profile group's pieces are joined and moved back onto
 * the rail group's plane.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{


    /// <summary>
    /// Sweeps profile curves along rail curves, both flattened into world XY for the work, then
    /// moved back onto the profile's plane. Each rail group times each profile group yields one
    /// joined brep (its pieces, if they do not join into one), optionally capped.
    /// </summary>
    public class Sweep : GH_Component
    {


        /// <summary>
        /// Whether caps are built. It is toggled from the context menu with an undo record, saved
        /// under "cap", and starts as true on a new component.
        /// </summary>
        bool cap = true;
        /// <summary>
        /// The placed profile copies from the last solve. The list is cleared at the start of each
        /// solve and drawn in white by DrawViewportWires, so it is the state shared between solving
        /// and drawing.
        /// </summary>
        List<Curve> profile_curves = new List<Curve>();


        public Sweep()
          : base("Sweep", "Sweep",
              "Sweep Profile around a rail",
              "Design", "3D Forms")
        {
            
            
        }


        protected override string HelpDescription
        { get { return @"<html><body><h1>Sweep Help</h1><p>Sweeps profile curves along rail paths to create surfaces and solids. Use the <b>Origin</b> input to control the orientation and positioning of the profiles, and use the <b>Cap</b> menu option to automatically close the ends of the geometry.</p></body> </html>"; } }
        public override GH_Exposure Exposure
        { get { return GH_Exposure.secondary; } }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rails", "rails", "Path curves defining the sweep geometry", GH_ParamAccess.list);
            pManager.AddCurveParameter("Profile", "profile", "Cross-section profiles to be swept along the rails", GH_ParamAccess.list);
            pManager.AddPointParameter("Origin", "origin", "Reference point for profile orientation and positioning", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Sectors", "sectors", "Number of subdivisions along the rail", GH_ParamAccess.item, 15);

            for (int i = 0; i < pManager.ParamCount; i++) pManager[i].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "breps", "Generated swept Brep surfaces", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "curves", "Boundary curves from the profile sweep", GH_ParamAccess.item);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
        }
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Cap", (s, e) => { RecordUndoEvent("cap Toggle"); cap = !cap; ExpireSolution(true); }, true, cap);
        }


        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("cap", cap);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("cap", ref cap);
            return base.Read(reader);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            profile_curves.Clear();
            string notes = "Sweeps profiles along rails to create surfaces; use 'Origin' to control orientation/positioning and toggle 'Cap' for closed ends.";
            // The note is set before the early return, so it appears even when rails or profiles
            // are missing.
            DA.SetData(2, notes);

            List<Curve> unsortedCrvs1 = new List<Curve>();
            List<Curve> unsortedCrvs2 = new List<Curve>();
            Point3d Origin = Point3d.Unset;
            int _sectors = 15;
            bool no_rails = !DA.GetDataList(0, unsortedCrvs1);
            bool no_profile = !DA.GetDataList(1, unsortedCrvs2);
            bool no_origin = !DA.GetData(2, ref Origin);
            // Sectors keeps 15 when nothing is connected, matching the input's default.
            DA.GetData(3, ref _sectors);

            if (no_rails || no_profile) return;

            // The sector count is made positive and held at 5 or more, so -3 becomes 3 and then 5.
            _sectors = Math.Abs(_sectors);
            if (_sectors < 5) _sectors = 5;






            // tol is the tolerance for linearity, flatness and planar breps, and the angle
            // tolerance for network surfaces and joining; smallnum is the distance tolerance for
            // those last two.
            double tol = 0.01;
            double smallnum = 5e-4;


            Plane XY_Plane = Plane.WorldXY;

            Vector3d Zvec = Vector3d.ZAxis;

            // Evenly spaced normalized length parameters from 0 to 1 inclusive, one per sector.
            // With 5 sectors the step is 0.25, giving 0, 0.25, 0.5, 0.75 and 1.
            double crv_param_step = 1.0 / (_sectors - 1);
            double t = 0;
            double[] crv_param = new double[_sectors];
            for (int i = 0; i < _sectors; i++)
            {
                crv_param[i] = crv_param_step * i;
            }

            // Copy geo inputs into arrays
            var crvsA = new Curve[unsortedCrvs1.Count];
            var crvsB = new Curve[unsortedCrvs2.Count];
            {
                for (int i = 0, ii = unsortedCrvs1.Count; i < ii; i++)
                {
                    crvsA[i] = unsortedCrvs1[i];
                }
                for (int i = 0, ii = unsortedCrvs2.Count; i < ii; i++)
                {
                    crvsB[i] = unsortedCrvs2[i];
                }
            }

            // Explode input curves and separate them into lists, sorting by planarity
            var Crv_A_exploded = ID_Tools_Class.explodes(crvsA);
            Curve[] Crv_B_exploded = ID_Tools_Class.explodes(crvsB);
            // sort_crvs gives each exploded curve a group key and returns one planar_key flag per
            // group, so the lengths of the flag arrays are the group counts.
            int[] keyA = ID_Tools_Class.sort_crvs(Crv_A_exploded, out bool[] planar_keyA, out Point3d[] planar_offsetless_vecs, out _);
            int[] keyB = ID_Tools_Class.sort_crvs(Crv_B_exploded, out bool[] planar_keyB, out _, out _);

            int groupCountA = planar_keyA.Length;
            int groupCountB = planar_keyB.Length;

            // The groups hold references to the same Curve objects as the exploded arrays, not
            // copies, and keep each group's curves in exploded order.
            Curve[][] Crv_groupsA = ToJagged(Crv_A_exploded, keyA, groupCountA);
            Curve[][] Crv_groupsB = ToJagged(Crv_B_exploded, keyB, groupCountB);

            // Check if curves are linear
            bool[][] is_linear_crv_A = new bool[groupCountA][];
            // A linear rail segment later gets just two frames instead of one per sector. The move
            // into world XY is a plane-to-plane map, so it does not change this result.
            for (int i = 0; i < groupCountA; i++)
            {
                int inner_len = Crv_groupsA[i].Length;
                is_linear_crv_A[i] = new bool[inner_len];
                for (int j = 0; j < inner_len; j++)
                {
                    is_linear_crv_A[i][j] = Crv_groupsA[i][j].IsLinear(tol);
                }
            }

            // get inputs
            Plane planeB = ID_Tools_Class.curves_plane(Crv_B_exploded, 0.01);                           // get the plane of the input path curve
            // With an Origin given, the profiles' plane is re-based on that point, so the point
            // lands on the world origin after the transform.
            if (!no_origin) planeB.Origin = Origin;
            // Transform products apply the right-hand factor first: the profile plane is mapped
            // onto world XY, then Z is scaled to 0, which flattens every profile into that plane.
            Transform xformB = Transform.Scale(XY_Plane, 1, 1, 0) * Transform.PlaneToPlane(planeB, XY_Plane);     // plane to plane transform to get B into world XY, while flattening it
            ID_Tools_Class.TransformGeos(Crv_B_exploded, xformB);                                       // transform path curves into world XY
            Rhino.Geometry.GeometryBase[] Crv_B_geo = Crv_B_exploded;                            // Cast as geo for bbox utility
            BoundingBox Crv_B_bb = ID_Tools_Class.bb_union(Crv_B_geo);                   // BBox for Path curve

            if (no_origin)
            {
                // Without an Origin, the profiles are shifted so their box's max X, min Y and mid
                // Z sit at the world origin. A box spanning X 2..5 and Y -1..3 moves by -5 in X
                // and +1 in Y, ending at X -3..0 and Y 0..4.
                Transform to_path_origin = Transform.Translation(-Crv_B_bb.Max.X, -Crv_B_bb.Min.Y, -Crv_B_bb.Center.Z);
                ID_Tools_Class.TransformGeos(Crv_B_exploded, to_path_origin);
                Crv_B_bb.Transform(to_path_origin);
            }

            int[] capKey = new int[groupCountB];
            if (cap)
            {
                // With caps on, the box is rebuilt from the groups after clip_ends has trimmed the
                // unflagged ones, so vertical_step reflects the trimmed profiles.
                Crv_B_bb = BoundingBox.Unset;
                for (int i = 0; i < groupCountB; i++)
                {
                    if (planar_keyB[i])
                    {
                        Crv_B_geo = Crv_groupsB[i];
                        Crv_B_bb.Union(ID_Tools_Class.bb_union(Crv_B_geo));
                    }
                    else
                    {
                        Crv_groupsB[i] = clip_ends(Crv_groupsB[i]);
                        Crv_B_geo = Crv_groupsB[i];
                        BoundingBox tempBox = ID_Tools_Class.bb_union(Crv_B_geo);
                        Crv_B_bb.Union(tempBox);

                        // Ensure that the distance btwn start and end point is greater than some small number
                        if (tempBox.Max.Y - tempBox.Min.Y < tol)
                        {
                            double x_pt_0 = Crv_groupsB[i][0].PointAtStart.X;
                            Curve[] inner_arr = Crv_groupsB[i];
                            double x_pt_1 = inner_arr[inner_arr.Length - 1].PointAtEnd.X;
                            if (x_pt_0 < x_pt_1)
                            {
                                // rail is "descending" from start pt to end pt
                                capKey[i] = 1;  // cap at the start
                            }
                            else
                            {
                                // rail is "ascending" from start pt to end pt
                                capKey[i] = 2;  // cap at the end
                            }
                        }

                    }
                }
            }
            // Segment counts per profile group, taken after clip_ends so they match the trimmed
            // groups.
            int[] pathLengths = new int[groupCountB];
            for (int i = 0; i < groupCountB; i++)
            {
                pathLengths[i] = Crv_groupsB[i].Length;
            }





            // X width of the profile box. The rails are offset by this distance, and each frame
            // scales profiles by the measured gap over this width.
            double vertical_step = Crv_B_bb.Max.X - Crv_B_bb.Min.X;        // step width for each profile-level

            var crv_tree = new DataTree<Curve>();                                                       // final output tree of rail curves

            // One point per profile group, at its box's max X on the X axis. It is taken from the
            // untrimmed exploded curves and traces the rail-shaped curves sent to the Curves
            // output.
            Point3d[] edgePt = new Point3d[groupCountB];
            for (int i = 0; i < groupCountB; i++)
            {
                Crv_B_geo = ID_Tools_Class.items_by_key(Crv_B_exploded, keyB, i);
                BoundingBox Crv_edge_bb = ID_Tools_Class.bb_union(Crv_B_geo);
                edgePt[i] = new Point3d(Crv_edge_bb.Max.X, 0, 0);
            }



            // Cap key
            int[,] typeKey = new int[groupCountA, groupCountB];
            // typeKey is 1 when the rail group is flagged and the profile group is not, 2 when the
            // profile group is flagged and the rail group is not, and 0 otherwise. With cap off,
            // every entry stays 0.
            if (cap)
            {
                for (int i = 0; i < groupCountA; i++)
                {
                    bool closed = planar_keyA[i];                        // Is the curve index closed
                    int cap_start = closed ? 0 : 2;                     // set cap key value
                    int cap_end = closed == true ? 1 : 0;               // set cap key value
                    for (int j = 0; j < groupCountB; j++)
                    {
                        typeKey[i, j] = planar_keyB[j] ? cap_start : cap_end;    // Is the edge index closed
                    }
                }
            }






            Curve[] side_curves = new Curve[2];                                                         // used for smoothing ends of surfaces
            Point3d[] start_pts = new Point3d[_sectors];                                                // used for smoothing ends of surfaces
            Point3d[] end_pts = new Point3d[_sectors];                                                  // used for smoothing ends of surfaces

            Curve[] temp_rail_cached = new Curve[2];                                                    // cache temp rails
            Curve[] temp_rail = new Curve[_sectors];

            List<Brep> breps = new List<Brep>();
            for (int i = 0; i < groupCountA; i++)
            {
                Curve[] Sweep_curvesA = Crv_groupsA[i];                                                 // Each curve within the in input curve array
                int lenA = Sweep_curvesA.Length;

                Plane planeA = ID_Tools_Class.curves_plane(Sweep_curvesA, 0.01);         // Get the plane of the ith input
                Transform xformA_prelim = Transform.PlaneToPlane(planeA, XY_Plane);           // Transform ith input into global XY plane
                // This inverse returns all results from world XY back onto this rail group's
                // plane.
                Transform xformA_inv = Transform.PlaneToPlane(XY_Plane, planeA);              // Inverse transform the ith input, to be transformed later
                ID_Tools_Class.TransformGeos(Sweep_curvesA, xformA_prelim);                            // Transform the ith inputs

                bool[] is_linear_A = is_linear_crv_A[i];

                Curve[] Sweep_curvesA_offset = ID_Tools_Class.offset(Sweep_curvesA, -vertical_step, out var o, tol, tol * 5);
                ID_Tools_Class.disentangle(Sweep_curvesA_offset, 0.1, planar_keyA[i], 0.6, 0.01);

                // We now have both input arrays transformed into global XY plane.


                BoundingBox temp_bb = ID_Tools_Class.bb_union(Sweep_curvesA);
                // The rail group counts as flat when its Z extent in world XY is below tol; only
                // flat groups keep type 1 caps.
                bool isTransversal = (temp_bb.Max.Z - temp_bb.Min.Z) < tol;

                for (int j = 0; j < groupCountB; j++)
                {
                    // Drop closed-profile caps unless the profile group is flat.
                    if (typeKey[i, j] == 1 && !isTransversal)
                    {
                        typeKey[i, j] = 0;
                    }
                }

                // Reused for each profile group to hold the one or two cap breps before they are
                // appended to the surfaces.
                Brep[] Brep_list_temp = new Brep[2];                                                // cache brep profiles

                Curve[][] start_caps = new Curve[groupCountB][];
                Curve[][] end_caps = new Curve[groupCountB][];

                // Dynamically allocate caps
                for (int j = 0; j < groupCountB; j++)
                {
                    if (typeKey[i, j] == 1)
                    {
                        start_caps[j] = new Curve[lenA];
                        end_caps[j] = new Curve[lenA];
                    }
                    else if (typeKey[i, j] == 2)
                    {
                        end_caps[j] = new Curve[pathLengths[j]];
                        start_caps[j] = new Curve[pathLengths[j]];
                    }
                }


                List<Curve>[] ds_profiles = new List<Curve>[groupCountB];
                Brep[][] ds_surface = new Brep[groupCountB][];
                for (int j = 0; j < groupCountB; j++)
                {
                    // One slot per rail segment and profile segment, indexed edge_ix * subCount +
                    // j. With 3 rail segments and 4 profile segments, rail segment 2 with profile
                    // segment 1 sits at 9 of 12 slots. A failed surface leaves a null.
                    ds_surface[j] = new Brep[pathLengths[j] * lenA];
                    ds_profiles[j] = new List<Curve>();
                }

                int last_edge_ix = lenA - 1;

                // precompute transformations for profiles
                Transform[][] transforms = new Transform[lenA][];
                Vector3d[] tan_start = new Vector3d[lenA];
                Vector3d[] tan_end = new Vector3d[lenA];
                Transform t0 = Transform.Unset;
                Transform tN = Transform.Unset;
                // Frames for every rail segment are built before any surface, so that neighbouring
                // segments can share their boundary frames.
                for (int p = 0; p < lenA; p++)
                {
                    bool is_linear = is_linear_A[p];
                    int count = is_linear ? 2 : _sectors;
                    transforms[p] = new Transform[count];

                    if (is_linear)
                    {
                        ComputeTransforms(Sweep_curvesA[p], Sweep_curvesA_offset[p], vertical_step, transforms[p]);
                    }
                    else
                    {
                        // End tangents are kept only for nonlinear segments; linear segments use a
                        // control-point fit that does not read them.
                        Vector3d local_start_tangent = Sweep_curvesA[p].TangentAtStart;
                        Vector3d local_end_tangent = Sweep_curvesA[p].TangentAtEnd;
                        tan_start[p] = local_start_tangent;
                        tan_end[p] = local_end_tangent;
                        for (int j = 0; j < _sectors; j++)
                        {
                            // Each nonlinear frame has its origin on the rail, its X axis pointing
                            // from the offset point toward the rail, and its Y axis toward world
                            // Z, so a profile's XY plane stands upright along the rail.
                            Sweep_curvesA[p].NormalizedLengthParameter(crv_param[j], out t);
                            Point3d ptA = Sweep_curvesA[p].PointAt(t);
                            Sweep_curvesA_offset[p].NormalizedLengthParameter(crv_param[j], out t);
                            Point3d ptB = Sweep_curvesA_offset[p].PointAt(t);

                            Vector3d axisVec = (ptA - ptB);

                            transforms[p][j] = Transform.PlaneToPlane(XY_Plane, new Plane(ptA, axisVec, Zvec));
                            double dist = ptA.DistanceTo(ptB);
                            // Where the measured gap differs from vertical_step by more than 0.1%,
                            // the profile is first scaled in X by their ratio. A gap of 12 against
                            // a width of 10 gives a scale of 1.2.
                            if (Math.Abs((dist / vertical_step) - 1) > 1e-3)
                            {
                                transforms[p][j] = transforms[p][j] * Transform.Scale(XY_Plane, dist / vertical_step, 1, 1);
                            }
                        }
                    }

                    // Each later segment's first frame is replaced by the previous segment's last
                    // frame, so neighbouring sweeps meet on the same section. For a flagged rail
                    // group, the last frame of the last segment becomes the very first frame,
                    // which closes the loop.
                    if (p == 0)
                    {
                        t0 = transforms[p][0];
                    }
                    else
                    {
                        // Force connectivity in all sections
                        transforms[p][0] = tN;
                    }

                    // ensure closed
                    if (p == lenA - 1 && planar_keyA[i])
                    {
                        transforms[p][count - 1] = t0;
                    }
                    else
                    {
                        tN = transforms[p][count - 1];
                    }
                }


                // Generate edge curves and surfaces
                for (int edge_ix = 0; edge_ix < lenA; edge_ix++)
                {
                    bool is_linear = is_linear_A[edge_ix];
                    int count = is_linear ? 2 : _sectors;
                    int count_minus_one = count - 1;
                    Transform[] local_transforms = transforms[edge_ix];
                    Vector3d local_start_dir = tan_start[edge_ix];
                    Vector3d local_end_dir = tan_end[edge_ix];
                    for (int crv_ix = 0; crv_ix < groupCountB; crv_ix++)
                    {
                        Curve[] subcurves = Crv_groupsB[crv_ix];
                        int subCount = pathLengths[crv_ix];
                        Curve prefixSeamCurve = null;
                        Curve suffixSeamCurve = null;
                        bool capRail = typeKey[i, crv_ix] == 2;

                        for (int j = 0; j < subCount; j++)
                        {
                            Curve crv = subcurves[j];

                            // Prepare for linear transformation
                            if (crv is ArcCurve) crv = crv.ToNurbsCurve();

                            // Placed copies go into one of two reused arrays, sized for two frames
                            // or for _sectors frames. New curves are created on each pass, so
                            // references stored earlier stay intact.
                            Curve[] edge_curves = is_linear ? temp_rail_cached : temp_rail;

                            for (int k = 0; k < count; k++)
                            {
                                edge_curves[k] = crv.DuplicateCurve();
                                edge_curves[k].Transform(local_transforms[k]);
                                // Type 2 caps take the copy at the first frame of the first rail
                                // segment and the copy at the last frame of the last rail segment.
                                if (edge_ix == 0 && k == 0 && capRail)
                                {
                                    start_caps[crv_ix][j] = edge_curves[k];
                                }
                                if (edge_ix == last_edge_ix && k == count_minus_one && capRail)
                                {
                                    end_caps[crv_ix][j] = edge_curves[k];
                                }
                            }

                            bool isFirstSegment = j == 0;
                            bool isLastSegment = j == subCount - 1;
                            // The last segment of a flagged profile group reuses the first
                            // segment's start side as its end side, which closes the seam.
                            bool build_end_side = !isLastSegment || !planar_keyB[crv_ix];

                            Curve start_side;
                            // Only the first profile segment traces a fresh start side. Later
                            // segments reuse the previous segment's end side, so adjoining
                            // surfaces share one boundary curve.
                            if (isFirstSegment)
                            {
                                start_side = BuildAndSmoothSide(crv.PointAtStart, start_pts, count, is_linear, local_start_dir, local_end_dir, local_transforms);
                                prefixSeamCurve = start_side;
                            }
                            else
                            {
                                // If not first, reuse the previous segment's end side
                                start_side = suffixSeamCurve;
                            }

                            Curve end_side;
                            if (build_end_side)
                            {
                                end_side = BuildAndSmoothSide(crv.PointAtEnd, end_pts, count, is_linear, local_start_dir, local_end_dir, local_transforms);
                                suffixSeamCurve = end_side;
                            }
                            else
                            {
                                end_side = prefixSeamCurve;
                            }

                            side_curves[0] = start_side;
                            side_curves[1] = end_side;


                            // Network surface
                            var output = NurbsSurface.CreateNetworkSurface(side_curves, 3, 3, edge_curves, 3, 3, smallnum, smallnum, tol, out _);
                            Brep bh = output?.ToBrep();

                            int k1 = edge_ix * subCount + j;
                            ds_surface[crv_ix][k1] = bh;
                            // For type 1, each rail segment contributes a copy of the first
                            // segment's start side and of the last segment's end side, so each cap
                            // outline runs around the whole rail group.
                            if (typeKey[i, crv_ix] == 1)
                            {
                                if (isFirstSegment)
                                {
                                    start_caps[crv_ix][edge_ix] = start_side.DuplicateCurve();
                                }
                                if (isLastSegment)
                                {
                                    end_caps[crv_ix][edge_ix] = end_side.DuplicateCurve();
                                }
                            }

                            ds_profiles[crv_ix].AddRange(edge_curves);
                        }

                        // The rail-shaped output curve is traced through edgePt using the
                        // start_pts buffer, moved back to the rail plane and filed under the
                        // profile group's branch. One curve is added per rail segment.
                        Curve rail_curve = BuildAndSmoothSide(edgePt[crv_ix], start_pts, count, is_linear, local_start_dir, local_end_dir, local_transforms);
                        rail_curve.Transform(xformA_inv);
                        crv_tree.Add(rail_curve, new GH_Path(crv_ix));
                    }
                }







                // Loop through each end, and generate an end-cap if needed
                for (int j = 0; j < groupCountB; j++)
                {
                    int capsAdded = 0;

                    // Determine the number of caps, to be added later, initialize array.
                    if (typeKey[i, j] == 1)
                    {
                        if (capKey[j] == 0)
                        {
                            Brep_list_temp[0] = Brep.CreatePlanarBreps(start_caps[j], tol)[0];
                            Brep_list_temp[1] = Brep.CreatePlanarBreps(end_caps[j], tol)[0];
                            capsAdded = 2;
                        }
                        else if (capKey[j] == 1)
                        {
                            Brep_list_temp[0] = Brep.CreatePlanarBreps(start_caps[j], tol)[0];
                            capsAdded = 1;
                        }
                        else
                        {
                            Brep_list_temp[0] = Brep.CreatePlanarBreps(end_caps[j], tol)[0];
                            capsAdded = 1;
                        }
                    }
                    else if (typeKey[i, j] == 2)
                    {
                        Brep_list_temp[0] = Brep.CreatePlanarBreps(start_caps[j], tol)[0];
                        Brep_list_temp[1] = Brep.CreatePlanarBreps(end_caps[j], tol)[0];
                        capsAdded = 2;
                    }

                    Brep[] cur_surface = ds_surface[j];
                    int surfaceLen = cur_surface.Length;
                    // Surfaces and any caps are concatenated so they can be joined in a single
                    // call.
                    Brep[] final_cur_surface = new Brep[surfaceLen + capsAdded];
                    Array.Copy(cur_surface, 0, final_cur_surface, 0, surfaceLen);
                    if (capsAdded > 0)
                    {
                        Array.Copy(Brep_list_temp, 0, final_cur_surface, surfaceLen, capsAdded);
                    }


                    // Keeps every piece of the join and skips a surface that failed (null); a
                    // single piece skips joining.
                    foreach (Brep united in (final_cur_surface.Length == 1) ? final_cur_surface : Brep.JoinBreps(final_cur_surface, smallnum, tol) ?? new Brep[0])
                    {
                        if (united == null) continue;
                        united.Transform(xformA_inv);
                        breps.Add(united);
                    }

                    // The placed profiles are moved back to the rail plane as well and kept for
                    // the preview.
                    ID_Tools_Library.ID_Tools_Class.TransformGeos(ds_profiles[j], xformA_inv);
                    profile_curves.AddRange(ds_profiles[j]);
                }
            }
            DA.SetDataList(0, breps);
            // The surfaces go out as one flat list, and the rail-shaped curves as a tree with one
            // branch per profile group.
            DA.SetDataTree(1, crv_tree);
        }

        /// <summary>
        /// Groups the flat curves by key with one counting pass and one fill pass, keeping input
        /// order within each group. Keys {1,0,1} with 2 groups give group 0 = {flat[1]} and group 1
        /// = {flat[0], flat[2]}. Every key must lie in 0..groupCount-1, and a group that no key
        /// names gets an empty array.
        /// </summary>
        public static Curve[][] ToJagged(Curve[] flat, int[] keys, int groupCount)
        {
            // Count items per key
            int[] counts = new int[groupCount];
            for (int i = 0; i < keys.Length; i++)
            {
                counts[keys[i]]++;
            }

            // Allocate buffer and index tracker
            Curve[][] output = new Curve[groupCount][];
            for (int i = 0; i < groupCount; i++)
            {
                output[i] = new Curve[counts[i]];
            }

            int[] idx = new int[groupCount];

            // Distribute curves into the appropriate group
            for (int i = 0; i < keys.Length; i++)
            {
                int k = keys[i];
                output[k][idx[k]++] = flat[i];
            }

            return output;
        }
        /// <summary>
        /// Fills buffer[0] and buffer[1] with the start and end frames of a linear rail segment,
        /// built like the per-sector frames: origin on crvA, X axis from crvB toward crvA, Y axis
        /// toward world Z. The squared gap is compared with depth squared, using 0.002 times depth
        /// squared as tolerance. For depth 10 that tolerance is 0.2, so a gap of 10.005 (squared
        /// 100.1) is left alone, while 10.5 (squared 110.25) scales X by 1.05.
        /// </summary>
        public static void ComputeTransforms(Curve crvA, Curve crvB, double depth, Transform[] buffer)
        {
            Plane XY_Plane = Plane.WorldXY;
            Vector3d Zvec = Vector3d.ZAxis;
            double vertical_scale = 1.0 / depth;

            // Compute distance and vector of start and end
            double depth_squared = depth * depth;
            double tol = 0.002 * depth_squared;

            // Start point transform
            Point3d A = crvA.PointAtStart;
            Point3d B = crvB.PointAtStart;
            Vector3d axisVec = B - A;
             
            Transform t0 = Transform.PlaneToPlane(XY_Plane, new Plane(A, -axisVec, Zvec));
            double dist_squared = A.DistanceToSquared(B);

            // If the distance is unacceptable, do a proportional scale along X
            if (Math.Abs(dist_squared - depth_squared) > tol)
            {
                double dist = Math.Sqrt(dist_squared);
                t0 *= Transform.Scale(XY_Plane, dist * vertical_scale, 1, 1);
            }
            buffer[0] = t0;

            // End point transform
            A = crvA.PointAtEnd;
            B = crvB.PointAtEnd;
            axisVec = B - A;

            Transform t1 = Transform.PlaneToPlane(XY_Plane, new Plane(A, -axisVec, Zvec));
            dist_squared = A.DistanceToSquared(B);

            // If the distance is unacceptable, do a proportional scale along X
            if (Math.Abs(dist_squared - depth_squared) > tol)
            {
                double dist = Math.Sqrt(dist_squared);
                t1 *= Transform.Scale(XY_Plane, dist * vertical_scale, 1, 1);
            }
            buffer[1] = t1;
        }
        /// <summary>
        /// Places basePt in each of the first count frames, writing into the shared pts buffer. It
        /// then fits a control-point curve for linear rails, or a degree-3 interpolated curve with
        /// the rail's end tangents otherwise, and passes the result to smooth_crv_ends. pts is
        /// sized by sectors while linear rails use only 2 frames, so only the first count points
        /// are copied for the fit.
        /// </summary>
        public static Curve BuildAndSmoothSide(Point3d basePt, Point3d[] pts, int count, bool is_linear, Vector3d startVec, Vector3d endVec, Transform[] xforms)
        {
            for (int i = 0; i < count; i++)
            {
                pts[i] = basePt;
                pts[i].Transform(xforms[i]);
            }

            Point3d[] ptsCopy = new Point3d[count];
            Array.Copy(pts, ptsCopy, count);

            Curve crvReturn;
            if (is_linear)
            {
                crvReturn = Curve.CreateControlPointCurve(ptsCopy);
            }
            else
            {
                crvReturn = Curve.CreateInterpolatedCurve(ptsCopy, 3, CurveKnotStyle.Uniform, startVec, endVec);
            }

            return ID_Tools_Class.smooth_crv_ends(crvReturn);
        }
        /// <summary>
        /// Drops a first or last segment that is linear and level in Y (within 0.001). With four
        /// segments and both end jogs, segments 1 and 2 remain. An array of zero or one curve
        /// returns unchanged.
        /// </summary>
        public static Curve[] clip_ends(Curve[] crvs)
        {
            int len = crvs.Length;
            if (len <= 1)
            {
                // Only zero or one segment present, so return unchanged.
                return crvs;
            }

            bool hasLeadJog = false;
            bool hasTrailJog = false;

            // Check the start cap: a horizontal segment with no arc.
            Curve first = crvs[0];
            if (Math.Abs(first.PointAtStart.Y - first.PointAtEnd.Y) < 0.001 && first.IsLinear(0.01))
            {
                hasLeadJog = true;
            }

            // Check the end cap similarly.
            Curve last = crvs[len - 1];
            if (Math.Abs(last.PointAtStart.Y - last.PointAtEnd.Y) < 0.001 && last.IsLinear(0.01))
            {
                hasTrailJog = true;
            }

            // Special case: only two segments and both are horizontal jogs
            if (len == 2 & hasLeadJog & hasTrailJog)
            {
                // Compare the x-values of the two segments to decide which to remove
                if (first.PointAtStart.X < last.PointAtStart.X)
                {
                    hasTrailJog = false;  // Prefer to drop the last segment
                }
                else
                {
                    hasLeadJog = false;   // Otherwise drop the first
                }
            }

            // Compute the new array length by subtracting 1 for each jog we'll drop.
            int trimCount = hasLeadJog ? 1 : 0;
            int newLen = (hasTrailJog ? (len - 1) : len) - trimCount;

            // If no segments were dropped, just return the original array.
            if (newLen == len)
                return crvs;

            // Otherwise allocate and copy the middle range.
            Curve[] result = new Curve[newLen];
            // The copy starts past a dropped first segment; dropping both ends of 4 gives newLen
            // 2, taken from index 1.
            Array.Copy(crvs, trimCount, result, 0, newLen);
            return result;
        }
        /// <summary>
        /// Draws the profiles placed during the last solve in white, on top of the default wires.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            for (int i = 0; i < profile_curves.Count; i++)
            {
                args.Display.DrawCurve(profile_curves[i], System.Drawing.Color.White);
            }
        }


        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.Sweep; } }
        public override Guid ComponentGuid
        { get { return new Guid("C52F60C7-4ED5-4CC5-9210-D6523BDAFDA0"); } }
    }
}
