/*
 * Cuts a brep with a plane and rebuilds the cut either as a flat cap or as a blended fillet band
 * ending in a capped outline. SolveInstance maps the brep so the chosen plane becomes world XY and
 * optionally mirrors it to choose the side. It then cuts at a height equal to the fillet radius
 * with separate, which keeps only geometry above that height and returns the cut curves. With a
 * zero radius those curves are capped directly; otherwise they are offset by the negative radius,
 * flattened to z = 0, bridged to the cut by fillet_breps, capped, joined and mapped back.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static System.Collections.Specialized.BitVector32;
using Intersection = Rhino.Geometry.Intersect.Intersection;

namespace ID_Tools
{
    public class Split_Brep : GH_Component
    {
        /// <summary>
        /// When on, the fillet radius is recomputed from outline extents before offsetting.
        /// </summary>
        bool match;
        /// <summary>
        /// When on, planar caps close the cut or offset outlines.
        /// </summary>
        bool cap = true;

        /// <summary>
        /// Holds the edges of the latest input brep in its input position; DrawViewportWires draws
        /// them gray, and they are refilled on each solve.
        /// </summary>
        List<Curve> preview_curves = new List<Curve>();

        public Split_Brep()
          : base("Split Brep", "Split Brep",
              "Split a brep with a plane",
              "Design", "3D Tools")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Split Brep Help</h1><p>Splits a Brep with a plane and optionally applies a filleted transition between the resulting geometry.</p><ul><li><b>Fillet:</b> Sets the radius of the rounded edge. Set to 0 for a sharp, clean cut.</li><li><b>Blend:</b> Adjusts the curvature/smoothness of the fillet.</li><li><b>Flip:</b> Reverses the final orientation of the output geometry.</li></ul></body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "brep", "Geometry to be split", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "plane", "Orientation of the split", GH_ParamAccess.item);
            pManager.AddNumberParameter("Fillet", "fillet", "Radius of transition fillet", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Blend", "blend", "Blend factor (0-1)", GH_ParamAccess.item, 0.68);
            pManager.AddBooleanParameter("Flip", "flip", "Flip final geometry orientation", GH_ParamAccess.item, false);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "breps", "Resulting joined Breps", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curves", "curves", "Intersection/split curves", GH_ParamAccess.list);
        }


        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each toggle records an undo event before flipping its field, then re-solves.
            Menu_AppendItem(menu, "cap", (s, e) =>
            {
                RecordUndoEvent("cap Toggle");
                cap = !cap;
                ExpireSolution(true);
            }, enabled: true, checkState: cap);

            Menu_AppendItem(menu, "match", (s, e) =>
            {
                RecordUndoEvent("match Toggle");
                match = !match;
                ExpireSolution(true);
            }, enabled: true, checkState: match);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("cap", cap);
            writer.SetBoolean("match", match);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Missing keys keep the field defaults, which are cap on and match off.
            reader.TryGetBoolean("cap", ref cap);
            reader.TryGetBoolean("match", ref match);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            // An unconnected Plane input leaves world ZX as the cut plane.
            Plane pln = Plane.WorldZX;
            double fillet = 0;
            double blend = 0.68;
            bool flip = false;

            if (!DA.GetData(0, ref brep)) { return; }
            // The brep is duplicated so the transforms below never move the input geometry.
            brep = brep.DuplicateBrep();
            DA.GetData(1, ref pln);
            DA.GetData(2, ref fillet);
            DA.GetData(3, ref blend);
            DA.GetData(4, ref flip);

            List<Brep> bb = new List<Brep>();
            preview_curves.Clear();
            // Edges are copied before any transform, so the preview stays at the input position.
            // They are also copied before the early return, so the preview shows even when no cut
            // is made.
            preview_curves.AddRange(brep.DuplicateEdgeCurves());

            //reorient curve so split can be on XY plane
            Transform newLoc_t = Transform.PlaneToPlane(pln, Plane.WorldXY);
            // newLoc_t puts the cut plane onto world XY, and reverse_t maps the results back.
            Transform reverse_t = Transform.PlaneToPlane(Plane.WorldXY, pln);

            // The actual cut is made parallel to XY at height fillet, which leaves a band of that
            // height above the input plane for the fillet surfaces. With fillet 2 the cut is at z
            // = 2.
            Plane plane = new Plane(new Point3d(0, 0, fillet), Vector3d.XAxis, Vector3d.YAxis);
            Transform mirror = Transform.Mirror(Plane.WorldXY);

            brep.Transform(newLoc_t);
            // Mirroring in XY swaps which side of the input plane lies above z = 0, and only the
            // part above the cut is kept.
            if (flip) { brep.Transform(mirror); }

            BoundingBox b_box = brep.GetBoundingBox(true);

            // A brep that does not reach 0.05 past the cut height or 0.05 below the plane is
            // returned unchanged after undoing the mirror and mapping back, with nothing sent to
            // Curves. With fillet 2, a brep from z = -1 to 1.5 is returned as it is.
            if (b_box.Max.Z < fillet + 0.05 || b_box.Min.Z > -0.05)
            {
                if (flip) { brep.Transform(mirror); }
                brep.Transform(reverse_t);
                bb.Add(brep);
                DA.SetDataList(0, bb);
                return;
            }

            // separation
            Curve[] edge = separate(brep, plane, out Brep main_brep, out Brep end_brep, 0.01);
            int edge_int = edge.Length;

            // main fillet and offset calculations
            if (fillet == 0)
            {
                bb.Add(main_brep);
                bb.Add(end_brep);
                if (cap) { bb.AddRange(Brep.CreatePlanarBreps(edge, 0.01)); }
                Brep[] final = Brep.JoinBreps(bb, 0.0001, 0.0001);
                // A product of two transforms applies the right-hand one first, so with flip the
                // mirror is undone before reverse_t is applied.
                Transform output_t = flip ? reverse_t * mirror : reverse_t;
                ID_Tools_Library.ID_Tools_Class.TransformGeos(final, output_t);
                ID_Tools_Library.ID_Tools_Class.TransformGeos(edge, reverse_t);
                DA.SetDataList(0, final);
                DA.SetDataList(1, edge);
            }
            else
            {
                // mark closest end to main fillet - runs inverse distance logic from each endpoint to midpoint between endpoints
                int[] chain_keys = ID_Tools_Library.ID_Tools_Class.sort_crvs(edge, out bool[] closed, out Point3d[] start_pts, out Point3d[] end_pts);
                // offset_edges has one slot per cut curve and is filled group by group below.
                Curve[] offset_edges = new Curve[edge_int];

                if (match)
                {
                    // This plane runs through the brep's box at z = 0, the input plane, so
                    // secondary_edge is where the input plane meets the brep.
                    PlaneSurface box_plane = PlaneSurface.CreateThroughBox(Plane.WorldXY, b_box);

                    Intersection.BrepSurface(brep, box_plane, 0.0001, out Curve[] secondary_edge, out _);

                    // outer edges + end fillet
                    var bb1 = ID_Tools_Library.ID_Tools_Class.bb_union(edge);
                    var bb2 = ID_Tools_Library.ID_Tools_Class.bb_union(secondary_edge, -fillet);

                    // x - length
                    double x = ((bb1.Max.X - bb1.Min.X) - (bb2.Max.X - bb2.Min.X));
                    // y - width
                    double y = ((bb1.Max.Y - bb1.Min.Y) - (bb2.Max.Y - bb2.Min.Y));

                    // The new radius is the mean of the X and Y extent differences, halved.
                    // Extents of 10 by 6 and 8 by 4 give x = 2 and y = 2, so fillet = (2 + 2) *
                    // 0.25 = 1. The cut height was already set from the input fillet, so only the
                    // offsets and later steps use this value.
                    fillet = (x + y) * 0.25;
                }

                int edge_int_index = 0;
                // closed has one entry per group from sort_crvs, so its length is the group count.
                for (int i = 0, edge_tot = closed.Length; i < edge_tot; i++)
                {
                    Curve[] e = ID_Tools_Library.ID_Tools_Class.items_by_key(edge, chain_keys, i);
                    int len = e.Length;

                    // Offsets are written in the order of the sort_crvs groups, so offset_edges
                    // lines up with that grouping.
                    Array.Copy(ID_Tools_Library.ID_Tools_Class.offset(e, -fillet, out _, 0.0001, 0.05), 0, offset_edges, edge_int_index, len);
                    edge_int_index += len;
                }

                // get offset edges back to proper orientation
                Transform scale = Transform.Scale(Plane.WorldXY, 1, 1, 0);
                // Scaling Z to 0 about XY drops the offsets from the cut height onto the input
                // plane, so the fillet band spans z = fillet down to z = 0 and any caps lie on
                // that plane.
                ID_Tools_Library.ID_Tools_Class.TransformGeos(offset_edges, scale);

                // create fillet surfaces, cap, and move back
                bb.Add(main_brep);
                bb.Add(end_brep);
                // Builds one surface per offset curve, between it and the cut curve at the same
                // index, with blend as the bulge and nine sections.
                bb.AddRange(fillet_breps(main_brep, edge, offset_edges, blend, 9));
                if (cap) { bb.AddRange(Brep.CreatePlanarBreps(offset_edges, 0.01)); }

                Brep[] final = Brep.JoinBreps(bb, 0.001, 1);
                Transform output_t = flip ? reverse_t * mirror : reverse_t;
                ID_Tools_Library.ID_Tools_Class.TransformGeos(final, output_t);

                Transform combined_t = reverse_t * scale;
                // The cut curves are flattened onto the input plane as well before being mapped
                // back, so the Curves output lies on the input plane.
                ID_Tools_Library.ID_Tools_Class.TransformGeos(edge, combined_t);

                DA.SetDataList(0, final);
                DA.SetDataList(1, edge);
            }
        }

        /// <summary>
        /// Builds one edge surface for each crvsB[i], between it and crvsA[i], guided by blend
        /// curves sampled at matching length fractions along both. crvsA must have at least as many
        /// entries as crvsB, in matching order.
        /// </summary>
        private Brep[] fillet_breps(Brep brep, Curve[] crvsA, Curve[] crvsB, double bulge, int sectors = 9, double tol = 0.001)
        {
            BlendContinuity cont = BlendContinuity.Curvature;

            int crvsB_count = crvsB.Length;
            Brep[] output = new Brep[crvsB_count];
            Curve[] blend_crvs = new Curve[sectors];

            // run a zero bulge blend instead
            if (bulge == 0)
            {
                for (int i = 0; i < crvsB_count; i++)
                {
                    // With zero bulge, edge_srf receives the sectors-long blend_crvs array with no
                    // curves filled in, along with the value 2.
                    output[i] = ID_Tools_Library.ID_Tools_Class.edge_srf(crvsB[i], crvsA[i], blend_crvs, 2);
                }
                return output;
            }

            // sectors guides take more account of distance which prevents twisting traversal between start and end heights. 
            int u_dir = 4;
            // With 9 sectors the guides are 0, 0.125, and so on up to 1.
            double step = 1 / (double)(sectors - 1);
            double[] guides = new double[sectors];
            for (int i = 0; i < sectors; i++) { guides[i] = i * step; }

            // special guide for linear curves, evenly distributed positions
            double[] guides2 = new double[] { 0, 1 / 3d, 2 / 3d, 1 };

            for (int i = 0; i < crvsB_count; i++)
            {
                bool linear = crvsB[i].IsLinear(0.01);
                // Linear offset curves get four blend curves at thirds of their length; other
                // curves get one per guide.
                int z_max = linear ? 4 : sectors;
                blend_crvs = new Curve[z_max];

                int last_face = 0;
                for (int j = 0; j < z_max; j++)
                {
                    double param = linear ? guides2[j] : guides[j];
                    // Points are taken at equal fractions of length, not of parameter, so both
                    // curves are sampled at matching positions even when they are parameterised
                    // differently.
                    crvsA[i].NormalizedLengthParameter(param, out double t0, 0.001);
                    Point3d pt0 = crvsA[i].PointAt(t0);

                    crvsB[i].NormalizedLengthParameter(param, out double t, 0.001);
                    Point3d pt = crvsB[i].PointAt(t);

                    Vector3d diff = pt - pt0;
                    diff.Z = 0;

                    // diff is the horizontal step from the cut point to the offset point, and the
                    // proxy line runs from pt + diff back to pt. For pt0 (0, 0, 2) and pt (1, 0,
                    // 0) the line runs from (2, 0, 0) to (1, 0, 0).
                    Curve proxy = new LineCurve(pt + diff, pt);

                    brep.ClosestPoint(pt0, out Point3d _, out ComponentIndex com, out double _, out double _, 0.1, out Vector3d _);
                    // pt0 lies on the cut boundary, so the hit may be a vertex or an edge, which
                    // gives a face beside it.
                    int index = ID_Tools_Library.ID_Tools_Class.face_index(brep, com);

                    // An index past the face count reuses the previous sample's face, or face 0
                    // for the first sample.
                    if (index >= brep.Faces.Count) { index = last_face; }
                    else { last_face = index; }

                    Curve surf_edge = ID_Tools_Library.ID_Tools_Class.GetSurfaceProxyCurve(brep.Faces[index], pt0, Vector3d.ZAxis);
                    // This is a curvature-continuous blend between the proxy line and the face
                    // curve, with the same bulge at both ends.
                    blend_crvs[j] = Curve.CreateBlendCurve(proxy, surf_edge, cont, bulge, bulge);
                }

                output[i] = ID_Tools_Library.ID_Tools_Class.edge_srf(crvsB[i], crvsA[i], blend_crvs, u_dir);
            }

            return output;
        }

        private Curve[] separate(Brep brep, Plane plane, out Brep main_brep, out Brep end_brep, double tol = 0.01)
        {
            // The plane surface spans the brep's bounding box so it reaches across every face that
            // straddles the cut.
            PlaneSurface p_srf = PlaneSurface.CreateThroughBox(plane, brep.GetBoundingBox(false));
            double z_height = plane.Origin.Z;

            int faces = brep.Faces.Count;
            int[] faceIndex = new int[faces];
            int[] innerIndex = new int[faces];

            List<Curve> intersections = new List<Curve>();

            //Separate main brep by face index through intersect check
            int faceIndexCount = 0;
            int innerIndexCount = 0;

            for (int i = 0; i < faces; i++)
            {
                Brep bf = brep.DuplicateSubBrep(new int[] { i });
                BoundingBox b_box = bf.GetBoundingBox(true);

                // Faces whose box lies at or below the cut are dropped, so nothing below the cut
                // reaches the output.
                if (b_box.Max.Z <= z_height) 
                { 
                    continue; 
                }

                // Faces lying wholly above the cut are kept whole in end_brep.
                if (b_box.Min.Z > z_height) 
                { 
                    faceIndex[faceIndexCount] = i;
                    faceIndexCount += 1;
                    continue; 
                }

                // The remaining faces straddle the cut; they are split later, and their cut curves
                // are collected here.
                innerIndex[innerIndexCount] = i;
                innerIndexCount += 1; 

                // intersect solely to get edges so don't pull the crvs directly off brep
                Intersection.BrepSurface(bf, p_srf, tol, out Curve[] b_crv, out _);

                // Curves are joined per face only, so a loop that crosses several faces comes back
                // as several curves.
                intersections.AddRange(Curve.JoinCurves(b_crv, tol));
            }

            // The arrays were sized for all faces, so trimming them to the counts keeps unused
            // zero entries, which would name face 0, out of the sub-brep calls.
            System.Array.Resize(ref faceIndex, faceIndexCount);
            System.Array.Resize(ref innerIndex, innerIndexCount);

            end_brep = brep.DuplicateSubBrep(faceIndex);
            main_brep = new Brep();
            // Only straddling faces are split, and a piece counts as above when its bounding-box
            // centre lies above the cut.
            Brep[] m_brep = brep.DuplicateSubBrep(innerIndex).Split(p_srf.ToBrep(), tol);

            // split makes new geometry, only take pieces up from the plane.
            for (int i = 0, m_count = m_brep.Length; i < m_count; i++)
            {
                if (m_brep[i].GetBoundingBox(true).Center.Z > z_height)
                {
                    main_brep.Append(m_brep[i]);
                }
            }

            // convert the intersection list back to an array
            int count = intersections.Count;
            Curve[] final = new Curve[count];
            for (int i = 0; i < count; i++)
            {
                final[i] = intersections[i];
            }

            // return edges
            return final;
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            // The gray input edges are drawn in addition to the standard preview.
            for (int i = 0; i < preview_curves.Count; i++)
            {
                args.Display.DrawCurve(preview_curves[i], System.Drawing.Color.Gray);
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Split_Brep;
        public override Guid ComponentGuid => new Guid("F5614B67-27D3-41FF-B8A9-96DC2C13F73A");
    }
}
