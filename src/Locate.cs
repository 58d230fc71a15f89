using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static ID_Tools_Library.ID_Tools_Class;

namespace ID_Tools
{
    public class Locate : GH_Component
    {
        private bool simple = false;
        private bool box = false;

        private Brep visible_face = null;
        private Line main_arrow = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 1));
        private List<Line> ln_list = new List<Line>();
        private List<Point3d> pt_list = new List<Point3d>();
        private List<Curve> crv_list = new List<Curve>();
        private int f = 0;
        private DisplayMaterial dm = new DisplayMaterial(System.Drawing.Color.DarkGray, 0.5);
        private double text_size = 5.0;

        public Locate() : base("Locate", "Locate",
              "Locate a plane on geometry in order to place things on it",
               "Design", "Transform") { }

        protected override string HelpDescription
        {
            get
            {
                return @"<html><body><h1>Locate Help</h1><p>This component helps you identify a specific face on geometry and create a local coordinate plane at a precise location on that surface. It is ideal for positioning objects accurately onto complex shapes.</p><p><b>Key Features:</b></p><ul>
<li><i>Face Selection:</i> Choose a specific face using the index input (visualized with numbered arrows).</li>
<li><i>Positioning:</i> Place the plane using a 0-10 grid system or manually via U and V insets.</li>
<li><i>Offsetting:</i> Move the resulting plane away from the surface along its normal direction.</li>
<li><i>Multi-Object Support:</i> Automatically creates a bounding box to calculate positions for groups of objects.</li>
</ul></body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.list);
            pManager.AddIntegerParameter("face", "face", "select a face", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Position", "position", "0-10 chooses a position on the selected face", GH_ParamAccess.item);
            pManager.AddNumberParameter("Inset U", "inset_U", "Moves the plane in U", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Inset V", "inset_V", "Moves the plane in V", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Offset W", "offset_W", "Offsets the plane from the surface", GH_ParamAccess.item, 0.0);
            for (int i = 0; i < pManager.ParamCount; i++) pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("plane", "plane", "The final plane", GH_ParamAccess.item);
            pManager.AddBrepParameter("surface", "surface", "Extracted surface", GH_ParamAccess.item);
            pManager.AddCurveParameter("edges", "edges", "The edges of the extracted surface", GH_ParamAccess.list);
            pManager.AddBrepParameter("body", "body", "The remaining, non-extracted, part of the geometry", GH_ParamAccess.item);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
            pManager.HideParameter(3);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Simple", (s, e) => { RecordUndoEvent("Simple Toggle"); simple = !simple; ExpireSolution(true); }, true, simple);
            Menu_AppendItem(menu, "Box", (s, e) => { RecordUndoEvent("Box Toggle"); box = !box; ExpireSolution(true); }, true, box);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("simple", simple);
            writer.SetBoolean("box", box);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("simple", ref simple);
            reader.TryGetBoolean("box", ref box);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The preview lists, face and main arrow are reset before any early return, so a run with
            // no geometry leaves no stale face, arrows, points or edges from the previous solution.
            ln_list.Clear(); pt_list.Clear(); crv_list.Clear();
            visible_face = null; main_arrow = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 1));
            string Notes = "Locate helps place an object on the face of geometry\r\nIit can be used with any kind of geometry, or a list of geometries.\r\nIn these cases, it will automatically put a bounding box around the objects\r\nand give you the positions relative to that bounding box.";

            var geo_list = new List<object>();
            if (!DA.GetDataList(0, geo_list)) return;
            // Nulls are dropped before unwrapping so that geos[0] below refers to real geometry;
            // an input list that is all nulls ends the solution like an empty one.
            remove_nulls(geo_list);
            if (geo_list.Count == 0) return;

            var geos = unwrap_geometry(geo_list);

            int idx = 0;
            int position = 4;
            double u = 0.0, v = 0.0, w = 0.0;

            // A missing face input is detected through the GetData result, not by its value, so an
            // explicit 0 still means face 0 while an empty input can take the box default below.
            bool useDefaultFace = !DA.GetData(1, ref idx);
            DA.GetData(2, ref position);
            DA.GetData(3, ref u);
            DA.GetData(4, ref v);
            DA.GetData(5, ref w);

            // With the box option and no face given, face 5 of the box brep is used as the
            // default.
            if (box && useDefaultFace) idx = 5;

            // Position is folded into 0-10: 0-8 pick a 3x3 grid cell and 9-10 pick corners. A
            // negative input stays negative after %, so it falls into neither range as intended.
            position %= 11;
            double cap_tol = 0.01;

            Brep main_brep = geos[0] as Brep;
            // Several inputs, or a first item that is not a Brep, force box mode for this solution.
            bool use_box = box || geos.Length > 1 || main_brep == null;

            BoundingBox total_bbox;
            if (use_box)
            {
                total_bbox = bb_union(geos);
                main_brep = box_to_brep(total_bbox); // Uses our custom fallback method
            }
            else
            {
                total_bbox = main_brep.GetBoundingBox(true);
            }
            // In box mode the body output is the unmodified box brep; capping below only runs
            // outside box mode.
            Brep originBody = main_brep;

            // Open breps with more than one face are capped so the face count and face indices
            // include the filled openings. A single open face is left alone because capping it
            // would add faces the user did not pick.
            if (!use_box && !main_brep.IsSolid && main_brep.Faces.Count > 1)
                main_brep = main_brep.CapPlanarHoles(cap_tol);

            int count = main_brep.Faces.Count;
            // The face index wraps in both directions. With 6 faces, 7 becomes 1 and -1 becomes 5,
            // since C# % keeps the sign of the dividend.
            idx %= count;
            if (idx < 0) idx += count;
            this.f = idx;

            // Arrow length scales with the geometry. A bounding box diagonal of 150 gives arrows
            // of 10 and labels of about 3.33. A zero-size box falls back to 1 so arrows stay
            // drawable.
            double arrowLength = total_bbox.Diagonal.Length / 15.0;
            if (arrowLength <= 0) arrowLength = 1.0;
            text_size = arrowLength / 3.0;

            // This holds every face index except the chosen one and feeds the body output. It has
            // zero length when there is a single face, which is why body becomes null in that
            // case.
            int[] remainingFaces = new int[count - 1];
            int ridx = 0;
            for (int i = 0; i < count; i++) if (i != idx) remainingFaces[ridx++] = i;

            Brep visible = main_brep.DuplicateSubBrep(new int[] { idx });
            Curve[] visible_edges = visible.DuplicateEdgeCurves();
            Brep body = use_box ? originBody : (count > 1 ? main_brep.DuplicateSubBrep(remainingFaces) : null);

            Point3d[] all_centers = new Point3d[count];
            Plane[] all_planes = new Plane[count];

            // Collect data for all faces
            for (int i = 0; i < count; i++)
            {
                // face_plane calls ShrinkSurfaceToEdge on each face of main_brep, so the brep is
                // changed in place before the inset calculation reads Faces[idx].
                all_planes[i] = face_plane(main_brep, i, simple);
                all_centers[i] = all_planes[i].Origin;
                Vector3d dir = all_planes[i].Normal;
                ln_list.Add(new Line(all_centers[i], dir, arrowLength));
            }
            pt_list.AddRange(all_centers);
            crv_list.AddRange(main_brep.DuplicateEdgeCurves());

            visible_face = visible;

            // The face frame is reoriented before insetting; the grid positions below are read
            // relative to this plane's X and Y axes.
            Plane base_plane = orient_plane(all_planes[idx]);

            Plane final_plane = GetInsetPlane(
                      main_brep.Faces[idx],
                      base_plane,
                      position,
                      u,
                      v
            );

            // The offset moves along the final plane's normal, so a negative w moves to the other
            // side of the face.
            final_plane.Origin += (final_plane.Normal * w);

            visible_face = visible;
            main_arrow = new Line(final_plane.Origin, final_plane.Normal, arrowLength);

            DA.SetData(0, final_plane);
            DA.SetData(1, visible);
            DA.SetDataList(2, visible_edges);
            DA.SetData(3, body);
            DA.SetData(4, Notes);
        }

        /// <summary>
        /// Returns a closed box when CreateFromBox succeeds. Otherwise (a flat box) it falls back to
        /// a single planar brep of the box's rectangle, which is null when the box has no area.
        /// </summary>
        public Brep box_to_brep(BoundingBox my_boundingbox)
        {
            Brep b = Brep.CreateFromBox(my_boundingbox);
            if (b != null) return b;

            // If there is a 'null' error (a flat box has degenerate sides)...
            // Corners 1, 2, 3, 7, 4, 5 ring the box; on a flat box they fall in pairs onto its
            // rectangle, so dropping the repeats leaves the rectangle's loop
            Point3d[] pts = my_boundingbox.GetCorners();
            var pl = new Polyline(new[] { pts[1], pts[2], pts[3], pts[7], pts[4], pts[5] });
            // Repeating the first corner closes the polyline, which CreatePlanarBreps needs.
            pl.Add(pts[1]);
            pl.DeleteShortSegments(0.001);

            Brep[] breps = Brep.CreatePlanarBreps(pl.ToNurbsCurve(), 0.001); // create open breps using corner points
            if (breps == null || breps.Length == 0) return null;
            return breps[0]; // Return the first found brep
        }

        /// <summary>
        /// Returns a plane on the surface for grid locations 0-8 (with the U/V insets measured
        /// along isocurves) or for corner locations 9-10. Distances are lengths in model units, not
        /// surface parameters.
        /// </summary>
        public Plane GetInsetPlane(Surface srf, Plane plane, int location, double inset_u, double inset_v)
        {
            Interval dom0 = srf.Domain(0);
            Interval dom1 = srf.Domain(1);

            // 1. ANALYZE ORIENTATION
            // Determine the surface orientation relative to the input plane (plane).
            Point3d p = plane.Origin;
            Vector3d refX = plane.XAxis;
            Vector3d refY = plane.YAxis;

            // The surface derivatives at the plane origin give the local U and V directions, which
            // are compared with the reference axes to tell how the surface parameterisation is
            // turned relative to the plane.
            srf.ClosestPoint(p, out double u, out double v);
            srf.Evaluate(u, v, 1, out _, out Vector3d[] d);
            Vector3d X = d[0];
            Vector3d Y = d[1];

            // Determine Grain: Do the surface axes align with the Ref Plane X or Y?
            double dotX_U = X * refX;
            double dotY_U = Y * refX;
            double dotX_V = X * refY;
            double dotY_V = Y * refY;

            // True when surface U aligns more with the reference X than surface V does. This picks
            // which surface direction serves as horizontal.
            bool distinctX = Math.Abs(dotX_U) > Math.Abs(dotY_U);

            // 2. CALCULATE TARGET UV (u, v)
            bool isCorner = (location == 9 || location == 10);
            double target_u; double target_v;

            if (isCorner)
            {
                // Vectors from the plane origin to the surface corners
                Vector3d v_BL = srf.PointAt(dom0.Min, dom1.Min) - p;
                Vector3d v_BR = srf.PointAt(dom0.Max, dom1.Min) - p;
                Vector3d v_TL = srf.PointAt(dom0.Min, dom1.Max) - p;
                Vector3d v_TR = srf.PointAt(dom0.Max, dom1.Max) - p;

                // Local X and Y for normalization
                Vector3d X_local = plane.XAxis;
                Vector3d Y_local = plane.YAxis;

                // Project onto X_local
                double uBL = v_BL * X_local;
                double uBR = v_BR * X_local;
                double uTL = v_TL * X_local;
                double uTR = v_TR * X_local;

                double u_min = Math.Min(Math.Min(uBL, uBR), Math.Min(uTL, uTR));
                double u_max = Math.Max(Math.Max(uBL, uBR), Math.Max(uTL, uTR));

                // Project onto Y_local
                double vBL = v_BL * Y_local;
                double vBR = v_BR * Y_local;
                double vTL = v_TL * Y_local;
                double vTR = v_TR * Y_local;

                double v_min_proj = Math.Min(Math.Min(vBL, vBR), Math.Min(vTL, vTR));
                double v_max_proj = Math.Max(Math.Max(vBL, vBR), Math.Max(vTL, vTR));

                // Calculate Inset using the thinnest dimension
                double w = u_max - u_min;
                double h = v_max_proj - v_min_proj;
                // The margin is half the smaller projected extent, so the target moves toward the
                // middle of the thinner side. For an extent of 4 by 10, the margin is 2.
                double raw_margin = 0.5 * Math.Min(w, h); // We take the smaller one

                // Safety Clamp + Small Epsilon (1e-9) to prevent zero-length Subrange errors
                raw_margin = Math.Max(0, raw_margin - 0.000000001);

                // Location 9 measures from the minimum corner in plane space and location 10 from
                // the maximum corner. Neither uses the inset_u or inset_v inputs.
                double tx = (location == 9) ? (u_min + raw_margin) : (u_max - raw_margin);
                double ty = (location == 9) ? (v_min_proj + raw_margin) : (v_max_proj - raw_margin);

                // We map back from Local Plane space (tx, ty) to World Space
                Point3d target_pt = plane.Origin + (plane.XAxis * tx) + (plane.YAxis * ty);

                srf.ClosestPoint(target_pt, out target_u, out target_v);
            }
            else // EDGES and CENTER 
            {
                // LOGIC: 
                // 1. Pick the starting UV on the 3x3 grid, matched to the Ref Plane orientation.
                // 2. Flip the inset sign where the surface runs opposite to the Ref Plane.
                // 3. Travel the inset distance along the first isocurve.
                // 4. Travel the second inset distance along the orthogonal isocurve.

                // Map location (0-8) to a 3x3 grid
                int gx = location % 3;
                // Grid cell layout: gx = location % 3 and gy = location / 3. For example, location
                // 5 gives gx 2 and gy 1, which is the right edge at mid height.
                int gy = location / 3;

                // Calculate directional multipliers
                // Left/Bottom (0) => Positive flow (Initial Setup)
                // Top/Right (2) => Negative flow (Flip Sign)
                double inset_mult_x = (gx == 2) ? -1.0 : 1.0;
                double inset_mult_y = (gy == 2) ? -1.0 : 1.0;
                // Apply the input distance
                double inset_u_val = inset_u * inset_mult_x;
                double inset_v_val = inset_v * inset_mult_y;

                // D. Setup based on Grain/Type
                double tu_start, tv_start;
                // These flags record whether the surface parameters run against the reference
                // axes. When they do, the min and max domain ends swap so that "left" and "bottom"
                // stay tied to the plane and not to the parameterisation.
                bool horizontalFlippedToMatchRef = distinctX ? dotX_U < 0.0 : dotX_V < 0.0;
                bool verticalFlippedToMatchRef = distinctX ? dotY_V < 0.0 : dotY_U < 0.0;

                // The surface location we start moving FROM................
                if (distinctX)
                {
                    // Case A: Horizontal Patch ( X >> Y )
                    // X runs along U (Horizontal) and Y runs along V (Vertical)
                    if (gx == 1) tu_start = u;
                    else if (gx == 0) tu_start = horizontalFlippedToMatchRef ? dom0.Max : dom0.Min;
                    else tu_start = horizontalFlippedToMatchRef ? dom0.Min : dom0.Max;

                    if (gy == 1) tv_start = v;
                    else if (gy == 0) tv_start = verticalFlippedToMatchRef ? dom1.Max : dom1.Min;
                    else tv_start = verticalFlippedToMatchRef ? dom1.Min : dom1.Max;

                    // Flip the distances to match the Ref Plane direction
                    if (horizontalFlippedToMatchRef) inset_u_val *= -1.0;
                    if (verticalFlippedToMatchRef) inset_v_val *= -1.0;
                }
                else
                {
                    //CASE B: Vertical Patch ( Y >> X )
                    // X-axis location determines V and Y-axis location determines U.
                    if (gx == 1) tv_start = v;
                    else if (gx == 0) tv_start = verticalFlippedToMatchRef ? dom1.Max : dom1.Min;
                    else tv_start = verticalFlippedToMatchRef ? dom1.Min : dom1.Max;

                    if (gy == 1) tu_start = u;
                    else if (gy == 0) tu_start = horizontalFlippedToMatchRef ? dom0.Max : dom0.Min;
                    else tu_start = horizontalFlippedToMatchRef ? dom0.Min : dom0.Max;

                    // Flip the distances to match the Ref Plane direction
                    if (verticalFlippedToMatchRef) inset_u_val *= -1.0;
                    if (horizontalFlippedToMatchRef) inset_v_val *= -1.0;
                }

                // The first inset is traveled along one isocurve, and the second starts from where
                // the first ended. The order matters on non-rectangular surfaces, where isocurve
                // lengths vary.
                if (distinctX)
                {
                    // E. Get Iso Curve and Parameter at Start
                    Curve crv_u_start = srf.IsoCurve(0, tv_start);
                    ExtendAndGetParameter(crv_u_start, tu_start, inset_u_val, out double tu_final);

                    // F. Get Move in the Orthogonal Direction (Length Transfer) v
                    Curve crv_v = srf.IsoCurve(1, tu_final);
                    ExtendAndGetParameter(crv_v, tv_start, inset_v_val, out target_v);
                    target_u = tu_final;
                }
                else
                {
                    // E. Get Iso Curve and Parameter at Start
                    Curve crv_v_start = srf.IsoCurve(1, tu_start);
                    ExtendAndGetParameter(crv_v_start, tv_start, inset_u_val, out double tv_final);

                    // F. Get Move in the Orthogonal Direction (Length Transfer) u
                    Curve crv_u = srf.IsoCurve(0, tv_final);
                    ExtendAndGetParameter(crv_u, tu_start, inset_v_val, out target_u);
                    target_v = tv_final;
                }
            }

            // 7. CONSTRUCT PLANE
            // This now re-extracts geometry based on the valid closest point found above
            // and rotates it to match the actual surface normal.
            return ConstructAlignedPlane(srf, srf.PointAt(target_u, target_v), plane);
        }

        private Plane ConstructAlignedPlane(Surface srf, Point3d pt, Plane refOrient)
        {
            srf.ClosestPoint(pt, out double u_param, out double v_param);

            Vector3d normal = srf.NormalAt(u_param, v_param);
            Vector3d refX = refOrient.XAxis;
            Vector3d Y = Vector3d.CrossProduct(normal, refX);

            // When the normal is close to parallel with the reference X, the cross product
            // degenerates, so the reference Y is used instead.
            if (Y.Length < 1e-6)
                Y = Vector3d.CrossProduct(normal, refOrient.YAxis);

            Y.Unitize();
            Vector3d X = Vector3d.CrossProduct(Y, normal);

            // Orientation Flip
            if (X * refOrient.XAxis < 0) X = -X;
            if (Y * refOrient.YAxis < 0) Y = -Y;

            return new Plane(pt, X, Y);
        }

        /// <summary>
        /// Helper: Extends the curve if needed to hit the requested distance from the start param.
        /// Returns the new Curve (original or extended) and the ending parameter.
        /// </summary>
        private Curve ExtendAndGetParameter(Curve crv, double startParam, double dist, out double resultParam)
        {
            // Setup Defaults
            if (Math.Abs(dist) < Rhino.RhinoMath.ZeroTolerance)
            {
                resultParam = startParam;
                return crv;
            }

            // Measure Geometry
            double startLen = crv.GetLength(new Interval(crv.Domain.Min, startParam)); // Length from the curve start to the start parameter
            double totalLen = crv.GetLength(); // And this is the total length of the entire contour
            double targetLen = startLen + dist; // the target length where the plane should be located

            // CASE A: Target is inside or at the end of the curve
            if (targetLen >= 0.0 && targetLen <= totalLen)
            {
                crv.LengthParameter(targetLen, out resultParam);
                return crv;
            }

            // CASE B: Target is outside (either negative or beyond total length)
            // We need to extend the curve.
            double extLen = Math.Abs(dist) * 2.0; // Safety buffer

            Curve extCrv = crv.DuplicateCurve().Extend(CurveEnd.Both, extLen, CurveExtensionStyle.Smooth);

            // Re-Calculate Geometry on Extended Curve
            Point3d pt = crv.PointAt(startParam); // Point location of the start parameter
            // The extended curve has a new domain, so the start point is found again by closest
            // point before measuring.
            extCrv.ClosestPoint(pt, out double tNewPoint); // The matching parameter on the extended curve
            double newStartLen = extCrv.GetLength(new Interval(extCrv.Domain.Min, tNewPoint)); // Length from start to the original parameter on the new curve

            // Target is relative to this new start
            double finalLen = newStartLen + dist;
            extCrv.LengthParameter(finalLen, out resultParam);
            return extCrv;
        }

        /// <summary>
        /// Returns a frame near the face's centre. In simple mode it uses the mid-domain point
        /// moved onto the brep. Otherwise it uses the face at the average UV of its edge midpoints.
        /// This calls ShrinkSurfaceToEdge, which changes the brep passed in.
        /// </summary>
        public Plane face_plane(Brep brep, int face = 0, bool simple_centre = false)
        {
            Plane center_plane = Plane.Unset;

            brep.Faces[face].ShrinkSurfaceToEdge();
            Surface nurb_surface = brep.Faces[face].ToNurbsSurface();

            double u, v;
            if (simple_centre)
            {
                nurb_surface.FrameAt(nurb_surface.Domain(0).Mid, nurb_surface.Domain(1).Mid, out center_plane);
                brep.ClosestPoint(center_plane.Origin, out Point3d b_point, out ComponentIndex ci, out u, out v, 0.01, out Vector3d normal);
                center_plane = new Plane(b_point, normal);
            }
            // The non-simple branch also runs as a fallback when the simple point cannot be
            // projected back onto the face's surface.
            if (!simple_centre || !nurb_surface.ClosestPoint(center_plane.Origin, out v, out u))
            {
                int[] adjacent_edges = brep.Faces[face].AdjacentEdges();
                int adjacent_edge_count = adjacent_edges.Length;
                Curve[] adjacent_curves = new Curve[adjacent_edge_count];

                // Filter edges on adjacent edge list
                int current_path_edge_count = 0;
                for (int i = 0; i < brep.Edges.Count; i++)
                {
                    if (Array.IndexOf(adjacent_edges, i) >= 0)
                        adjacent_curves[current_path_edge_count++] = brep.Edges[i].DuplicateCurve();
                }

                Array.Resize(ref adjacent_curves, current_path_edge_count);
                adjacent_edge_count = current_path_edge_count;
                Point3d[] perimeter_points = Array.ConvertAll(adjacent_curves.ToArray(), e => e.PointAt(e.Domain.Mid)); // Mid-point method that uses curve domain.

                // Get the combined center of the points on the perimeter
                double x_sum = 0.0; double y_sum = 0.0; current_path_edge_count = 0;
                for (int i = 0; i < adjacent_edge_count; i++)
                {
                    brep.Faces[face].ClosestPoint(perimeter_points[i], out double a, out double b);
                    x_sum += a; y_sum += b;
                    current_path_edge_count++;
                }
                // A face with no adjacent edges makes the counter 0, and the resulting division by
                // zero gives NaN parameters.
                double x_center = x_sum / current_path_edge_count;
                double y_center = y_sum / current_path_edge_count;

                // Get the plane location of the center UV in our face
                brep.Faces[face].FrameAt(x_center, y_center, out center_plane);
            }
            return center_plane;
        }

        /// <summary>
        /// An empty clipping box keeps the preview from widening the viewport clipping bounds.
        /// </summary>
        public override BoundingBox ClippingBox => BoundingBox.Empty;
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            if (visible_face != null) args.Display.DrawBrepShaded(visible_face, dm);

            // Get camera orientation
            args.Viewport.GetCameraFrame(out Plane camera);
            args.Display.DrawArrow(main_arrow, System.Drawing.Color.White);
            double offset = text_size * 0.5;

            //We can use our arrows to place the text, if we like (It's looking ok.)
            int count = pt_list.Count;
            Point3d text_min = Point3d.Origin;
            for (int i = 0; i < count; i++)
            {
                var s = i.ToString();

                if (i == f)
                {
                    args.Display.DrawPoint(pt_list[i], System.Drawing.Color.White);
                    args.Display.DrawArrow(ln_list[i], System.Drawing.Color.White);
                    // The selected face's label sits at the tip of its arrow, while other labels
                    // are offset diagonally from the face centre by half the text size.
                    text_min = ln_list[i].PointAt(1.0);
                }
                else
                {
                    args.Display.DrawPoint(pt_list[i], System.Drawing.Color.DarkGray);
                    args.Display.DrawArrow(ln_list[i], System.Drawing.Color.DarkGray);
                }

                // Labels use the camera frame so the text faces the viewer.
                Plane t_plane = camera;
                t_plane.Origin = i == f ? text_min : pt_list[i] + new Point3d(offset, offset, offset);
                using Text3d m_text = new Text3d(s, t_plane, text_size);
                if (i == f)
                {
                    args.Display.Draw3dText(m_text, System.Drawing.Color.White);
                }
                else
                {
                    args.Display.Draw3dText(m_text, System.Drawing.Color.DarkGray);
                }
            }

            for (int i = 0, count1 = crv_list.Count; i < count1; ++i)
                args.Display.DrawCurve(crv_list[i], System.Drawing.Color.DarkGray);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Locate;
        public override Guid ComponentGuid => new Guid("85292047-22D0-4DEF-9A33-98BC8BAC9DCF");
    }
}
