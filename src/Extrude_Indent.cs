/*
 * Grasshopper component that turns groups of planar curves into extruded solids with optional
 * fillet and blend edges. When a brep is supplied, it instead cuts indents, pockets and
 * through-holes into a copy of that brep. SolveInstance reads and normalises the inputs and picks
 * one mode from which inputs are present and from Flip. It then flattens each curve group onto its
 * own plane and, per group, maps curves and brep into world XY, calls one builder and maps the
 * result back with the inverse transform. The builders share a pattern: offset the curves by the
 * fillet radii, sample them at a fixed number of sectors, build blend curves between surface and
 * wall, loft or network-surface them, then join everything into one brep. The right-click menu
 * chooses that sector count, and the choice is saved with the document.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using ID_Tools_Library;

namespace ID_Tools
{
    /// <summary>
    /// Builders that cast along Z_up (through_inner, hole_through, hole_inner, hole_extrude) are
    /// instance methods; the remaining helpers are static and depend only on their arguments.
    /// </summary>
    public class Extrude_Indent : GH_Component
    {
        /// <summary>
        /// Menu choice, used as an index into labels; SolveInstance maps 1 to 4 onto 21, 17, 13 and
        /// 9 sectors, and any other value, including the default 0, gives 27.
        /// </summary>
        private int setting;
        /// <summary>
        /// Menu captions; the number in each caption matches the sector count SolveInstance derives
        /// from the same index.
        /// </summary>
        private readonly string[] labels = new string[] { "Max 27", "High 21", "Medium 17", "Low 13", "Min 9" };
        /// <summary>
        /// Direction used when splitting and projecting onto the brep; the second half of a
        /// through-hole is cast along its negation.
        /// </summary>
        private Vector3d Z_up = Vector3d.ZAxis;
        /// <summary>
        /// Passed as both start and end point to Brep.CreateFromLoft, where an unset point means
        /// the loft has no point at either end.
        /// </summary>
        private static Point3d pu = Point3d.Unset;
        /// <summary>
        /// Registers the display name, nickname, description, the "Design" category and the "3D
        /// Forms" subcategory.
        /// </summary>
        public Extrude_Indent() : base("Extrude Indent", "Extrude Indent", "Creates extrudes, indents, or through-holes", "Design", "3D Forms") { }

        protected override string HelpDescription
        {
            get
            {
                return
                "<html><body><h1>Extrude Indent Help</h1>" +
                "<p>Creates extruded shapes, indents, or through-holes from curves. It allows for generating 3D forms with fillets and blends, as well as carving simple indentations into existing solid or hollow geometry.</p>" +
                "</body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Input order matters: SolveInstance reads these by index 0 to 6, so inserting a parameter
        /// shifts every later GetData call.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "The main curves", GH_ParamAccess.list);
            pManager.AddBrepParameter("Brep", "brep", "Brep to modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Fillets", "fillets", "Fillets on the modified edges", GH_ParamAccess.list);
            pManager.AddNumberParameter("Blends", "blends", "Blends on the fillets", GH_ParamAccess.list);
            pManager.AddNumberParameter("Extrude", "extrude", "Distance of the extrude", GH_ParamAccess.item);
            // Inset and Flip carry defaults, so GetData on them returns true even when nothing is
            // wired in.
            pManager.AddNumberParameter("Inset", "inset", "Inset of the main curves", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Flip", "flip", "Change the direction", GH_ParamAccess.item, false);
            // Every input is optional, so a failed GetData marks an input as missing instead of
            // turning the component red; those missing flags drive the mode choice.
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].Optional = true; }
        }

        /// <summary>
        /// Output indices 0 to 4 are written by SolveInstance in this order; Notes receives the
        /// same text as the component Message.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "breps", "The modified brep", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Planes", "planes", "Planes used for placing objects on the modified brep", GH_ParamAccess.list);
            pManager.AddCurveParameter("Edges A", "crvs_A", "The top edge", GH_ParamAccess.list);
            pManager.AddCurveParameter("Edges B", "crvs_B", "The bottom edge", GH_ParamAccess.list);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                // Copies the loop index so each menu lambda keeps its own value; capturing i
                // directly would make every item see the final loop value.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Recomputes only when a different entry is picked; re-clicking the checked
                    // item does nothing.
                    if (setting != idx)
                    {
                        setting = idx;
                        ExpireSolution(true);
                    }
                }, true, setting == idx);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Stores the menu index under key "s" before the base data, and Read reads the same
            // key back.
            writer.SetInt32("s", setting);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetInt32 leaves setting unchanged when the key is absent, so such files open with
            // whatever value the field already holds.
            reader.TryGetInt32("s", ref setting);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> crvs = new List<Curve>();
            List<double> rads = new List<double>();
            List<double> bulges = new List<double>();
            Brep brep = new Brep();

            double extrude = 0.0;
            double inset = 0.0;
            bool flip = false;

            // Each miss_ flag is true when GetData found no data; these flags later choose between
            // extrusion, indent and hole modes.
            bool miss_crvs = !DA.GetDataList(0, crvs);
            bool miss_brep = !DA.GetData(1, ref brep);
            // Works on a copy because ShrinkFaces and the repeated frame transforms below modify
            // the brep in place.
            if (!miss_brep) { brep = brep.DuplicateBrep(); }
            bool miss_rads = !DA.GetDataList(2, rads);
            // A missing Blends input becomes a single bulge of 0.68, which is then duplicated for
            // the second edge a few lines below.
            if (!DA.GetDataList(3, bulges)) { bulges = new List<double> { 0.68 }; }
            bool miss_etr = !DA.GetData(4, ref extrude);
            bool miss_ins = !DA.GetData(5, ref inset);
            DA.GetData(6, ref flip);
            // With no curves there is nothing to build, so any brep is passed straight through and
            // the message is cleared.
            if (miss_crvs)
            {
                if (!miss_brep) { DA.SetDataList(0, new Brep[] { brep }); }
                Message = "";
                return;
            }

            // Shrinks each face's underlying surface to its trimmed region before splitting and
            // projecting onto it.
            if (!miss_brep) { brep.Faces.ShrinkFaces(); }
            // An open brep, that is, one not reported as solid, later promotes inner requests to
            // their outer or hole counterparts and changes the message to "Hollow".
            bool brep_isopen = !miss_brep && !brep.IsSolid;

            // tol separates a zero from a nonzero extrude and is handed to the offset and
            // projection helpers; sectors is the number of samples per curve used for blend
            // curves.
            double tol = 0.0001;
            int sectors = 27;

            if (setting == 1) { sectors = 21; }
            else if (setting == 2) { sectors = 17; }
            else if (setting == 3) { sectors = 13; }
            else if (setting == 4) { sectors = 9; }
            Plane pl_world = Plane.WorldXY;

            // Normalises radii to at least two entries: {2} becomes {2, 2}, and {0} or {0, 0} is
            // treated as no fillets at all.
            if (miss_rads) { rads = new List<double> { 0.0 }; }
            if (rads.Count == 1) { rads.Add(rads[0]); }
            if (rads[0] == 0.0 && rads[1] == 0.0) { miss_rads = true; }
            // Always appends the first bulge, so {0.5} becomes {0.5, 0.5}, while {0.5, 0.3}
            // becomes {0.5, 0.3, 0.5}; only the first two entries are read.
            bulges.Add(bulges[0]);

            // An extrude within tol of zero counts as no extrude, so with a brep it selects the
            // inner modes.
            bool has_extrude = !miss_etr && Math.Abs(extrude) > tol;

            // Mode table before Flip: brep plus extrude gives indent_outer (hole_extrude), brep
            // without extrude gives indent_inner (hole_through), and no brep gives extrusion.
            bool indent_outer = !miss_brep && has_extrude;
            bool indent_inner = !miss_brep && !has_extrude;
            bool modify = indent_outer || indent_inner;
            bool extrusion = !indent_outer && !indent_inner;

            bool basic_ext = false;
            // For free extrusions Flip means centring the solid on the curve plane instead of
            // extruding to one side.
            bool centre = extrusion && flip;
            // Without fillet radii an extrusion is a plain capped solid, so the bulges are
            // ignored.
            bool simple_ext = extrusion && miss_rads;

            if (extrusion && !miss_rads)
            {
                // Equal radii select quick_extrude, which builds one fillet and mirrors it to the
                // top; unequal radii go to full_extrude.
                basic_ext = rads[0] == rads[1];
            }

            bool hole = false;
            bool hole_inverted = false;

            // With a brep, Flip swaps each indent mode for its inverse: brep plus extrude plus
            // Flip becomes hole (hole_inner), and brep without extrude plus Flip becomes
            // hole_inverted (through_inner).
            if (flip)
            {
                hole = indent_outer;
                hole_inverted = indent_inner;
                indent_outer = false;
                indent_inner = false;
            }
            if (indent_outer && !hole && flip)
            {
                indent_outer = false;
                hole = true;
            }
            // When brep_isopen is set, the inner-indent and inverted-hole requests are promoted
            // to their outer or hole counterparts.
            if (brep_isopen)
            {
                if (indent_inner)
                {
                    indent_outer = true;
                    indent_inner = false;
                }
                else if (hole_inverted)
                {
                    hole = true;
                    hole_inverted = false;
                }
            }
            // The library helpers work on arrays, and this array is later reused as the compacted
            // store of flattened curves.
            Curve[] curve_array = new Curve[crvs.Count];
            for (int i = 0, stop = crvs.Count; i < stop; i++) { curve_array[i] = crvs[i]; }

            // sort_crvs assigns each curve a key; items_by_key(curve_array, keys, j) below gathers
            // group j, and valids holds one flag per group.
            int[] keys = ID_Tools_Class.sort_crvs(curve_array, out bool[] valids, out Point3d[] pts_a, out Point3d[] pts_b);
            int crvs_num = valids.Length;

            Plane[] crvs_pln = new Plane[crvs_num];

            BoundingBox brep_bb = new BoundingBox();
            if (!miss_brep) { brep_bb = brep.GetBoundingBox(true); }

            // Write cursor that compacts the processed curves of valid groups to the front of
            // curve_array, with keys rewritten to match, so invalid groups drop out.
            int expand = 0;
            for (int j = 0; j < crvs_num; j++)
            {
                if (valids[j])
                {
                    Curve[] items = ID_Tools_Class.items_by_key(curve_array, keys, j);
                    // A nonzero inset offsets the group by -inset, and offset also returns the
                    // group plane; otherwise the plane is fitted with curves_plane.
                    if (!miss_ins && inset != 0)
                    {
                        items = ID_Tools_Class.offset(items, -inset, out crvs_pln[j], tol, 0.05);
                    }
                    else
                    {
                        crvs_pln[j] = ID_Tools_Class.curves_plane(items, 0.01);
                    }
                    // With a brep, plane_on_box repositions the group plane against the brep's
                    // bounding box before the curves are flattened onto it.
                    if (!miss_brep) { crvs_pln[j] = ID_Tools_Class.plane_on_box(crvs_pln[j], brep_bb, 1); }
                    // Scaling by zero along the plane normal drops every curve onto the plane, so
                    // later steps can treat each group as planar.
                    ID_Tools_Class.TransformGeos(items, Transform.Scale(crvs_pln[j], 1, 1, 0));
                    int nx = items.Length;
                    // Multi-curve groups are reordered, tidied and end-matched so consecutive
                    // curves meet; a single curve is used as is.
                    if (nx > 1)
                    {
                        ID_Tools_Class.sort_crvs(items);
                        ID_Tools_Class.clean_lines(ref items, 0.01);
                        ID_Tools_Class.match_crv_ends(items);
                    }
                    for (int i = 0; i < items.Length; i++)
                    {
                        curve_array[expand] = items[i];
                        keys[expand] = j;
                        expand++;
                    }
                }
            }
            // Trims the unused tail left by invalid groups so curve_array and keys stay the same
            // length.
            Array.Resize(ref curve_array, expand);
            Array.Resize(ref keys, expand);

            // Missing curves returned earlier, so this acts when there is no brep and no usable
            // extrude: planar surfaces are made from the flattened curves, and both edge outputs
            // get those curves.
            if (miss_etr || extrude == 0)
            {
                if (miss_crvs || miss_brep)
                {
                    DA.SetDataList(2, curve_array);
                    DA.SetDataList(3, curve_array);
                    Message = "Surface";
                    if (miss_brep)
                    {
                        DA.SetDataList(0, Brep.CreatePlanarBreps(curve_array, 0.001));
                    }
                    else { DA.SetDataList(0, new Brep[] { brep }); }
                    return;
                }
            }

            List<Curve> block_A = new List<Curve>();
            List<Curve> block_B = new List<Curve>();
            List<Brep> breps = new List<Brep>();
            List<Plane> pln = new List<Plane>();
            // One pass per valid group; indent modes feed the modified brep into the next pass, so
            // several groups cut into the same solid one after another.
            for (int g = 0; g < crvs_num; g++)
            {
                if (!valids[g]) continue;
                Curve[] items = ID_Tools_Class.items_by_key(curve_array, keys, g);
                int n = items.Length;
                Plane pl = Plane.Unset;
                Plane wp = crvs_pln[g];

                // Each builder works in world XY, so xx maps the group plane to XY and yy maps
                // results back; every path below that transformed the brep must undo it with yy.
                Transform xx = Transform.PlaneToPlane(wp, pl_world);
                Transform yy = Transform.PlaneToPlane(pl_world, wp);
                if (!miss_brep)
                {
                    brep.Transform(xx);
                }

                ID_Tools_Class.TransformGeos(items, xx);

                // Margin for the containment test, widened by the larger radius when indenting:
                // radii 1 and 3 give 3.2, otherwise it is 0.2.
                double offs = (indent_inner || indent_outer) && !miss_rads ? 0.2 + Math.Max(rads[0], rads[1]) : 0.2;

                if (!miss_brep)
                {
                    BoundingBox bb = brep.GetBoundingBox(true);
                    // Groups whose expanded curve box fails boxboxinside2D against the brep box
                    // are skipped, after restoring the brep to its original frame.
                    if (!ID_Tools_Library.ID_Tools_Class.boxboxinside2D(bb, ID_Tools_Class.bb_union(items, offs)))
                    {
                        brep.Transform(yy);
                        continue;
                    }
                }
                // Reached only with a brep, since the brep-missing case with zero extrude returned
                // above; an explicit zero extrude passes the brep through and reports the group's
                // curves as Edges A.
                if (!miss_etr && extrude == 0)
                {
                    brep.Transform(yy);
                    DA.SetDataList(0, new Brep[] { brep });
                    DA.SetDataList(2, items);
                }
                else
                {
                    // Placeholders only; every builder assigns both arrays through its out
                    // parameters.
                    Curve[] crv_A = new Curve[n];
                    Curve[] crv_B = new Curve[n];
                    Brep base_ex = new Brep();

                    // First matching flag wins, in the same order as the message names at the end.
                    // Indent_outer uses hole_extrude, hole uses hole_inner, indent_inner uses
                    // hole_through and hole_inverted uses through_inner.
                    if (simple_ext)
                    {
                        base_ex = capped_extrude(items, out crv_A, out crv_B, extrude, centre);
                    }
                    else if (basic_ext)
                    {
                        base_ex = quick_extrude(items, extrude, rads[0], bulges[0], sectors, centre, tol, out crv_A, out crv_B);
                    }
                    else if (extrusion)
                    {
                        base_ex = full_extrude(items, extrude, rads, bulges, sectors, centre, tol, out crv_A, out crv_B);
                    }
                    else if (indent_outer)
                    {
                        base_ex = hole_extrude(items, brep, extrude, rads, bulges, sectors, tol, out pl, out crv_A, out crv_B);
                    }
                    else if (hole)
                    {
                        base_ex = hole_inner(items, brep, extrude, rads, bulges, sectors, tol, out pl, out crv_A, out crv_B);
                    }
                    else if (indent_inner)
                    {
                        base_ex = hole_through(items, brep, rads, bulges, sectors, tol, out crv_A, out crv_B);
                    }
                    else if (hole_inverted)
                    {
                        base_ex = through_inner(items, brep, rads, bulges, sectors, tol, out crv_A, out crv_B);
                    }
                    else { continue; }

                    // Edge arrays may contain null slots, so nulls are stripped before the
                    // transform back and output.
                    Curve[] valid_A = ID_Tools_Class.remove_nulls(crv_A);
                    Curve[] valid_B = ID_Tools_Class.remove_nulls(crv_B);

                    // Builders return geometry in world XY; yy returns it to the group's plane.
                    base_ex.Transform(yy);

                    // Indent modes replace the working brep with the result, which is already back
                    // in place. Other modes add a separate solid and restore the untouched brep.
                    if (indent_inner || indent_outer)
                    {
                        brep = base_ex;
                    }
                    else
                    {
                        breps.Add(base_ex);
                        if (!miss_brep) { brep.Transform(yy); }
                    }

                    // Only hole_extrude and hole_inner set a placement plane; the others leave
                    // Plane.Unset, which is invalid and so is not output.
                    if (pl.IsValid)
                    {
                        pl.Transform(yy);
                        pln.Add(pl);
                    }

                    if (valid_A.Length > 0)
                    {
                        ID_Tools_Class.TransformGeos(valid_A, yy);
                        block_A.AddRange(valid_A);
                    }
                    if (valid_B.Length > 0)
                    {
                        ID_Tools_Class.TransformGeos(valid_B, yy);
                        block_B.AddRange(valid_B);
                    }
                }
            }
            // When no separate solids were made, the single (possibly modified) brep is output
            // instead.
            if (breps.Count == 0) { DA.SetDataList(0, new Brep[] { brep }); }
            else { DA.SetDataList(0, breps); }
            DA.SetDataList(1, pln);
            DA.SetDataList(2, block_A);
            DA.SetDataList(3, block_B);

            // Message names follow the dispatch order, but open breps are checked first so they
            // report "Hollow" and "Hollow Inner" instead of the indent names; the sector count is
            // appended.
            string name = "";
            if (simple_ext) { name = "Simple Extrude " + sectors; }
            else if (basic_ext) { name = "Quick Extrude " + sectors; }
            else if (extrusion) { name = "Full Extrusion " + sectors; }
            else if (brep_isopen && indent_outer) { name = "Hollow " + sectors; }
            else if (brep_isopen && hole) { name = "Hollow Inner " + sectors; }
            else if (indent_outer) { name = "Indent " + sectors; }
            else if (hole) { name = "Indent Inner " + sectors; }
            else if (indent_inner) { name = "Through Hole " + sectors; }
            else if (hole_inverted) { name = "Through Hole Inner " + sectors; }
            Message = name;
            DA.SetData(4, name);
        }

        /// <summary>
        /// Builds the part of a brep enclosed by a through-cut along the curves. Fillet A is built
        /// on the faces reached from below along +Z, fillet B on the faces reached from above along
        /// -Z, and a vertical wall joins them. Only the split pieces inside the curves are kept.
        /// </summary>
        private Brep through_inner(Curve[] curves, Brep brep, List<double> radii, List<double> bulges, int sectors, double tol, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            int num = curves.Length;
            // A lone curve is sampled twice as densely: 27 becomes 55, so skip is 1/54 and j *
            // skip runs from 0 to exactly 1.
            if (num == 1) { sectors = (sectors * 2) + 1; }
            double skip = 1.0 / (sectors - 1);
            Plane wp = Plane.WorldXY;
            LoftType loft = LoftType.Straight;

            // A zero radius skips that fillet entirely. A zero bulge gives degree 2 for edge_srf,
            // otherwise 4.
            bool r0z = radii[0] == 0;
            bool r1z = radii[1] == 0;
            bool b0z = bulges[0] == 0;
            bool b1z = bulges[1] == 0;
            int deg_0 = b0z ? 2 : 4;
            int deg_1 = b1z ? 2 : 4;

            // A brep centred below world XY is mirrored above it so the casts along +Z and -Z hit
            // the intended sides. The brep, the result and the edge curves are mirrored back at
            // the end.
            bool flip = brep.GetBoundingBox(true).Center.Z < 0;
            Transform mirror = Transform.Mirror(wp);
            if (flip) { brep.Transform(mirror); }

            // Offsets here use the negated radii, the opposite sign from hole_through, so fillets
            // are offset to the other side of the curves.
            double ra = -radii[0];
            double rb = -radii[1];
            Curve[] crv_0 = r0z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Class.offset(curves, ra, out Plane exp_pl_a, tol, 0.05);
            Curve[] crv_1 = Array.ConvertAll(curves, c => c.DuplicateCurve());
            Curve[] crv_2 = Array.ConvertAll(curves, c => c.DuplicateCurve());
            Curve[] crv_3 = r1z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, rb, out Plane exp_pl_b, tol, 0.05);

            // Translating by this point's Z lifts crv_2 and crv_3 to one unit above the brep box,
            // so they can be cast down along -Z_up.
            Point3d top = new Point3d(0, 0, brep.GetBoundingBox(true).Max.Z + 1);
            Transform move_up = Transform.Translation(new Vector3d(top));
            ID_Tools_Class.TransformGeos(crv_2, move_up);
            ID_Tools_Class.TransformGeos(crv_3, move_up);

            Brep[] breps = new Brep[num * 3];
            // The first split takes the faces reached by crv_0 along +Z. The second takes, from
            // what remains, the faces reached by crv_3 along -Z. The leftover of the second split
            // is discarded here.
            ID_Tools_Class.separate_brepfaces(brep, crv_0, Z_up, out Brep brep_halfA, out Brep rest, out Point3d[] pts);
            ID_Tools_Class.separate_brepfaces(rest, crv_3, -Z_up, out Brep brep_halfB, out rest, out pts);

            // proj_0 and proj_2 are the offset curves on each half, where the fillets meet the
            // surface. proj_1 and proj_3 are the input outline on each half, or copies of proj_0
            // and proj_2 when that radius is zero.
            Curve[] proj_0 = Array.ConvertAll(crv_0, c => ID_Tools_Library.ID_Tools_Class.project_closest(c, brep_halfA, Z_up, tol));

            Curve[] proj_1 = r0z ? Array.ConvertAll(proj_0, c => c.DuplicateCurve()) : Array.ConvertAll(crv_1, c => ID_Tools_Library.ID_Tools_Class.project_closest(c, brep_halfA, Z_up, tol));
            Curve[] proj_2 = Array.ConvertAll(crv_3, c => ID_Tools_Library.ID_Tools_Class.project_closest(c, brep_halfB, -Z_up, tol));
            Curve[] proj_3 = r1z ? Array.ConvertAll(proj_2, c => c.DuplicateCurve()) : Array.ConvertAll(crv_2, c => ID_Tools_Library.ID_Tools_Class.project_closest(c, brep_halfB, -Z_up, tol));

            // Each projected set is ordered against the input curves, so index i refers to the
            // same curve across all four sets in the loft loop below.
            ID_Tools_Class.match_sort_crvs(curves, proj_0, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_1, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_3, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_2, false);

            ID_Tools_Class.project_point(Point3d.Origin, brep_halfA, Z_up);
            ID_Tools_Class.project_point(top, brep_halfB, -Z_up);

            // Unshifted copies of the inner projected curves become the Edges A and B outputs,
            // before proj_1 and proj_3 are moved.
            Curve[] fix_0 = new Curve[num];
            Curve[] fix_1 = new Curve[num];
            Array.Copy(Array.ConvertAll(proj_1, c => c.DuplicateCurve()), fix_0, num);
            Array.Copy(Array.ConvertAll(proj_3, c => c.DuplicateCurve()), fix_1, num);
            // Wall ends are moved off the surface by the fillet radius, up on side A and down on
            // side B. Each fillet spans from the offset curve on the face to the shifted wall end;
            // radius 2 puts the wall end 2 units above proj_1's original height.
            ID_Tools_Class.TransformGeos(proj_1, Transform.Translation(0, 0, radii[0]));
            ID_Tools_Class.TransformGeos(proj_3, Transform.Translation(0, 0, -radii[1]));

            // Holds one blend curve per sector. Arrays are reused across curves, but the linear
            // case only reads the first and last entries, which are rewritten each time.
            Curve[] blend_a = new Curve[sectors];
            Curve[] blend_b = new Curve[sectors];
            for (int i = 0; i < num; i++)
            {
                // Linear curves need blends only at their ends, because the fillet is a straight
                // loft between the two end blends.
                bool is_linear_0 = proj_0[i].IsLinear(0.01);
                bool is_linear_2 = proj_2[i].IsLinear(0.01);
                for (int j = 0; j < sectors; j++)
                {
                    proj_1[i].NormalizedLengthParameter(j * skip, out double t, 0.000001);
                    Point3d pt_0 = proj_1[i].PointAt(t);
                    proj_3[i].NormalizedLengthParameter(j * skip, out double tt, 0.000001);
                    Point3d pt_1 = proj_3[i].PointAt(tt);

                    // Vertical wall segment at this sample, from the side-B end to the side-A end;
                    // the blends attach to its two ends.
                    Curve line = new LineCurve(pt_1, pt_0);

                    // True at every sample for curved edges, but only at j = 0 and j = sectors - 1
                    // for straight ones.
                    bool linear_a = is_linear_0 && (j == 0 || j == sectors - 1) || !is_linear_0;
                    bool linear_b = is_linear_2 && (j == 0 || j == sectors - 1) || !is_linear_2;

                    // GetSurfaceProxyCurve supplies a curve on the hit face at pt_0b, heading
                    // along the flattened direction from wall end to surface point. Reversing puts
                    // pt_0b at its start, and CreateBlendCurve joins the end of line to the start
                    // of curve_0 with curvature continuity.
                    if (!r0z && linear_a && !b0z)
                    {
                        proj_0[i].NormalizedLengthParameter(j * skip, out double ta, 0.000001);
                        Point3d pt_0b = proj_0[i].PointAt(ta);
                        Vector3d vec_0 = pt_0b - pt_0;
                        vec_0.Z = 0;
                        brep_halfA.ClosestPoint(pt_0b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_0 = ID_Tools_Class.GetSurfaceProxyCurve(brep_halfA.Faces[ID_Tools_Class.face_index(brep_halfA, ci)], pt_0b, vec_0);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_0b, curve_0.PointAtEnd, 0.001)) { curve_0.Reverse(); }
                        blend_a[j] = Curve.CreateBlendCurve(line, curve_0, BlendContinuity.Curvature, bulges[0], bulges[0]);
                    }
                    // Mirror of the side-A blend. Here curve_1 is reversed so pt_2b lies at its
                    // end, and the blend runs from that end into the start of line.
                    if (!r1z && linear_b && !b1z)
                    {
                        proj_2[i].NormalizedLengthParameter(j * skip, out double ta, 0.000001);
                        Point3d pt_2b = proj_2[i].PointAt(ta);
                        Vector3d vec_1 = pt_2b - pt_1;
                        vec_1.Z = 0;
                        brep_halfB.ClosestPoint(pt_2b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_1 = ID_Tools_Class.GetSurfaceProxyCurve(brep_halfB.Faces[ID_Tools_Class.face_index(brep_halfB, ci)], pt_2b, vec_1);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_2b, curve_1.PointAtStart, 0.001)) { curve_1.Reverse(); }
                        blend_b[j] = Curve.CreateBlendCurve(curve_1, line, BlendContinuity.Curvature, bulges[1], bulges[1]);
                    }
                }
                // Slot layout per curve: breps[i] is fillet A, breps[num + i] the wall, breps[num
                // * 2 + i] fillet B. A zero radius leaves its fillet slot null. With zero bulge
                // each fillet is a straight loft between the surface curve and the shifted wall
                // curve.
                if (!r0z)
                {
                    if (is_linear_0)
                    {
                        breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { proj_0[i], proj_1[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_a[0], blend_a[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { proj_1[i], proj_0[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(proj_1[i], proj_0[i], blend_a, deg_0, false, 0.001); }
                }
                if (!r1z)
                {
                    if (is_linear_2)
                    {
                        breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { proj_3[i], proj_2[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_b[0], blend_b[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { proj_2[i], proj_3[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(proj_2[i], proj_3[i], blend_b, deg_1, false, 0.001); }
                }
                // Straight-sided wall between the two shifted inner curves.
                breps[num + i] = Brep.CreateFromLoft(new Curve[] { proj_1[i], proj_3[i] }, pu, pu, loft, false)[0];
            }

            // inside = true keeps the split surface pieces within the curves' expanded box, so the
            // result is the material enclosed by the cut.
            Brep full_brep = BuildFinalBrep(brep_halfA, proj_0, brep_halfB, proj_2, breps, true);

            if (flip)
            {
                brep.Transform(mirror);
                full_brep.Transform(mirror);

                ID_Tools_Class.TransformGeos(fix_0, mirror);
                ID_Tools_Class.TransformGeos(fix_1, mirror);
            }

            // Joined faces can come out with inward normals; flipping ensures the returned solid
            // faces outward.
            if (full_brep.SolidOrientation == BrepSolidOrientation.Inward) { full_brep.Flip(); }

            crv_listA = fix_0;
            crv_listB = fix_1;

            return full_brep;
        }
        /// <summary>
        /// Same construction as through_inner, with three differences. Radii are offset with the
        /// opposite sign. The faces left after both splits are kept in an extra slot.
        /// BuildFinalBrep keeps the pieces outside the curves, so the result is the brep with the
        /// hole cut through it.
        /// </summary>
        private Brep hole_through(Curve[] curves, Brep brep, List<double> radii, List<double> bulges, int sectors, double tol, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            int num = curves.Length;
            if (num == 1) { sectors = (sectors * 2) + 1; }
            double skip = 1.0 / (sectors - 1);
            Plane wp = Plane.WorldXY;
            LoftType loft = LoftType.Straight;

            bool r0z = radii[0] == 0;
            bool r1z = radii[1] == 0;
            bool b0z = bulges[0] == 0;
            bool b1z = bulges[1] == 0;
            int deg_0 = b0z ? 2 : 4;
            int deg_1 = b1z ? 2 : 4;

            bool flip = brep.GetBoundingBox(true).Center.Z < 0;
            Transform mirror = Transform.Mirror(wp);
            if (flip) { brep.Transform(mirror); }

            // Positive radii here; through_inner negates them, so the two methods fillet on
            // opposite sides of the curves.
            double ra = radii[0];
            double rb = radii[1];
            Curve[] crv_0 = r0z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, ra, out Plane exp_pl_a, tol, 0.05);
            Curve[] crv_1 = Array.ConvertAll(curves, c => c.DuplicateCurve());
            Curve[] crv_2 = Array.ConvertAll(curves, c => c.DuplicateCurve());
            Curve[] crv_3 = r1z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, rb, out Plane exp_pl_b, tol, 0.05);

            Point3d top = new Point3d(0, 0, brep.GetBoundingBox(true).Max.Z + 1);
            Transform move_up = Transform.Translation(new Vector3d(top));
            ID_Tools_Class.TransformGeos(crv_2, move_up);
            ID_Tools_Class.TransformGeos(crv_3, move_up);

            Brep[] breps = new Brep[num * 3 + 1];
            ID_Tools_Class.separate_brepfaces(brep, crv_0, Z_up, out Brep brep_halfA, out Brep rest, out Point3d[] pts);
            // The faces untouched by either split land in the last slot, so they are joined back
            // into the holed brep.
            ID_Tools_Class.separate_brepfaces(rest, crv_3, -Z_up, out Brep brep_halfB, out breps[num * 3], out pts);

            Curve[] proj_0 = Array.ConvertAll(crv_0, c => ID_Tools_Class.project_closest(c, brep_halfA, Z_up, tol));
            Curve[] proj_1 = r0z ? Array.ConvertAll(proj_0, c => c.DuplicateCurve()) : Array.ConvertAll(crv_1, c => ID_Tools_Class.project_closest(c, brep_halfA, Z_up, tol));
            Curve[] proj_2 = Array.ConvertAll(crv_3, c => ID_Tools_Class.project_closest(c, brep_halfB, -Z_up, tol));
            Curve[] proj_3 = r1z ? Array.ConvertAll(proj_2, c => c.DuplicateCurve()) : Array.ConvertAll(crv_2, c => ID_Tools_Class.project_closest(c, brep_halfB, -Z_up, tol));

            ID_Tools_Class.match_sort_crvs(curves, proj_0, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_1, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_3, false);
            ID_Tools_Class.match_sort_crvs(curves, proj_2, false);

            ID_Tools_Class.project_point(Point3d.Origin, brep_halfA, Z_up);
            ID_Tools_Class.project_point(top, brep_halfB, -Z_up);

            Curve[] fix_0 = new Curve[num];
            Curve[] fix_1 = new Curve[num];
            Array.Copy(Array.ConvertAll(proj_1, c => c.DuplicateCurve()), fix_0, num);
            Array.Copy(Array.ConvertAll(proj_3, c => c.DuplicateCurve()), fix_1, num);
            ID_Tools_Class.TransformGeos(proj_1, Transform.Translation(0, 0, radii[0]));
            ID_Tools_Class.TransformGeos(proj_3, Transform.Translation(0, 0, -radii[1]));

            Curve[] blend_a = new Curve[sectors];
            Curve[] blend_b = new Curve[sectors];
            for (int i = 0; i < num; i++)
            {
                bool is_linear_0 = proj_0[i].IsLinear(0.01);
                bool is_linear_2 = proj_2[i].IsLinear(0.01);
                for (int j = 0; j < sectors; j++)
                {
                    proj_1[i].NormalizedLengthParameter(j * skip, out double t, 0.000001);
                    Point3d pt_0 = proj_1[i].PointAt(t);
                    proj_3[i].NormalizedLengthParameter(j * skip, out double tt, 0.000001);
                    Point3d pt_1 = proj_3[i].PointAt(tt);

                    Curve line = new LineCurve(pt_1, pt_0);

                    bool linear_a = is_linear_0 && (j == 0 || j == sectors - 1) || !is_linear_0;
                    bool linear_b = is_linear_2 && (j == 0 || j == sectors - 1) || !is_linear_2;

                    if (!r0z && linear_a && !b0z)
                    {
                        proj_0[i].NormalizedLengthParameter(j * skip, out double ta, 0.000001);
                        Point3d pt_0b = proj_0[i].PointAt(ta);
                        Vector3d vec_0 = pt_0b - pt_0;
                        vec_0.Z = 0;
                        brep_halfA.ClosestPoint(pt_0b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_0 = ID_Tools_Class.GetSurfaceProxyCurve(brep_halfA.Faces[ID_Tools_Class.face_index(brep_halfA, ci)], pt_0b, vec_0);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_0b, curve_0.PointAtEnd, 0.001)) { curve_0.Reverse(); }
                        blend_a[j] = Curve.CreateBlendCurve(line, curve_0, BlendContinuity.Curvature, bulges[0], bulges[0]);
                    }
                    if (!r1z && linear_b && !b1z)
                    {
                        proj_2[i].NormalizedLengthParameter(j * skip, out double ta, 0.000001);
                        Point3d pt_2b = proj_2[i].PointAt(ta);
                        Vector3d vec_1 = pt_2b - pt_1;
                        vec_1.Z = 0;
                        brep_halfB.ClosestPoint(pt_2b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_1 = ID_Tools_Class.GetSurfaceProxyCurve(brep_halfB.Faces[ID_Tools_Class.face_index(brep_halfB, ci)], pt_2b, vec_1);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_2b, curve_1.PointAtStart, 0.001)) { curve_1.Reverse(); }
                        blend_b[j] = Curve.CreateBlendCurve(curve_1, line, BlendContinuity.Curvature, bulges[1], bulges[1]);
                    }
                }
                if (!r0z)
                {
                    if (is_linear_0)
                    {
                        breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { proj_0[i], proj_1[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_a[0], blend_a[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { proj_1[i], proj_0[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(proj_1[i], proj_0[i], blend_a, deg_0, false, 0.001); }
                }
                if (!r1z)
                {
                    if (is_linear_2)
                    {
                        breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { proj_3[i], proj_2[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_b[0], blend_b[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { proj_2[i], proj_3[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(proj_2[i], proj_3[i], blend_b, deg_1, false, 0.001); }
                }
                breps[num + i] = Brep.CreateFromLoft(new Curve[] { proj_1[i], proj_3[i] }, pu, pu, loft, false)[0];
            }

            // inside = false discards the split pieces within the curve box, opening the hole.
            Brep full_brep = BuildFinalBrep(brep_halfA, proj_0, brep_halfB, proj_2, breps, false);

            if (flip)
            {
                brep.Transform(mirror);
                full_brep.Transform(mirror);

                ID_Tools_Class.TransformGeos(fix_0, mirror);
                ID_Tools_Class.TransformGeos(fix_1, mirror);
            }

            if (full_brep.SolidOrientation == BrepSolidOrientation.Inward) { full_brep.Flip(); }

            crv_listA = fix_0;
            crv_listB = fix_1;

            return full_brep;
        }
        /// <summary>
        /// Builds a closed pocket solid hanging from the brep surface under the curves: a fillet at
        /// the surface, a straight wall, a fillet into the floor and a planar floor. It also
        /// outputs a placement plane on that floor.
        /// </summary>
        private Brep hole_inner(Curve[] curves, Brep brep, double extrude, List<double> radii, List<double> bulges, int sectors, double tol, out Plane pl, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            // easy_mode derives the depth from the surface itself when no extrude is given.
            bool easy_mode = extrude == 0;
            if (curves.Length == 1) { sectors = (sectors * 2) + 1; }
            double skip = 1.0 / (sectors - 1);
            Plane wp = Plane.WorldXY;
            int num = curves.Length;

            bool r0z = radii[0] == 0;
            bool r1z = radii[1] == 0;
            bool b0z = bulges[0] == 0;
            bool b1z = bulges[1] == 0;
            int deg_0 = b0z ? 2 : 4;
            int deg_1 = b1z ? 2 : 4;

            bool flip = brep.GetBoundingBox(true).Center.Z < 0;
            Transform mirror = Transform.Mirror(wp);
            if (flip) { brep.Transform(mirror); }

            Plane pln_n = wp;
            Plane pln_r = wp;

            // Only the Z of this point is used: the lowest height at which any curve's midpoint
            // projects onto the brep.
            Point3d cen_pt = curves_central_point(curves, brep, Z_up);
            // With no depth given and the surface already at the curve plane there is no pocket to
            // build, so a copy of the brep is returned together with the curves.
            if (easy_mode && cen_pt.Z == 0)
            {
                pl = wp;
                crv_listA = curves;
                crv_listB = Array.ConvertAll(curves, c => c.DuplicateCurve());
                return brep.DuplicateBrep();
            }
            // Forces the depth negative and equal in size to the surface height: a surface at Z 3
            // gives extrude -3, so the floor plane below lands at Z 0.
            if (easy_mode)
            {
                extrude = cen_pt.Z;
                extrude *= extrude < 0 ? 1 : -1;
            }
            // neg records the pocket direction (-1 downward, 1 upward) so the radius shifts and
            // blend lines below point the right way.
            double neg = extrude < 0 ? -1 : 1;
            pln_n.Origin = cen_pt;
            pln_n.Transform(Transform.Translation(0, 0, extrude));

            // Both radii are negated for the offsets, unlike hole_extrude, which uses +radii[0]
            // for the surface offset.
            double ra = -radii[0];
            double rb = -radii[1];
            Curve[] crv_0 = r0z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, ra, out Plane exp_pl_a, tol, 0.05);

            Brep[] breps = new Brep[num * 3 + 1];
            // Only the faces reached by crv_0 along +Z are used; the remaining faces are
            // discarded, since the result is the pocket solid alone.
            ID_Tools_Class.separate_brepfaces(brep, crv_0, Z_up, out Brep brep_half, out Brep rest, out Point3d[] pts);
            BoundingBox pts_bb = new BoundingBox(pts);
            // If every hit point lies at the same height within tol, the surface under the curves
            // is flat. The pocket is then made by full_extrude from the projected outline and
            // returned on its own, skipping the face-splitting path.
            if (pts_bb.Max.Z - pts_bb.Min.Z < tol)
            {
                Curve[] flat = new Curve[num];
                for (int i = 0; i < num; i++) { flat[i] = ID_Tools_Class.project_closest(curves[i], brep_half, Z_up, tol); }
                Brep flat_brep = full_extrude(flat, extrude, radii, bulges, sectors, false, tol, out Curve[] flat_A, out Curve[] flat_B);
                if (flip)
                {
                    flat_brep.Transform(mirror);
                    brep.Transform(mirror);
                    pln_n.Transform(mirror);
                    ID_Tools_Class.TransformGeos(flat, mirror);
                    ID_Tools_Class.TransformGeos(flat_A, mirror);
                    ID_Tools_Class.TransformGeos(flat_B, mirror);
                }
                pl = pln_n;
                crv_listA = flat_A;
                crv_listB = flat_B;
                return flat_brep;
            }

            // crv_top is the floor outline, offset by the second radius so the floor fillet can
            // curve out to it.
            Curve[] crv_top = r1z ? Array.ConvertAll(curves, c => c.DuplicateCurve().ToNurbsCurve()) : ID_Tools_Class.offset(curves, rb, out Plane exp_pl_b, tol, 0.05);
            crv_0 = Array.ConvertAll(crv_0, c => ID_Tools_Class.project_closest(c, brep_half, Z_up, tol));
            Curve[] crv_1 = r0z ? Array.ConvertAll(crv_0, c => c.DuplicateCurve()) : Array.ConvertAll(curves, c => ID_Tools_Class.project_closest(c, brep_half, Z_up, tol));
            // For a single curve, crv_1 is reversed if needed so both curves start at the same
            // end; match_sort_crvs then pairs them for sampling by the same normalized length.
            if (crv_0.Length == 1) { align_crvs(crv_0[0], crv_1[0]); }
            ID_Tools_Class.match_sort_crvs(crv_0, crv_1, true);

            // crv_2 and crv_3 are copied before crv_1 is shifted, so crv_3 keeps the unshifted
            // outline until it is flattened onto pln_r.
            Curve[] crv_2 = Array.ConvertAll(curves, c => c.DuplicateCurve().ToNurbsCurve());
            Curve[] crv_3 = Array.ConvertAll(crv_1, c => c.DuplicateCurve().ToNurbsCurve());
            Curve[] edge_a = Array.ConvertAll(crv_1, c => c.DuplicateCurve());

            // The wall stops one floor radius short of the floor: with the floor at Z 0, neg = -1
            // and radius 0.5, inner_z is 0.5.
            double inner_z = pln_n.OriginZ - (radii[1] * neg);
            pln_r.OriginZ = inner_z;

            // Moves the wall top off the surface by the first radius in the pocket direction; the
            // surface fillet spans that gap.
            ID_Tools_Class.TransformGeos(crv_1, Transform.Translation(0, 0, radii[0] * neg));
            ID_Tools_Class.TransformGeos(crv_2, Transform.Scale(pln_r, 1, 1, 0));
            ID_Tools_Class.TransformGeos(crv_top, Transform.Scale(pln_n, 1, 1, 0));
            ID_Tools_Class.TransformGeos(crv_3, Transform.Scale(pln_r, 1, 1, 0));

            // The input outline dropped onto the floor plane becomes the Edges B output.
            Curve[] edge_b = Array.ConvertAll(crv_2, c => c.DuplicateCurve());
            ID_Tools_Class.TransformGeos(edge_b, Transform.Scale(pln_n, 1, 1, 0));

            BlendContinuity continuity = BlendContinuity.Curvature;
            LoftType loft = LoftType.Straight;

            double[] skips = new double[sectors];
            for (int g = 0; g < sectors; g++) { skips[g] = g * skip; }
            for (int i = 0; i < num; i++)
            {
                bool is_linear_0 = crv_0[i].IsLinear(0.01);

                Curve[] blend_a = new Curve[sectors];
                Curve[] blend_b = new Curve[sectors];
                for (int j = 0; j < sectors; j++)
                {
                    // Both fillets use the linearity of crv_0, so straight edges get blends only
                    // at the two ends.
                    bool linear_a = is_linear_0 && (j == 0 || j == sectors - 1) || !is_linear_0;

                    // Surface fillet sample: a vertical line from the shifted wall top down to
                    // inner_z. curve_0 is oriented so it ends at the surface point pt_0b, and the
                    // blend runs from that end into the line's start.
                    if (!r0z && linear_a && !b0z)
                    {
                        crv_0[i].NormalizedLengthParameter(skips[j], out double ta, 0.000001);
                        Point3d pt_0b = crv_0[i].PointAt(ta);
                        crv_1[i].NormalizedLengthParameter(skips[j], out double tb, 0.000001);
                        Point3d pt_0 = crv_1[i].PointAt(tb);
                        Point3d pt_1 = new Point3d(pt_0.X, pt_0.Y, inner_z);
                        Curve line = new LineCurve(pt_0, pt_1);

                        Vector3d vec_0 = pt_0b - pt_0;
                        vec_0.Z = 0;
                        brep_half.ClosestPoint(pt_0b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_0 = ID_Tools_Class.GetSurfaceProxyCurve(brep_half.Faces[ID_Tools_Class.face_index(brep_half, ci)], pt_0b, vec_0);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_0b, curve_0.PointAtStart, 0.001)) { curve_0.Reverse(); }
                        blend_a[j] = Curve.CreateBlendCurve(curve_0, line, continuity, bulges[0], bulges[0]);
                    }
                    // Floor fillet sample: a unit line pointing in the pocket direction ends at
                    // the wall bottom. A helper line continues outward from the floor point, and
                    // the blend bends from the wall into the floor.
                    if (!r1z && linear_a && !b1z)
                    {
                        crv_2[i].NormalizedLengthParameter(skips[j], out double ta, 0.000001);
                        Point3d pt_1b = crv_2[i].PointAt(ta);
                        Curve line = new LineCurve(new Point3d(pt_1b - Z_up * neg), pt_1b);
                        crv_top[i].NormalizedLengthParameter(skips[j], out double tb, 0.000001);
                        Point3d pt_2 = crv_top[i].PointAt(tb);
                        Vector3d vec_2 = pt_2 - pt_1b;
                        vec_2.Z = 0;
                        Curve last_crv = new LineCurve(pt_2, new Point3d(pt_2 + vec_2));
                        blend_b[j] = Curve.CreateBlendCurve(line, last_crv, continuity, bulges[1], bulges[1]);
                    }
                }
                // Same slot layout as the through-hole builders: surface fillet, wall, floor
                // fillet; a zero radius leaves its slot null.
                if (!r0z)
                {
                    if (is_linear_0)
                    {
                        breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { crv_0[i], crv_1[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_a[0], blend_a[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { crv_0[i], crv_1[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(crv_0[i], crv_1[i], blend_a, deg_0, false, 0.001); }
                }
                if (!r1z)
                {
                    if (is_linear_0)
                    {
                        breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { crv_2[i], crv_top[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_b[0], blend_b[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { crv_2[i], crv_top[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(crv_2[i], crv_top[i], blend_b, deg_1, false, 0.001); }
                }
                // Wall between the shifted top outline and the outline at inner_z.
                breps[num + i] = Brep.CreateFromLoft(new Curve[] { crv_1[i], crv_3[i] }, pu, pu, loft, false)[0];
            }

            // The last slot holds the planar floor built from the floor outline.
            breps[num * 3] = Brep.CreatePlanarBreps(crv_top, 0.001)[0];

            // inside = true keeps only the surface pieces within the curves, so the pocket closes
            // into one solid.
            Brep full_brep = BuildFinalBrep(brep_half, crv_0, breps, true);

            // When not mirrored, the plane is rebuilt at the same origin with normal -Z; when
            // mirrored, the oriented plane is mirrored with the rest.
            pln_n = ID_Tools_Class.orient_plane(pln_n);

            if (flip)
            {
                brep.Transform(mirror);
                full_brep.Transform(mirror);
                pln_n.Transform(mirror);
                ID_Tools_Class.TransformGeos(edge_a, mirror);
                ID_Tools_Class.TransformGeos(edge_b, mirror);
            }
            else
            {
                pln_n = new Plane(pln_n.Origin, -Vector3d.ZAxis);
            }

            pl = pln_n;

            crv_listA = edge_a;
            crv_listB = edge_b;

            if (full_brep.SolidOrientation == BrepSolidOrientation.Inward) { full_brep.Flip(); }


            return full_brep;
        }
        /// <summary>
        /// Same construction as hole_inner, with these differences. The surface offset uses
        /// +radii[0]. The faces outside the split are kept in the last slot. BuildFinalBrep keeps
        /// the pieces outside the curves. The result is therefore the brep with the pocket cut into
        /// it rather than the pocket alone.
        /// </summary>
        private Brep hole_extrude(Curve[] curves, Brep brep, double extrude, List<double> radii, List<double> bulges, int sectors, double tol, out Plane pl, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            bool easy_mode = extrude == 0;
            if (curves.Length == 1) { sectors = (sectors * 2) + 1; }
            double skip = 1.0 / (sectors - 1);
            Plane wp = Plane.WorldXY;
            int num = curves.Length;

            bool r0z = radii[0] == 0;
            bool r1z = radii[1] == 0;
            bool b0z = bulges[0] == 0;
            bool b1z = bulges[1] == 0;
            int deg_0 = b0z ? 2 : 4;
            int deg_1 = b1z ? 2 : 4;

            bool flip = brep.GetBoundingBox(true).Center.Z < 0;
            Transform mirror = Transform.Mirror(wp);
            if (flip) { brep.Transform(mirror); }

            // Opposite sign for the surface offset from hole_inner; the floor offset still uses
            // -radii[1].
            double ra = radii[0];
            double rb = -radii[1];
            Curve[] crv_0 = r0z ? Array.ConvertAll(curves, c => c.DuplicateCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, ra, out Plane exp_pl_a, tol, 0.05);

            Brep[] breps = new Brep[num * 3 + 2];
            // The faces not reached by crv_0 go straight into the last slot and are joined back
            // into the indented brep.
            ID_Tools_Class.separate_brepfaces(brep, crv_0, Z_up, out Brep brep_half, out breps[num * 3 + 1], out Point3d[] pts);

            Curve[] crv_top = r1z ? Array.ConvertAll(curves, c => c.DuplicateCurve().ToNurbsCurve()) : ID_Tools_Library.ID_Tools_Class.offset(curves, rb, out Plane exp_pl_b, tol, 0.05);
            crv_0 = Array.ConvertAll(crv_0, c => ID_Tools_Class.project_closest(c, brep_half, Z_up, tol));
            Curve[] crv_1 = r0z ? Array.ConvertAll(crv_0, c => c.DuplicateCurve()) : Array.ConvertAll(curves, c => ID_Tools_Class.project_closest(c, brep_half, Z_up, tol));
            if (crv_0.Length == 1) { align_crvs(crv_0[0], crv_1[0]); }
            ID_Tools_Class.match_sort_crvs(crv_0, crv_1, true);

            Curve[] crv_2 = Array.ConvertAll(curves, c => c.DuplicateCurve().ToNurbsCurve());
            Curve[] crv_3 = Array.ConvertAll(crv_1, c => c.DuplicateCurve().ToNurbsCurve());
            Curve[] edge_a = Array.ConvertAll(crv_1, c => c.DuplicateCurve());

            Plane pln_n = wp;
            Plane pln_r = wp;

            Point3d cen_pt = curves_central_point(curves, brep, Z_up);
            // Here the zero-depth check comes after the split and returns the working brep itself,
            // not a copy.
            if (easy_mode && cen_pt.Z == 0)
            {
                pl = wp;
                crv_listA = curves;
                crv_listB = Array.ConvertAll(curves, c => c.DuplicateCurve());
                return brep;
            }
            if (easy_mode)
            {
                extrude = cen_pt.Z;
                extrude *= extrude < 0 ? 1 : -1;
            }
            double neg = extrude < 0 ? -1 : 1;
            pln_n.Origin = cen_pt;
            pln_n.Transform(Transform.Translation(0, 0, extrude));

            double inner_z = pln_n.OriginZ - (radii[1] * neg);
            pln_r.OriginZ = inner_z;

            ID_Tools_Class.TransformGeos(crv_1, Transform.Translation(0, 0, radii[0] * neg));
            ID_Tools_Class.TransformGeos(crv_2, Transform.Scale(pln_r, 1, 1, 0));
            ID_Tools_Class.TransformGeos(crv_top, Transform.Scale(pln_n, 1, 1, 0));
            ID_Tools_Class.TransformGeos(crv_3, Transform.Scale(pln_r, 1, 1, 0));

            Curve[] edge_b = Array.ConvertAll(crv_2, c => c.DuplicateCurve());
            ID_Tools_Class.TransformGeos(edge_b, Transform.Scale(pln_n, 1, 1, 0));

            BlendContinuity continuity = BlendContinuity.Curvature;
            LoftType loft = LoftType.Straight;

            double[] skips = new double[sectors];
            for (int g = 0; g < sectors; g++) { skips[g] = g * skip; }
            for (int i = 0; i < num; i++)
            {
                bool is_linear_0 = crv_0[i].IsLinear(0.01);
                Curve[] blend_a = new Curve[sectors];
                Curve[] blend_b = new Curve[sectors];
                for (int j = 0; j < sectors; j++)
                {
                    bool linear_a = is_linear_0 && (j == 0 || j == sectors - 1) || !is_linear_0;

                    if (!r0z && linear_a && !b0z)
                    {
                        crv_0[i].NormalizedLengthParameter(skips[j], out double ta, 0.000001);
                        Point3d pt_0b = crv_0[i].PointAt(ta);
                        crv_1[i].NormalizedLengthParameter(skips[j], out double tb, 0.000001);
                        Point3d pt_0 = crv_1[i].PointAt(tb);
                        Point3d pt_1 = new Point3d(pt_0.X, pt_0.Y, inner_z);
                        Curve line = new LineCurve(pt_0, pt_1);

                        Vector3d vec_0 = pt_0b - pt_0;
                        vec_0.Z = 0;
                        brep_half.ClosestPoint(pt_0b, out Point3d p, out ComponentIndex ci, out double a, out double b, 0.1, out Vector3d norm);
                        Curve curve_0 = ID_Tools_Library.ID_Tools_Class.GetSurfaceProxyCurve(brep_half.Faces[ID_Tools_Class.face_index(brep_half, ci)], pt_0b, vec_0);
                        if (ID_Tools_Library.ID_Tools_Class.IsClose(pt_0b, curve_0.PointAtStart, 0.001)) { curve_0.Reverse(); }
                        blend_a[j] = Curve.CreateBlendCurve(curve_0, line, continuity, bulges[0], bulges[0]);
                    }
                    if (!r1z && linear_a && !b1z)
                    {
                        crv_2[i].NormalizedLengthParameter(skips[j], out double ta, 0.000001);
                        Point3d pt_1b = crv_2[i].PointAt(ta);
                        Curve line = new LineCurve(new Point3d(pt_1b - Z_up * neg), pt_1b);
                        crv_top[i].NormalizedLengthParameter(skips[j], out double tb, 0.000001);
                        Point3d pt_2 = crv_top[i].PointAt(tb);
                        Vector3d vec_2 = pt_2 - pt_1b;
                        vec_2.Z = 0;
                        Curve last_crv = new LineCurve(pt_2, new Point3d(pt_2 + vec_2));
                        blend_b[j] = Curve.CreateBlendCurve(line, last_crv, continuity, bulges[1], bulges[1]);
                    }
                }
                if (!r0z)
                {
                    if (is_linear_0)
                    {
                        breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { crv_0[i], crv_1[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_a[0], blend_a[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[i] = b0z ? Brep.CreateFromLoft(new Curve[] { crv_0[i], crv_1[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(crv_0[i], crv_1[i], blend_a, deg_0, false, 0.001); }
                }
                if (!r1z)
                {
                    if (is_linear_0)
                    {
                        breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { crv_2[i], crv_top[i] }, pu, pu, loft, false)[0] : Brep.CreateFromLoft(new Curve[] { blend_b[0], blend_b[sectors - 1] }, pu, pu, loft, false)[0];
                    }
                    else { breps[num * 2 + i] = b1z ? Brep.CreateFromLoft(new Curve[] { crv_2[i], crv_top[i] }, pu, pu, loft, false)[0] : ID_Tools_Class.edge_srf(crv_2[i], crv_top[i], blend_b, deg_1, false, 0.001); }
                }
                breps[num + i] = Brep.CreateFromLoft(new Curve[] { crv_1[i], crv_3[i] }, pu, pu, loft, false)[0];
            }

            breps[num * 3] = Brep.CreatePlanarBreps(crv_top, 0.001)[0];

            // inside = false drops the surface pieces within the curve box, opening the surface to
            // the pocket walls.
            Brep full_brep = BuildFinalBrep(brep_half, crv_0, breps, false);
            pln_n = ID_Tools_Class.orient_plane(pln_n);

            if (flip)
            {
                full_brep.Transform(mirror);
                brep.Transform(mirror);
                pln_n.Transform(mirror);
                ID_Tools_Class.TransformGeos(edge_a, mirror);
                ID_Tools_Class.TransformGeos(edge_b, mirror);
            }
            else
            {
                pln_n = new Plane(pln_n.Origin, -Vector3d.ZAxis);
            }

            pl = pln_n;

            crv_listA = edge_a;
            crv_listB = edge_b;

            if (full_brep.SolidOrientation == BrepSolidOrientation.Inward) { full_brep.Flip(); }

            return full_brep;
        }
        /// <summary>
        /// Builds an extruded solid from a bottom fillet ring, a straight wall, a top fillet ring
        /// and two planar caps, each ring with its own radius and bulge. The input curves are
        /// transformed in place to world XY, built there and returned to their own plane.
        /// </summary>
        private static Brep full_extrude(Curve[] crvs, double extrude, List<double> rads, List<double> bulges, int sectors, bool centre, double tol, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            // Copies the list so setting a bulge to 0.72 below does not alter the caller's list.
            bulges = new List<double>(bulges);
            Plane pl = ID_Tools_Class.curves_plane(crvs, 0.01);
            Transform xx = Transform.PlaneToPlane(pl, Plane.WorldXY);
            Transform yy = Transform.PlaneToPlane(Plane.WorldXY, pl);
            ID_Tools_Class.TransformGeos(crvs, xx);
            int num = crvs.Length;

            // A negative extrude without centring is built upward and mirrored below the plane at
            // the end.
            bool not_centre = !centre && extrude != Math.Abs(extrude);

            extrude = Math.Abs(extrude);
            // Radii are clamped so the fillets fit the height. With extrude 10 and radii 4 and 7,
            // rad[1] becomes 6 and ok turns false, so no wall is lofted. With radii 12 and 2,
            // rad[0] becomes 10 and rad[1] becomes 0.
            double[] rad = new double[] { Math.Max(rads[0], 0.0), Math.Max(rads[1], 0.0) };
            bool ok = rad[0] < extrude;
            if (!ok)
            {
                rad[0] = extrude;
                rad[1] = 0.0;
            }
            if (rad[1] > extrude - rad[0])
            {
                rad[1] = extrude - rad[0];
                ok = false;
            }

            // A bulge of -1 or less enlarges that radius by 1.5 and switches to bulge 0.72 when it
            // still fits. With extrude 10, radii 2 and 2: 3 <= 8 so rad[0] becomes 3, then 3 <= 7
            // so rad[1] becomes 3.
            bool ok0 = bulges[0] <= -1 && ((rad[0] * 1.5) <= extrude - rad[1]);

            if (ok0)
            {
                rad[0] *= 1.5;
                bulges[0] = 0.72;
            }
            // Tested against the already enlarged rad[0], so the two enlargements together cannot
            // exceed the extrude height.
            bool ok1 = bulges[1] <= -1 && ((rad[1] * 1.5) <= extrude - rad[0]);
            if (ok1)
            {
                rad[1] *= 1.5;
                bulges[1] = 0.72;
            }

            bool do_ring_a = rad[0] != 0.0;
            bool do_ring_b = rad[1] != 0.0;

            // crv_a and crv_d are the cap outlines, offset by each radius; crv_b and crv_c are the
            // full outline copies lifted to the top of each fillet.
            Curve[] crv_a = ID_Tools_Class.offset(crvs, -rad[0], out Plane exp_plane, tol, 0.05);
            Curve[] crv_b = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            Curve[] crv_c = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            Curve[] crv_d = ID_Tools_Class.offset(crvs, -rad[1], out exp_plane, tol, 0.05);
            // If the offset curve does not start one radius from the outline start, the two sets
            // are re-paired so sampling by normalized length lines up.
            if (Math.Abs(crv_a[0].PointAtStart.DistanceTo(crv_b[0].PointAtStart) - rad[0]) > tol) { ID_Tools_Class.match_sort_crvs(crv_a, crv_b, true); }
            if (Math.Abs(crv_d[0].PointAtStart.DistanceTo(crv_b[0].PointAtStart) - rad[1]) > tol) { ID_Tools_Class.match_sort_crvs(crv_d, crv_b, true); }
            // Heights: the wall runs from rad[0] to extrude - rad[1]. With extrude 10 and radii 2
            // and 3, crv_b goes to 2 and crv_c to 3, then up 4 more to 7; the top ring occupies 7
            // to 10.
            Transform to_0 = Transform.Translation(0, 0, rad[0]);
            Transform to_a = Transform.Translation(0, 0, rad[1]);
            Transform to_b = Transform.Translation(0, 0, extrude - (rad[1] * 2.0));
            Transform to_c = Transform.Translation(0, 0, extrude);
            Transform to_d = Transform.Mirror(Plane.WorldXY);
            Transform to_e = Transform.Translation(0, 0, -(extrude * 0.5));

            Curve[] fix_a = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            Curve[] fix_b = Array.ConvertAll(crvs, c => c.DuplicateCurve());

            Brep[] breps = new Brep[(num * 3) + 2];
            LoftType loft = LoftType.Straight;
            Curve[] loft_pair = new Curve[2];

            for (int i = 0; i < num; i++)
            {
                crv_b[i].Transform(to_0);
                crv_c[i].Transform(to_a);
                // Straight edges are sampled only at their two ends; curved edges use the full
                // sector count.
                int edge_sectors = crv_b[i].IsLinear(0.01) ? 2 : sectors;
                if (do_ring_a)
                {
                    int deg = bulges[0] == 0 ? 2 : 4;
                    Curve[] edges = simple_edges(crv_a[i], crv_b[i], bulges[0], edge_sectors);
                    breps[num + i] = ID_Tools_Class.edge_srf(crv_a[i], crv_b[i], edges, deg, false, 0.001);
                }
                // The top ring is built like a bottom ring, from Z 0 to rad[1]. It is then
                // mirrored through XY and raised by extrude, so it spans extrude - rad[1] to
                // extrude.
                if (do_ring_b)
                {
                    int deg = bulges[1] == 0 ? 2 : 4;
                    Curve[] edges = simple_edges(crv_d[i], crv_c[i], bulges[1], edge_sectors);
                    breps[num * 2 + i] = ID_Tools_Class.edge_srf(crv_d[i], crv_c[i], edges, deg, false, 0.001);
                    breps[num * 2 + i].Transform(to_d);
                    breps[num * 2 + i].Transform(to_c);
                }
                crv_c[i].Transform(to_b);

                // When a radius was clamped, ok is false and the fillets meet directly with no
                // wall between them.
                if (ok)
                {
                    loft_pair[0] = crv_b[i];
                    loft_pair[1] = crv_c[i];
                    breps[i] = Brep.CreateFromLoft(loft_pair, pu, pu, loft, false)[0];
                }
                // The top outline output sits at the full extrude height.
                fix_b[i].Transform(to_c);
            }
            // Caps are planar faces on the offset outlines, the bottom at 0 and the top raised to
            // extrude.
            breps[num * 3] = Brep.CreatePlanarBreps(crv_a, 0.01)[0];
            breps[(num * 3) + 1] = Brep.CreatePlanarBreps(crv_d, 0.01)[0];
            breps[(num * 3) + 1].Transform(to_c);
            // Joins at 0.1 tolerance and returns the first piece.
            Brep solid = Brep.JoinBreps(breps, 0.1, 0.1)[0];
            // Mirroring through XY turns the upward build into a downward one for negative
            // extrude.
            if (not_centre)
            {
                solid.Transform(to_d);
                ID_Tools_Class.TransformGeos(fix_a, to_d);
                ID_Tools_Class.TransformGeos(fix_b, to_d);
            }

            // Centring moves everything down by half the height, so the solid straddles the curve
            // plane.
            if (centre)
            {
                solid.Transform(to_e);
                ID_Tools_Class.TransformGeos(fix_a, to_e);
                ID_Tools_Class.TransformGeos(fix_b, to_e);
            }

            // Returns the solid and edge curves from world XY to the curves' own plane.
            solid.Transform(yy);
            ID_Tools_Class.TransformGeos(fix_a, yy);
            ID_Tools_Class.TransformGeos(fix_b, yy);

            crv_listA = fix_a;
            crv_listB = fix_b;

            return solid;
        }
        /// <summary>
        /// Equal-radius extrusion. One fillet ring is built at the bottom and duplicated, mirrored
        /// and raised to form the top. The input curves are assumed to lie in world XY and are
        /// moved in place.
        /// </summary>
        private static Brep quick_extrude(Curve[] crvs, double extrude, double radius, double bulge, int sectors, bool centre, double tol, out Curve[] crv_listA, out Curve[] crv_listB)
        {
            int num = crvs.Length;
            // Negative extrude, when not centred, is built upward and mirrored below at the end.
            bool not_centre = !centre && extrude != Math.Abs(extrude);

            extrude = Math.Abs(extrude);
            int deg = bulge == 0 ? 2 : 4;

            // The two fillets must fit the height. A radius of 6 with extrude 10 is clamped to 5,
            // and with size_pass false no wall is lofted.
            bool size_pass = radius < (extrude * 0.5);
            if (!size_pass) { radius = extrude * 0.5; }

            // A bulge of -1 or less widens the radius by 1.5 and uses bulge 0.72 when three radii
            // plus tol still fit: radius 2 with extrude 10 becomes 3.
            if (bulge <= -1 && ((radius * 3.0) + tol) < extrude)
            {
                radius *= 1.5;
                bulge = 0.72;
            }

            // crv_a is the cap outline offset inward by the radius, re-paired with the input
            // curves if its start is not one radius from theirs.
            Curve[] crv_a = ID_Tools_Class.offset(crvs, -radius, out Plane exp_plane, tol, 0.05);
            Curve[] crv_b = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            if (Math.Abs(crv_a[0].PointAtStart.DistanceTo(crvs[0].PointAtStart) - radius) > tol) { ID_Tools_Class.match_sort_crvs(crv_a, crvs, true); }
            Transform to_0 = Transform.Translation(0, 0, radius);
            Transform to_a = Transform.Translation(0, 0, extrude - radius);
            Transform to_b = Transform.Translation(0, 0, extrude);
            Transform to_d = Transform.Mirror(Plane.WorldXY);
            Transform to_e = Transform.Translation(0, 0, -(extrude * 0.5));


            Curve[] fix_a = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            Curve[] fix_b = Array.ConvertAll(crvs, c => c.DuplicateCurve());

            Brep[] breps = new Brep[(num * 3) + 2];
            LoftType loft = LoftType.Straight;
            Curve[] loft_pair = new Curve[2];

            for (int i = 0; i < num; i++)
            {
                bool is_linear = crvs[i].IsLinear(0.01);
                // The input curves themselves are lifted to the top of the bottom fillet. With
                // extrude 10 and radius 2 the wall spans 2 to 8.
                crvs[i].Transform(to_0);
                crv_b[i].Transform(to_a);
                loft_pair[0] = crvs[i];
                loft_pair[1] = crv_b[i];
                // The wall loft is flipped after creation.
                if (size_pass)
                {
                    breps[i] = Brep.CreateFromLoft(loft_pair, pu, pu, loft, false)[0];
                    breps[i].Flip();
                }
                int edge_sectors = is_linear ? 2 : sectors;
                // The bottom fillet ring runs between the lifted outline and the cap outline. Its
                // duplicate, mirrored through XY and raised by extrude, becomes the top ring, 8 to
                // 10 in the example above.
                Curve[] edges = simple_edges(crv_a[i], crvs[i], bulge, edge_sectors);
                breps[num + i] = ID_Tools_Class.edge_srf(crvs[i], crv_a[i], edges, deg, false, 0.001);
                breps[num * 2 + i] = breps[num + i].DuplicateBrep();
                breps[num * 2 + i].Transform(to_d);
                breps[num * 2 + i].Transform(to_b);
                fix_b[i].Transform(to_b);
            }
            // The top cap is a duplicate of the bottom cap raised by extrude.
            breps[num * 3] = Brep.CreatePlanarBreps(crv_a, 0.001)[0];
            breps[(num * 3) + 1] = breps[num * 3].DuplicateBrep();
            breps[(num * 3) + 1].Transform(to_b);
            // Nulls are removed first because the wall slots stay empty when the radius was
            // clamped.
            Brep solid = Brep.JoinBreps(ID_Tools_Class.remove_nulls(breps), 0.001, 0.1)[0];
            if (not_centre)
            {
                solid.Transform(to_d);
                ID_Tools_Class.TransformGeos(fix_a, to_d);
                ID_Tools_Class.TransformGeos(fix_b, to_d);
            }

            if (centre)
            {
                solid.Transform(to_e);
                ID_Tools_Class.TransformGeos(fix_a, to_e);
                ID_Tools_Class.TransformGeos(fix_b, to_e);
            }

            crv_listA = fix_a;
            crv_listB = fix_b;
            return solid;
        }
        /// <summary>
        /// Plain prism: each curve is lofted straight to a copy moved along the curve plane's
        /// normal by length, and the ends are closed with planar caps. A negative length moves the
        /// copy the other way.
        /// </summary>
        private static Brep capped_extrude(Curve[] crvs, out Curve[] crv_listA, out Curve[] crv_listB, double length = 5, bool centre = false)
        {
            int num = crvs.Length;

            Plane pl = ID_Tools_Class.curves_plane(crvs, 0.01);

            // The extrusion follows the normal of the fitted curve plane, so it is perpendicular
            // to the curves rather than to world Z.
            Vector3d dvec = pl.Normal * length;

            Transform to_a = Transform.Translation(dvec);
            // Centring moves the input curves back by half the vector in place, so the caps built
            // from them below also sit centred.
            if (centre)
            {
                ID_Tools_Class.TransformGeos(crvs, Transform.Translation(-dvec * 0.5));
                pl.Transform(Transform.Translation(-dvec * 0.5));
            }
            // fix_a is the bottom outline and fix_b the same outline moved by the full vector;
            // each pair is lofted into a side face.
            Curve[] fix_a = Array.ConvertAll(crvs, c => c.DuplicateCurve());
            Curve[] fix_b = Array.ConvertAll(crvs, c => c.DuplicateCurve());

            ID_Tools_Class.TransformGeos(fix_b, to_a);
            Brep[] breps = new Brep[num + 2];
            LoftType loft = LoftType.Straight;
            Curve[] loft_pair = new Curve[2];
            for (int i = 0; i < num; i++)
            {
                loft_pair[0] = fix_a[i];
                loft_pair[1] = fix_b[i];
                breps[i + 1] = Brep.CreateFromLoft(loft_pair, pu, pu, loft, false)[0];
            }
            // Slot 0 is the bottom cap and the last slot its copy moved to the far end.
            breps[0] = Brep.CreatePlanarBreps(crvs, 0.001)[0];
            breps[num + 1] = breps[0].DuplicateBrep();
            breps[num + 1].Transform(to_a);
            Brep solid = Brep.JoinBreps(breps, 0.001, 0.1)[0];
            // Ensures outward normals, which matters when a negative length reverses the loft
            // direction.
            if (solid.SolidOrientation == BrepSolidOrientation.Inward) { solid.Flip(); }
            crv_listA = fix_a;
            crv_listB = fix_b;
            return solid;
        }
        /// <summary>
        /// Joins the new pocket faces, splits brep_half along the surface curves and keeps the
        /// pieces selected by inside. Those are joined with the new faces, and the first resulting
        /// brep is returned.
        /// </summary>
        private static Brep BuildFinalBrep(Brep brep_half, Curve[] curves, Brep[] final_breps, bool inside = false)
        {
            Brep[] extrude = Brep.JoinBreps(final_breps, 0.001, 0.1);
            // A second join at the looser 0.01 tolerance is tried when the first join leaves
            // several pieces.
            if (extrude.Length > 1) { extrude = Brep.JoinBreps(extrude, 0.01, 0.1); }
            // The selection box is the union of the curve boxes expanded by 0.1.
            BoundingBox bb_ex = ID_Tools_Class.bb_union(curves, 0.1);
            // Splitting along the surface curves separates the face region under the curves from
            // the rest.
            Brep[] cut_top = brep_half.Split(curves, 0.001);

            int top_num = cut_top.Length;
            int bot_num = extrude.Length;
            Brep[] valids = new Brep[top_num + bot_num];
            int n = 0;
            for (int i = 0; i < top_num; i++)
            {
                bool is_in = ID_Tools_Class.boxboxinside2D(bb_ex, cut_top[i].GetBoundingBox(true));
                // inside keeps the pieces for which boxboxinside2D(curve box, piece box) is true,
                // and !inside keeps the others.
                if ((inside && is_in) || (!inside && !is_in))
                {
                    valids[n++] = cut_top[i];
                }
            }
            for (int i = 0; i < bot_num; i++)
            {
                valids[n++] = extrude[i];
            }
            Brep[] joined = Brep.JoinBreps(ID_Tools_Class.remove_nulls(valids), 0.001, 0.1);
            // The final join is retried at 0.01 when it leaves several pieces or a non-solid, and
            // only the first brep is returned.
            if (joined.Length > 1 || !joined[0].IsSolid) { joined = Brep.JoinBreps(joined, 0.01, 0.1); }
            return joined[0];
        }
        /// <summary>
        /// Two-surface version for through-holes: each half is split by its own curves and filtered
        /// by its own curve box before everything is joined.
        /// </summary>
        private static Brep BuildFinalBrep(Brep brep_halfA, Curve[] curves_A, Brep brep_halfB, Curve[] curves_B, Brep[] final_breps, bool inside = false)
        {
            Brep[] extrude = Brep.JoinBreps(final_breps, 0.001, 0.1);
            BoundingBox bb_ex_A = ID_Tools_Class.bb_union(curves_A, 0.1);
            BoundingBox bb_ex_B = ID_Tools_Class.bb_union(curves_B, 0.1);
            // Splits here use 0.01, looser than the single-half version.
            Brep[] cut_v_A = brep_halfA.Split(curves_A, 0.01);
            Brep[] cut_v_B = brep_halfB.Split(curves_B, 0.01);

            int tops_a = cut_v_A.Length;
            int tops_b = cut_v_B.Length;
            int bot_num = extrude.Length;
            Brep[] valids = new Brep[tops_a + tops_b + bot_num];
            int n = 0;
            for (int i = 0; i < tops_a; i++)
            {
                bool is_in = ID_Tools_Class.boxboxinside2D(bb_ex_A, cut_v_A[i].GetBoundingBox(true));
                if ((inside && is_in) || (!inside && !is_in))
                {
                    valids[n++] = cut_v_A[i];
                }
            }
            for (int i = 0; i < tops_b; i++)
            {
                bool is_in = ID_Tools_Class.boxboxinside2D(bb_ex_B, cut_v_B[i].GetBoundingBox(true));
                if ((inside && is_in) || (!inside && !is_in))
                {
                    valids[n++] = cut_v_B[i];
                }
            }
            for (int i = 0; i < bot_num; i++)
            {
                valids[n++] = extrude[i];
            }
            Brep[] joined = Brep.JoinBreps(ID_Tools_Class.remove_nulls(valids), 0.001, 0.1);
            if (joined.Length > 1 || !joined[0].IsSolid) { joined = Brep.JoinBreps(joined, 0.01, 0.1); }
            return joined[0];
        }
        /// <summary>
        /// Reverses crvB in place when its end is nearer crvA's start than its own start, so both
        /// curves then run from the same end.
        /// </summary>
        private static void align_crvs(Curve crvA, Curve crvB)
        {
            if (crvA.PointAtStart.DistanceToSquared(crvB.PointAtStart) > crvA.PointAtStart.DistanceToSquared(crvB.PointAtEnd)) { crvB.Reverse(); }
        }
        /// <summary>
        /// Returns only a height: the lowest Z among the projections of each curve's midpoint onto
        /// the brep along direction. X and Y are always 0.
        /// </summary>
        private static Point3d curves_central_point(Curve[] curves, Brep brep, Vector3d direction)
        {
            double min_z = double.MaxValue;
            for (int i = 0, n = curves.Length; i < n; i++)
            {
                double z = ID_Tools_Class.project_point(curves[i].PointAtMid, brep, direction).Z;
                if (z < min_z) { min_z = z; }
            }
            // The hole builders use only this Z, as the origin height of the floor plane.
            return new Point3d(0, 0, min_z);
        }
        /// <summary>
        /// Makes one profile curve per sample, from crvA to crvB at equal normalized lengths. Bulge
        /// 0 gives straight lines, a negative bulge gives arcs, and a positive bulge gives
        /// curvature-continuous blends.
        /// </summary>
        private static Curve[] simple_edges(Curve crvA, Curve crvB, double bulge, int sectors)
        {
            // Samples include both ends: 2 sectors gives t = 0 and 1, and 27 gives steps of 1/26.
            double skip = 1.0 / (sectors - 1);
            Point3d[] pts_a = new Point3d[sectors];
            Point3d[] pts_b = new Point3d[sectors];

            for (int i = 0; i < sectors; i++)
            {
                double t = skip * i;
                crvA.NormalizedLengthParameter(t, out double a, 0.000001);
                pts_a[i] = crvA.PointAt(a);
                crvB.NormalizedLengthParameter(t, out double b, 0.000001);
                pts_b[i] = crvB.PointAt(b);
            }
            Curve[] edges = new Curve[sectors];
            Vector3d zUp = Vector3d.ZAxis;
            // Zero bulge makes chamfer-like straight profiles.
            if (bulge == 0)
            {
                for (int i = 0; i < sectors; i++)
                {
                    edges[i] = new LineCurve(pts_a[i], pts_b[i]);
                }
                return edges;
            }
            else if (bulge < 0)
            {
                // Arcs start at the crvB point heading straight down and end at the crvA point.
                for (int i = 0; i < sectors; i++)
                {
                    edges[i] = new ArcCurve(new Arc(pts_b[i], -zUp, pts_a[i]));
                }
                return edges;
            }
            // Blends from a vertical line ending at the crvB point into a horizontal line leaving
            // the crvA point away from crvB, giving a rounded corner with bulge as the tension at
            // both ends.
            for (int i = 0; i < sectors; i++)
            {
                Vector3d vec = pts_a[i] - pts_b[i];
                vec.Z = 0;
                Curve curve_0 = new LineCurve(pts_a[i], pts_a[i] + vec);
                Curve line = new LineCurve(new Point3d(pts_b[i].X, pts_b[i].Y, pts_b[i].Z + 1), pts_b[i]);
                edges[i] = Curve.CreateBlendCurve(line, curve_0, BlendContinuity.Curvature, bulge, bulge);
            }
            return edges;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Extrude_Indent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("7848C688-4462-444E-AB5A-EF6A04B4E95A"); }
        }
    }
}
