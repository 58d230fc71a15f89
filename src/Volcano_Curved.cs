/*
 * Builds a ramped protrusion on a Brep from a chain of profile curves and outputs the joined solid
 * along with its construction curves. SolveInstance keeps only the first curve group reported by
 * sort_crvs. It moves that group, the optional outer curves and a copy of the Brep into WorldXY,
 * mirroring when the Brep lies below, and gets bottom curves on the Brep either by offsetting the
 * profile or from the outer curves. At matching points along the profile and bottom curves it
 * builds a blend rail and an optional fillet curve, and edge_srf turns each segment's rails into
 * network surfaces. Those surfaces, an optional planar cap and the split Brep faces are joined and
 * moved back to the profile's plane, while the density, cap and offset-mode menu fields persist
 * through Write and Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ID_Tools {
    public class Volcano_Curved : GH_Component {
        /// <summary>
        /// When set, the Offset input is read as a distance inward from the Brep's bounding-box
        /// edge instead of outward from the profile; see the handling after offset_max.
        /// </summary>
        private bool from_edge;
        /// <summary>
        /// Index into labels; SolveInstance maps it to a sample count per segment (1→21, 2→16,
        /// 3→12, 4→7, anything else→32), so the default 3 gives 12.
        /// </summary>
        private int setting = 3;
        /// <summary>
        /// The numbers in these labels are the same sample counts SolveInstance uses, so the two
        /// must be kept in step.
        /// </summary>
        private readonly string[] labels = { "Max 32", "High 21", "Medium 16", "Low 12", "Min 7" };
        /// <summary>
        /// When true a planar face is built from the top curves to close the protrusion.
        /// </summary>
        private bool cap = true;
        public Volcano_Curved()
            : base("Curved Volcano", "Volcano Curved",
                  "Create a protursion with a curve ramped blended surface",
                  "Design", "3D Forms") {
        }
        protected override string HelpDescription {
            get {
                return @"<html><body><h1>Curved Volcano Help</h1><p>Creates a curved, ramped protrusion from a base geometry using profile curves. This component blends a surface into a volcano-like shape with customizable transitions.</p><p>Key features:
<ul>
    <li><b>Blending:</b> Uses weighted profiles to smoothly transition between the base geometry and the protrusion.</li>
    <li><b>Edge Control:</b> Adjust the angle, fillet radius, and blend weights of the top edge for specific curvature requirements.</li>
    <li><b>Geometry:</b> Supports optional external boundaries and offsets to define the shape's limits.</li>
    <li><b>Capping:</b> Includes a toggle to close (cap) the top face of the generated geometry.</li>
</ul></p></body> </html>";
            }
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddBrepParameter("Brep", "brep", "The main geometry", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "curves", "Main profile of the volcano", GH_ParamAccess.list);
            pManager.AddCurveParameter("Outer", "outer", "Optional external boundary profile", GH_ParamAccess.list);
            pManager.AddNumberParameter("Offset", "offset", "Distance offset", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "angle", "Angle of the blend at the top edge", GH_ParamAccess.item);
            pManager.AddNumberParameter("Blend A", "blendA", "Weight of the blend at the top", GH_ParamAccess.item);
            pManager.AddNumberParameter("Blend B", "blendB", "Weight of the blend at the bottom", GH_ParamAccess.item);
            pManager.AddNumberParameter("Fillet", "fillet", "Top edge fillet radius", GH_ParamAccess.item);
            pManager.AddNumberParameter("Blend", "blend", "Blend on the edge fillet", GH_ParamAccess.item, 0.68);
            // Every input is optional to Grasshopper, yet SolveInstance still returns with no
            // output unless a Brep and at least one curve arrive.
            for (int i = 0; i < pManager.ParamCount; i++) pManager[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddBrepParameter("Brep", "brep", "Final geometry", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Planes", "planes", "Planes for orientation", GH_ParamAccess.list);
            pManager.AddCurveParameter("Top Curves", "top_crv", "Top profiles", GH_ParamAccess.list);
            pManager.AddCurveParameter("Mid Curves", "mid_crv", "Middle profiles", GH_ParamAccess.list);
            pManager.AddCurveParameter("Bottom Curves", "bot_crv", "Bottom profiles", GH_ParamAccess.list);
            pManager.AddCurveParameter("Fillet Curves", "fillets", "Fillet curves (for checking curvature)", GH_ParamAccess.list);
            pManager.AddCurveParameter("Side Curves", "sides", "Side curves (for checking curvature)", GH_ParamAccess.list);
        }
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu) {
            base.AppendAdditionalComponentMenuItems(menu);
            for (var i = 0; i < labels.Length; i++) {
                // idx is copied per iteration so each handler keeps its own index; choosing the
                // already checked entry does nothing, any other stores it and recomputes.
                var idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) => { if (setting != idx) { setting = idx; ExpireSolution(true); } }, true, setting == idx);
            }

            Menu_AppendSeparator(menu);
            // Each toggle records an undo event before flipping its field and expiring the
            // solution.
            Menu_AppendItem(menu, "Cap", (s, e) => { RecordUndoEvent("Cap Toggle"); cap = !cap; ExpireSolution(true); }, true, cap);
            Menu_AppendItem(menu, "From Edge", (s, e) => { RecordUndoEvent("From Edge Toggle"); from_edge = !from_edge; ExpireSolution(true); }, true, from_edge);

        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer) {
            // The three menu fields are stored under fixed keys that Read must match.
            writer.SetInt32("s", setting);
            writer.SetBoolean("cap", cap);
            writer.SetBoolean("from_edge", from_edge);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader) {
            // TryGet leaves a field at its current value when the key is absent, so files without
            // these entries keep the defaults.
            reader.TryGetInt32("s", ref setting);
            reader.TryGetBoolean("cap", ref cap);
            reader.TryGetBoolean("from_edge", ref from_edge);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            Message = "";
            const double TOL = 0.0001;
            // These counts reach edge_srf as its number of cross sections: 7 for side surfaces, 2
            // (a straight loft) for the fillet surface when Blend is zero, 4 when Blend is
            // negative.
            const int SIDE_LOFT_TYPE = 7;
            const int NO_FILLET_SIDE_LOFT_TYPE = 2;
            const int NEG_FILLET_SIDE_LOFT_TYPE = 4;
            var inter = new Interval(0, 1);

            var brep = default(Brep);
            var rails = new List<Curve>();
            var sides = new List<Curve>();
            var offset = 0.0;
            var angle = 0.0;
            var weightA = 0.5;
            var weightB = 0.5;
            var fillet = 0.0;
            var blend = 0.68;

            if (!DA.GetData(0, ref brep) || !DA.GetDataList(1, rails)) return;
            // The copy is transformed in place below, so the incoming Brep is not altered.
            brep = brep.DuplicateBrep();
            // Outer curves are used only when supplied and when their count equals the profile
            // group's count; otherwise the profile is offset.
            var bool_no_sides = !DA.GetDataList(2, sides);
            DA.GetData(3, ref offset);
            DA.GetData(4, ref angle);
            DA.GetData(5, ref weightA);
            DA.GetData(6, ref weightB);

            var bool_no_fillet = !DA.GetData(7, ref fillet);
            DA.GetData(8, ref blend);

            // Blend picks both the fillet curve shape below and the fillet surface's section
            // count: positive gives blend curves, zero lines, negative arcs.
            var loft_type = SIDE_LOFT_TYPE;
            if (blend == 0.0) loft_type = NO_FILLET_SIDE_LOFT_TYPE;
            else if (blend < 0.0) loft_type = NEG_FILLET_SIDE_LOFT_TYPE;
            var blendType = BlendContinuity.Curvature;

            // A missing, negative or zero fillet all end as fillet 0 with bool_no_fillet set,
            // which skips fillet curves and fillet surfaces.
            if (bool_no_fillet || fillet < 0) fillet = 0;
            if (fillet == 0) bool_no_fillet = true;

            var xy = Plane.WorldXY;
            var zAxis = Vector3d.ZAxis;

            var toplanar = rails.ToArray();

            var n_toplanar = toplanar.Length;

            // The result holds one group index per curve; only group 0 is built, while planes is
            // sized for every distinct group.
            var par_toplanar = ID_Tools_Library.ID_Tools_Class.sort_crvs(toplanar, out _, out _, out _);
            var uniqueGroups = new HashSet<int>(par_toplanar);
            var planes = new Plane[uniqueGroups.Count];
            var group_ID = 0;
            var group_n = 0;
            var group = new Curve[n_toplanar];
            // Collects group 0's curves in input order, then trims the array to the number found.
            for (var i = 0; i < n_toplanar; i++) {
                if (par_toplanar[i] == group_ID) group[group_n++] = toplanar[i];
            }
            if (n_toplanar != group_n) Array.Resize(ref group, group_n);
            var single = group_n == 1;

            ID_Tools_Library.ID_Tools_Class.sort_crvs(group, out _, out _, out _);

            for (var i = 0; i < group_n; i++) {
                // Nearly straight curves become exact lines between their ends, so the linearity
                // test at sampling treats them as lines and gives them two samples.
                if (group[i].IsLinear(TOL)) group[i] = new LineCurve(group[i].PointAtStart, group[i].PointAtEnd);
            }

            // The fitted plane is the working frame: toXy moves geometry into WorldXY, toOr moves
            // it back at the end, and toMir flips across XY.
            var plane = ID_Tools_Library.ID_Tools_Class.curves_plane(group, 0.01);
            planes[group_ID] = plane;
            var toXy = Transform.PlaneToPlane(plane, xy);
            var toOr = Transform.PlaneToPlane(xy, plane);
            var toMir = Transform.Mirror(xy);

            ID_Tools_Library.ID_Tools_Class.TransformGeos(group, toXy);
            if (!bool_no_sides) {
                ID_Tools_Library.ID_Tools_Class.TransformGeos(sides, toXy);
                // Scaling Z by zero flattens the outer curves onto the XY plane.
                ID_Tools_Library.ID_Tools_Class.TransformGeos(sides, Transform.Scale(xy, 1, 1, 0));
            }
            brep.Transform(toXy);

            var Bbox_brep = brep.GetBoundingBox(true);
            var objective = Bbox_brep.Center;
            // A Brep whose box center lies below Z=0 is mirrored so later steps always see it on
            // the positive side; a second mirror at the end restores it, since a mirror is its own
            // inverse.
            var isbelow0 = objective.Z < 0;
            if (isbelow0) brep.Transform(toMir);

            var group_bb = ID_Tools_Library.ID_Tools_Class.bb_union(group);
            var bbox = brep.GetBoundingBox(true);
            var offset_0 = offset_max(bbox, group_bb);
            // From-edge example: offset_0 = 2 and input 0.5 give offset 1.5; input -0.1 becomes
            // 0.1, is raised to the minimum 0.15, and gives 1.85.
            if (from_edge) {
                offset = Math.Abs(offset);
                if (offset < 0.15) offset = 0.15;
                offset = offset_0 - offset;
            }

            // Shrinking the box by 0.1 per side makes bottom curves within 0.1 of the Brep's box
            // edge fail the inside test below.
            bbox.Inflate(-0.1);
            var top = bool_no_sides || sides == null || sides.Count != group_n ? ID_Tools_Library.ID_Tools_Class.offset(group, offset, out _, 0.01, 0.05) : sides.ToArray();
            var top_bb = ID_Tools_Library.ID_Tools_Class.bb_union(top);

            // On failure the mirror and plane transforms are undone and only the Brep, profile and
            // bottom curves are output, so the stray curves stay visible.
            if (!ID_Tools_Library.ID_Tools_Class.boxboxinside(bbox, top_bb, true, true, false)) {
                Message = "Outside Brep";

                if (isbelow0) {
                    brep.Transform(toMir);
                    ID_Tools_Library.ID_Tools_Class.TransformGeos(group, toMir);
                    ID_Tools_Library.ID_Tools_Class.TransformGeos(top, toMir);
                }

                brep.Transform(toOr);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(group, toOr);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(top, toOr);

                DA.SetData(0, brep);
                DA.SetDataList(1, null);
                DA.SetDataList(2, null);
                DA.SetDataList(3, group);
                DA.SetDataList(4, top);
                DA.SetDataList(5, null);
                DA.SetDataList(6, null);
                return;
            }

            // noban is true when the bottom curves' XY box matches the profile's within 0.001,
            // meaning no ramp width; rails are then straight lines rather than blends.
            var noban = IsClose_xy(group_bb.Min, top_bb.Min, 0.001) && IsClose_xy(group_bb.Max, top_bb.Max, 0.001);
            // Top curves sit inward from the profile by the fillet radius; with no fillet this
            // offset distance is zero.
            var planetop = ID_Tools_Library.ID_Tools_Class.offset(group, -fillet, out _, 0.01, 0.05);

            // Slot use: i holds segment i's side surface, group_n*2+i its fillet surface,
            // group_n*3 the cap, and loop a face set from separate_brepfaces; null slots are
            // skipped when joining.
            var brp = new Brep[group_n * 3 + 3];
            var loop = group_n * 3 + 1;
            ID_Tools_Library.ID_Tools_Class.separate_brepfaces(brep, top, zAxis, out var no_loop, out brp[loop], out _);
            // A single bottom curve gets domain 0..1 so the guide points at 0 and 0.15 are fixed
            // fractions of it before projection replaces it.
            if (single) top[0].Domain = inter;

            var guide_pts = new[] { top[0].PointAt(0), top[0].PointAt(0.15) };

            // Bottom curves are projected onto no_loop along Z; no_loop is the face set used for
            // every later face lookup.
            for (var i = 0; i < group_n; i++) top[i] = ID_Tools_Library.ID_Tools_Class.project_closest(top[i], no_loop, zAxis, TOL);
            ID_Tools_Library.ID_Tools_Class.match_sort_crvs(group, top, false);

            // Projection may shift a single curve's seam or direction: the seam moves to where the
            // first guide point lands, the domain resets to 0..1, and if the second guide point
            // (at 0.15 before) now lies past 0.5 the curve is reversed.
            if (single) {
                var partLen = guide_pts.Length;
                var projected_pts = new Point3d[partLen];
                for (var i = 0; i < partLen; i++) projected_pts[i] = ID_Tools_Library.ID_Tools_Class.project_point(guide_pts[i], no_loop, zAxis);

                top[0].ClosestPoint(projected_pts[0], out var p);

                top[0].ChangeClosedCurveSeam(p);
                top[0].Domain = inter;

                top[0].ClosestPoint(projected_pts[1], out var t0);

                if (t0 > 0.5) top[0].Reverse();
            }

            var up_grid = 32;
            if (setting == 1) up_grid = 21;
            else if (setting == 2) up_grid = 16;
            else if (setting == 3) up_grid = 12;
            else if (setting == 4) up_grid = 7;

            // One closed curve forms a single segment all the way round, so it gets 2n+1 samples;
            // the default 12 becomes 25.
            if (single) up_grid = up_grid * 2 + 1;

            // Short downward segment used as the blend target at each profile point, tilted about
            // X by Angle in degrees. It is moved into each sample's frame and back, so it must be
            // back here after every use.
            var toblend = new LineCurve(Point3d.Origin, new Point3d(0, 0, -0.1));
            if (angle != 0) toblend.Transform(Transform.Rotation(-(angle / 180) * Math.PI, Vector3d.XAxis, Point3d.Origin));

            var rail_grid = new Curve[group_n][];
            var local_grid = new Curve[group_n][];
            var par_grid = new double[group_n][];
            var divisions = new int[group_n];
            for (var j = 0; j < group_n; j++) {
                // A segment whose profile and bottom curve are both straight needs only its two
                // end rails; otherwise samples are even in normalized length, e.g. 12 samples at
                // steps of 1/11.
                var pt_num = group[j].IsLinear(0.001) && top[j].IsLinear(0.001) ? 2 : up_grid;
                divisions[j] = pt_num;
                par_grid[j] = new double[pt_num];
                var step = 1.0 / (pt_num - 1.0);
                for (var i = 0; i < pt_num; i++) par_grid[j][i] = i * step;
            }

            var face_index = 0;
            for (var i = 0; i < group_n; i++) {
                var ptnum = divisions[i];
                var parameters = par_grid[i];
                rail_grid[i] = new Curve[ptnum];
                local_grid[i] = new Curve[ptnum];
                for (var j = 0; j < ptnum; j++) {
                    // The last sample takes the exact end point rather than normalized length 1,
                    // so neighbouring segments meet exactly.
                    var pt0 = j == ptnum - 1 ? group[i].PointAtEnd : group[i].PointAtNormalizedLength(parameters[j]);
                    var pt1 = j == ptnum - 1 ? top[i].PointAtEnd : top[i].PointAtNormalizedLength(parameters[j]);

                    // vec0 is the horizontal direction from profile point to bottom point; de0
                    // stands upright along it, and mapping WorldYZ onto de0 sends the segment's Y
                    // to vec0 and Z to Z.
                    var vec0 = new Vector3d(pt1.X - pt0.X, pt1.Y - pt0.Y, 0);
                    var de0 = new Plane(pt0, vec0, zAxis);
                    var toLocal = Transform.PlaneToPlane(Plane.WorldYZ, de0);
                    var fromLocal = Transform.PlaneToPlane(de0, Plane.WorldYZ);
                    toblend.Transform(toLocal);
                    Curve toedge;
                    if (!noban) {
                        // The previous face is reused while pt1 lies within 0.1 of it (squared
                        // distance 0.01); otherwise the nearest component of the whole face set
                        // within 0.1 gives the new face index.
                        if (!no_loop.Faces[face_index].ClosestPoint(pt1, out var u, out var v) || pt1.DistanceToSquared(no_loop.Faces[face_index].PointAt(u, v)) > 0.01) {
                            no_loop.ClosestPoint(pt1, out _, out var compIndex, out _, out _, 0.1, out _);
                            face_index = compIndex.Index;
                        }
                        // The proxy lies on the face at pt1 along vec0; after reversal its end is
                        // the blend start, so the rail runs from pt1 on the Brep to pt0 with
                        // curvature continuity, using Blend A and Blend B as weights.
                        var proxy = ID_Tools_Library.ID_Tools_Class.GetSurfaceProxyCurve(no_loop.Faces[face_index], pt1, vec0);
                        proxy.Reverse();
                        toedge = Curve.CreateBlendCurve(proxy, toblend, blendType, weightA, weightB);
                        clean_blend_crv(ref toedge);
                    }else {
                        toedge = new LineCurve(pt1, pt0);
                    }

                    // Shortened by the fillet distance; the rail's new end is where the fillet
                    // curve begins.
                    ID_Tools_Library.ID_Tools_Class.shorten_curve(ref toedge, fillet, true);
                    rail_grid[i][j] = toedge;

                    // Undoes toLocal so toblend returns to its base position; without this each
                    // sample's frame would stack on the last.
                    toblend.Transform(fromLocal);

                    if (!bool_no_fillet) {
                        // pt4 is the matching point on the top curve, pt5 the rail end, and vec1
                        // the horizontal direction from pt5 to pt4.
                        var pt4 = j == ptnum - 1 ? planetop[i].PointAtEnd : planetop[i].PointAtNormalizedLength(parameters[j]);
                        var pt5 = toedge.PointAtEnd;
                        var vec1 = new Vector3d(pt4.X - pt5.X, pt4.Y - pt5.Y, 0);
                        if (blend > 0) {
                            // A short segment from pt4 continuing along vec1 sets the blend's end
                            // tangent; Blend serves as both bulge weights.
                            var end2 = new LineCurve(pt4, pt4 + vec1 * 0.1);
                            local_grid[i][j] = Curve.CreateBlendCurve(toedge, end2, blendType, blend, blend);
                        }else if (blend == 0) {
                            local_grid[i][j] = new LineCurve(pt5, pt4);
                        } else {
                            // The arc starts at pt4 with tangent -vec1 and ends at pt5; reversing
                            // makes it run pt5→pt4 like the other two shapes.
                            local_grid[i][j] = new ArcCurve(new Arc(pt4, -vec1, pt5));
                            local_grid[i][j].Reverse();
                        }
                    }

                }
            }

            // Each segment's last rail and fillet curve replace the next segment's first, so
            // neighbours share one boundary curve. An open chain stops before wrapping; a single
            // curve wraps onto itself (1 % 1 = 0), so its seam rails match.
            for (var i = 0; i < group_n; i++) {
                if (!single && i == group_n - 1) break;
                var ii = (i + 1) % group_n;
                var j = divisions[i] - 1;

                rail_grid[ii][0] = rail_grid[i][j];
                if (!bool_no_fillet) local_grid[ii][0] = local_grid[i][j];
            }


            var piecen = 0;
            // Shared curves are counted once: divisions 12, 12 and 2 give 11 + 11 + 1 = 23 output
            // curves, each segment giving all but its last.
            for (var i = 0; i < group_n; i++) piecen += divisions[i] - 1;
            var rail_crv = new Curve[piecen];
            var local_crv = new Curve[piecen];

            var copied = 0;
            for (var i = 0; i < group_n; i++) {
                var piece = divisions[i] - 1;

                Array.Copy(rail_grid[i], 0, rail_crv, copied, piece);
                if (!bool_no_fillet) Array.Copy(local_grid[i], 0, local_crv, copied, piece);

                copied += piece;

                if (!bool_no_fillet) {
                    // With a fillet, the profile is rebuilt through the fillet curves' start
                    // points, which are the shortened rail ends, keeping its original end
                    // tangents; side and fillet surfaces then share this curve.
                    group[i] = edge_curve(local_grid[i], group[i].TangentAtStart, group[i].TangentAtEnd, group[i].IsClosed, true);
                    brp[i] = edge_srf(group[i], top[i], rail_grid[i], SIDE_LOFT_TYPE, false, 0.001);
                    brp[group_n * 2 + i] = edge_srf(planetop[i], group[i], local_grid[i], loft_type, false, 0.001);
                }else{
                    // Without a fillet the side surface spans straight from the top curves to the
                    // bottom curves.
                    brp[i] = edge_srf(planetop[i], top[i], rail_grid[i], SIDE_LOFT_TYPE, false, 0.001);
                }
            }
            // Only the first Brep from the planar fill becomes the cap.
            if (cap) brp[group_n * 3] = Brep.CreatePlanarBreps(planetop, TOL)[0];

            // The faces are cut along the bottom curves so the region inside can be replaced by
            // the new surfaces.
            var brep_toplanar = no_loop.Split(top, TOL);

            // bbb is the bottom curves' box widened by 0.1; split pieces whose box lies inside it
            // are the replaced region and are dropped below.
            var bbb = ID_Tools_Library.ID_Tools_Class.bb_union(top, 0.1);

            var capacity = brep_toplanar.Length + brp.Length;
            var brep_list = new List<Brep>(capacity);
            for (int i = 0, n = brep_toplanar.Length; i < n; i++) {
                var b = brep_toplanar[i];
                if (b == null) continue;
                if (ID_Tools_Library.ID_Tools_Class.boxboxinside(bbb, b.GetBoundingBox(true))) continue;
                brep_list.Add(b);
            }
            for (int i = 0, n = brp.Length; i < n; i++) {
                var b = brp[i];
                if (b != null) brep_list.Add(b);
            }

            // Only the first joined Brep is kept; the transforms are then undone on it and on the
            // output curves in reverse order, mirror first, then plane.
            var brep_endp = Brep.JoinBreps(brep_list, TOL * 10, TOL)[0];
            if (isbelow0) {
                brep_endp.Transform(toMir);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(top, toMir);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(rail_crv, toMir);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(group, toMir);
                if (!bool_no_fillet) ID_Tools_Library.ID_Tools_Class.TransformGeos(local_crv, toMir);
            }

            brep_endp.Transform(toOr);
            ID_Tools_Library.ID_Tools_Class.TransformGeos(planetop, toOr);
            ID_Tools_Library.ID_Tools_Class.TransformGeos(top, toOr);
            ID_Tools_Library.ID_Tools_Class.TransformGeos(rail_crv, toOr);
            ID_Tools_Library.ID_Tools_Class.TransformGeos(group, toOr);
            if (!bool_no_fillet) ID_Tools_Library.ID_Tools_Class.TransformGeos(local_crv, toOr);

            // Flipped when its normals point inward, so a closed result faces outward.
            if (brep_endp.SolidOrientation == BrepSolidOrientation.Inward) brep_endp.Flip();

            DA.SetData(0, brep_endp);
            DA.SetDataList(1, planes);
            DA.SetDataList(2, planetop);
            DA.SetDataList(3, group);
            DA.SetDataList(4, top);
            DA.SetDataList(5, local_crv);
            DA.SetDataList(6, rail_crv);
        }
        /// <summary>
        /// Compares two points on XY only by zeroing Z, so points differing only in height count as
        /// close.
        /// </summary>
        public static bool IsClose_xy(Point3d pointA, Point3d pointB, double tolsq = 0.001) {
            var pt0 = pointA;
            pt0.Z = 0;
            var pt1 = pointB;
            pt1.Z = 0;
            return ID_Tools_Library.ID_Tools_Class.IsClose(pt0, pt1, tolsq);
        }


        /// <summary>
        /// Drops inner control points of a blend curve that sit within 0.001 of the nearer end: the
        /// second and third are tested against the start, the fourth and fifth against the end.
        /// Rebuilds from the rest with degree count-1 but at least 3: six points kept gives degree
        /// 5, four gives 3. The first six control points are read, so the curve needs at least six.
        /// </summary>
        public static void clean_blend_crv(ref Curve curve) {
            var nc = curve.ToNurbsCurve();

            const int cTarget = 6;
            var points = new Point3d[cTarget];

            for (var i = 0; i < cTarget; i++) points[i] = nc.Points[i].Location;
            var ptsOut = new Point3d[cTarget];
            var p0 = points[0];
            var p5 = points[cTarget - 1];

            var maxCount = 0;
            ptsOut[maxCount++] = p0;
            if (!ID_Tools_Library.ID_Tools_Class.IsClose(p0, points[1], 0.001)) ptsOut[maxCount++] = points[1];
            if (!ID_Tools_Library.ID_Tools_Class.IsClose(p0, points[2], 0.001)) ptsOut[maxCount++] = points[2];
            if (!ID_Tools_Library.ID_Tools_Class.IsClose(p5, points[3], 0.001)) ptsOut[maxCount++] = points[3];
            if (!ID_Tools_Library.ID_Tools_Class.IsClose(p5, points[4], 0.001)) ptsOut[maxCount++] = points[4];
            ptsOut[maxCount++] = p5;

            Array.Resize(ref ptsOut, maxCount);

            var degree = maxCount - 1;
            if (3 > degree) degree = 3;

            curve = Curve.CreateControlPointCurve(ptsOut, degree);

        }


        /// <summary>
        /// Builds one curve through the start (or end) points of the given curves; when closed the
        /// last point is replaced by the first so the interpolation closes. More than two points
        /// give a uniform cubic through them with the given end tangents, two give a line. A result
        /// within 0.01 of a circle becomes an exact circle through points 0, n/3 and 2n/3 (integer
        /// division): with 25 points, 0, 8 and 16. Otherwise square_crv tidies it.
        /// </summary>
        public static Curve edge_curve(Curve[] curves, Vector3d start_vector, Vector3d end_vector, bool closed, bool start = true) {
            var in_num = curves.Length;
            var num = in_num;
            var points = new Point3d[num];
            Curve curve;

            for (var i = 0; i < in_num; i++) points[i] = start ? curves[i].PointAtStart : curves[i].PointAtEnd;
            if (closed) points[num - 1] = points[0];

            curve = num > 2 ? Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, start_vector, end_vector) : new LineCurve(points[0], points[1]);
            if (curve.IsCircle(0.01)) return new ArcCurve(new Circle(points[0], points[num / 3], points[num / 3 * 2]));
            return ID_Tools_Library.ID_Tools_Class.square_crv(curve, 0.01);
        }


        /// <summary>
        /// Makes a surface between top and bottom from edge curves running across them. num counts
        /// cross sections including top and bottom; below 3, or with no edge curves, it returns a
        /// straight loft. Otherwise num-2 interior sections pass through points at even normalized
        /// length on every edge curve, e.g. num 7 gives sections at 1/6 to 5/6. A network surface
        /// is tried, then one with only top and bottom, and an empty Brep is returned if both fail.
        /// </summary>
        private static Brep edge_srf(Curve top, Curve bottom, Curve[] edge_curves, int num, bool loop = false, double tol = 0.001) {
            var unset = Point3d.Unset;
            if (num < 3 || edge_curves == null) return Brep.CreateFromLoft(new[] { top, bottom }, unset, unset, LoftType.Straight, closed: false)[0];
            var cos_toler = Math.Cos(0.1);
            var toptan = top.TangentAtStart;
            var endtan = top.TangentAtEnd;

            // Each end tangent snaps to the first of the six library axes within 0.1 rad of it
            // (dot above cos 0.1 ≈ 0.995), so interior sections end square to that axis when the
            // top curve nearly does.
            for (var i = 0; i < 6; i++) {
                if (toptan * ID_Tools_Library.ID_Tools_Class.axes[i] > cos_toler) {
                    toptan = ID_Tools_Library.ID_Tools_Class.axes[i];
                    break;
                }
            }
            for (var i = 0; i < 6; i++) {
                if (endtan * ID_Tools_Library.ID_Tools_Class.axes[i] > cos_toler) {
                    endtan = ID_Tools_Library.ID_Tools_Class.axes[i];
                    break;
                }
            }

            var curve_count = edge_curves.Length;
            var step = 1.0 / (num - 1);
            var railsLocalI = new Curve[num];

            // Sections are ordered along the edge curves: if the first edge curve starts at either
            // end of top, top is section 0, otherwise bottom is.
            if (ID_Tools_Library.ID_Tools_Class.IsClose(edge_curves[0].PointAtStart, top.PointAtStart, 0.001) || ID_Tools_Library.ID_Tools_Class.IsClose(edge_curves[0].PointAtStart, top.PointAtEnd, 0.001)) {
                railsLocalI[0] = top;
                railsLocalI[num - 1] = bottom;
            }
            else {
                railsLocalI[0] = bottom;
                railsLocalI[num - 1] = top;
            }

            // With loop set, the first point is repeated at the end so each section closes.
            var localPoints = new Point3d[loop ? curve_count + 1 : curve_count];
            var e_grid = new double[num, curve_count];

            // All edge-curve parameters are found first; the next loop evaluates points from them
            // one section at a time.
            for (var i = 1; i < num - 1; i++) {
                var parameter = step * i;
                for (var j = 0; j < curve_count; j++) edge_curves[j].NormalizedLengthParameter(parameter, out e_grid[i, j], 1e-06);
            }

            for (var i = 1; i < num - 1; i++) {
                for (var j = 0; j < curve_count; j++) localPoints[j] = edge_curves[j].PointAt(e_grid[i, j]);
                if (loop) localPoints[curve_count] = localPoints[0];

                var curve = Curve.CreateInterpolatedCurve(localPoints, 3, CurveKnotStyle.Uniform, toptan, endtan);
                if (loop) {
                    if (curve.IsCircle(0.01)) {
                        curve = new ArcCurve(new Circle(localPoints[0], localPoints[1], localPoints[2]));
                    }
                    else {
                        curve = ID_Tools_Library.ID_Tools_Class.square_crv(curve, 0.01);
                    }
                }
                else {
                    curve = ID_Tools_Library.ID_Tools_Class.square_crv(curve, 0.01);
                }

                railsLocalI[i] = curve;
            }

            // A closed top means the last edge curve repeats the first from the stitching step, so
            // it is dropped; Array.Resize swaps only this local reference, leaving the caller's
            // array unchanged.
            if (top.IsClosed) Array.Resize(ref edge_curves, edge_curves.Length - 1);
            var nurbsSurface = NurbsSurface.CreateNetworkSurface(railsLocalI, 3, 3, edge_curves, 3, 3, tol, tol, tol, out var error);
            Console.WriteLine(error.ToString());

            // Fallback uses top and bottom as the only sections.
            if (nurbsSurface == null) nurbsSurface = NurbsSurface.CreateNetworkSurface(new[] { top, bottom }, 3, 3, edge_curves, 3, 3, tol, tol, tol, out _);

            return nurbsSurface != null ? nurbsSurface.ToBrep() : new Brep();
        }

        /// <summary>
        /// Returns the smallest XY gap between the small box and the big box on any side. Example:
        /// big X 0..10, Y 0..8 and small X 2..7, Y 3..6 give gaps 3, 2, 2, 3, so 2. It is negative
        /// when the small box sticks out.
        /// </summary>
        private static double offset_max(BoundingBox big_bb, BoundingBox small_bb) {
            var x2_x1 = big_bb.Max.X - small_bb.Max.X;
            var y2_y1 = big_bb.Max.Y - small_bb.Max.Y;
            var x3_x4 = small_bb.Min.X - big_bb.Min.X;
            var y3_y4 = small_bb.Min.Y - big_bb.Min.Y;

            var minDist = x2_x1;
            if (y2_y1 < minDist) minDist = y2_y1;
            if (x3_x4 < minDist) minDist = x3_x4;
            if (y3_y4 < minDist) minDist = y3_y4;

            return minDist;
        }
        protected override Bitmap Icon => Properties.Resources.Volcano_Curved;
        public override Guid ComponentGuid => new Guid("3FD6626E-A662-43BC-97AA-8DCBF0FB27F9");

    }
}
