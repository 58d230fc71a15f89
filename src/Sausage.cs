/*
 * Turns each flat input curve into a closed, rounded outline of a chosen thickness with a cap at
 * either end, merges overlapping outlines, and outputs them as individual curves, one joined curve
 * and solid hatches. SolveInstance builds one outline per curve from square, circle or arrow cap
 * shapes made about the origin. It joins the caps to the curve, fillets the corners with half the
 * thickness and then boolean-unions all outlines. Unioned regions that pass the member-count
 * checks are rebuilt from offsets of themselves and of their member outlines, picked by area,
 * before hatching.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace ID_Tools
{
    public class Sausage : GH_Component
    {
        public Sausage()
          : base("Sausage", "Sausage",
            "Create a thickened line shape around curves or points",
            "Design", "2D Shapes")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Sausage Help</h1><p>Creates a thickened, capped geometry shape around input curves with customizable end styles.</p><p><b>Features:</b></p><ul><li>Adjust the <b>thickness</b> of the main body.</li><li>Choose from various <b>end cap types</b> (Round, Flat, Arrow, Circle, Square, or Bar).</li><li>Control the length and scale of <b>head extensions</b> and <b>barbs</b>.</li></ul><p>The component outputs joined geometry, individual curves, and hatches suitable for export to Adobe Illustrator.</p><p><i>Note: Input curves must be flat on the XY plane.</i></p></body> </html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Input curves (must be flat on XY plane)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Width", "width", "Thickness of the line", GH_ParamAccess.item, 1);
            // Head has no registered default, so when it is left unconnected the value 3 set in
            // SolveInstance is kept.
            pManager.AddNumberParameter("Head", "head", "Length of the head", GH_ParamAccess.item);
            pManager.AddNumberParameter("Barb", "barb", "Size of the exension", GH_ParamAccess.item, 0.4);
            pManager.AddIntegerParameter("start", "start", "Start head type ID (0=Round, 1=Flat, 2=Arrow, 3=Circle, 4=Square, 5=Bar)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("end", "end", "End head type ID (0=Round, 1=Flat, 2=Arrow, 3=Circle, 4=Square, 5=Bar)", GH_ParamAccess.item, 0);

            for (int i = 0; i < pManager.ParamCount; i++) 
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddGenericParameter("Hatch", "hatch", "Hatches can be exported to Adobe Illustrator as solid objects", GH_ParamAccess.item);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);

            // Hiding the Joined and Hatch outputs leaves only the individual curves drawn in the
            // viewport preview.
            pManager.HideParameter(1);
            pManager.HideParameter(2);
        }

        // create a square from center
        public Curve square(double x)
        {
            // Closed degree-1 square of side 2x centred on the origin, starting and ending at the
            // middle of its bottom edge, (0, -x); x = 0.5 gives corners at plus and minus 0.5.
            return Curve.CreateControlPointCurve(
                new Point3d[] {
                    new Point3d(0, -x, 0),
                    new Point3d(-x, -x, 0),
                    new Point3d(-x, x, 0),
                    new Point3d(x, x, 0),
                    new Point3d(x, -x, 0),
                    new Point3d(0, -x, 0)
                }, 1);
        }

        // create an arrow head
        public Curve arrow_head(double width, double head, double barb)
        {
            // Open polyline from (width, 0) out to the barb at width + barb, up to the tip at (0,
            // head) and back to (-width, 0), so its open ends sit at plus and minus width on the X
            // axis. With width 0.5, head 3 and barb 0.4 the base spans -0.9 to 0.9 and the tip is
            // 3 above it.
            return Curve.CreateControlPointCurve(
                new Point3d[] {
                    new Point3d(width, 0, 0),
                    new Point3d(width + barb, 0, 0),
                    new Point3d(0, head, 0),
                    new Point3d(-width - barb, 0, 0),
                    new Point3d(-width, 0, 0)
                }, 1);
        }

        public Curve box_head(double width, double head, double barb)
        {
            // Open outline like arrow_head but with a flat top: from (width, 0) out to width +
            // barb, up to height head, across, and back down to (-width, 0).
            return Curve.CreateControlPointCurve(new Point3d[] { new Point3d(width, 0, 0), new Point3d(width + barb, 0, 0), new Point3d(width + barb, head, 0), new Point3d(-width - barb, head, 0), new Point3d(-width - barb, 0, 0), new Point3d(-width, 0, 0) }, 1);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> input = new List<Curve>();
            // All inputs are optional, but an unconnected or empty curve list still ends the
            // solution here with no outputs set.
            if (!DA.GetDataList(0, input)) { return; }

            double width = 1;
            double head = 3;
            double barb = 0.4;
            int start_type = 0;
            int end_type = 0;

            // Each GetData leaves its default in place when that input has no data.
            DA.GetData(1, ref width);
            DA.GetData(2, ref head);
            DA.GetData(3, ref barb);
            DA.GetData(4, ref start_type);
            DA.GetData(5, ref end_type);

            List<Curve> curves = new List<Curve>();
            // The input is the full thickness, and from here on width is half of it, used as the
            // cap half-size, fillet radius and offset distance. A Width of 1 gives squares from
            // -0.5 to 0.5 and fillets of 0.5.
            width *= 0.5;
            // rev is built once from the negative X axis and is applied only to start caps, so
            // they are turned the opposite way from end caps.
            Transform rev = ID_Tools_Library.ID_Tools_Class.x_vec_aligned_xform(-Vector3d.XAxis);

            // Build all little curves
            for (int i = 0; i < input.Count; i++)
            {
                // The curve is duplicated so that reversing and transforming never alter the input
                // curves.
                Curve crv = input[i].DuplicateCurve();
                Vector3d vec = crv.PointAtEnd - crv.PointAtStart;

                // A curve whose end lies left of its start is reversed, so a curve from (5,0) to
                // (0,0) becomes one from (0,0) to (5,0).
                if (vec.X < 0.0) { crv.Reverse(); }

                // Both transforms come from the chord vec. The one requested with the true flag is
                // applied to the curve, while xform is applied to the caps and to the finished
                // outline.
                Transform xform = ID_Tools_Library.ID_Tools_Class.x_vec_aligned_xform(vec);
                Transform inv = ID_Tools_Library.ID_Tools_Class.x_vec_aligned_xform(vec, true);

                // Start type 2 (Arrow) still builds a square, so only the end can carry an arrow;
                // any id outside 0 to 5 builds the default round cap.
                Curve head_s = null; int valid_s = 1;
                switch (start_type)
                {
                    case 0: default: head_s = square(width); break;
                    case 1: head_s = square(width); break;
                    case 2: head_s = square(width); break;
                    case 3: head_s = ID_Tools_Library.ID_Tools_Class.create_circle(width); break;
                    case 4: head_s = square(width); break;
                    // Bar leaves this end uncapped: valid_s is 0, so head_s stays null and is
                    // neither transformed nor joined.
                    case 5: valid_s = 0; break;
                }

                Curve head_e = null; int valid_e = 1;
                switch (end_type)
                {
                    case 0: default: head_e = square(width); break;
                    case 1: head_e = square(width); break;
                    case 2: head_e = arrow_head(width, head, barb); break;
                    case 3: head_e = ID_Tools_Library.ID_Tools_Class.create_circle(width); break;
                    case 4: head_e = square(width); break;
                    case 5: valid_e = 0; break;
                }

                // Each cap is transformed only when its flag is 1, because a Bar cap is null.
                if (valid_e == 1) { head_e.Transform(xform); }
                if (valid_s == 1) { head_s.Transform(rev); head_s.Transform(xform); }
                crv.Transform(inv);

                // The end cap is appended after the curve and the start cap is put before it. Only
                // the first piece of each join result is kept, using a tolerance of 0.0001.
                if (valid_e == 1) { crv = Curve.JoinCurves(new Curve[] { crv, head_e }, 0.0001, false)[0]; }
                if (valid_s == 1) { crv = Curve.JoinCurves(new Curve[] { head_s, crv }, 0.0001, false)[0]; }

                // Corners of the joined outline are rounded with radius width. With square caps of
                // half-size width this also rounds the cap corners into the body.
                crv = Curve.CreateFilletCornersCurve(crv, width, 0.01, 0.1);

                crv.Transform(xform);
                // The outline is closed so that the boolean union and area steps below work on
                // closed regions.
                crv.MakeClosed(0.0001);
                curves.Add(crv);
            }

            // Boolean Union all curves
            Curve[] morph = Curve.CreateBooleanUnion(curves);

            // Sorts Offsets/Intersecting into 2D array per main curve
            List<Curve>[] cc = ID_Tools_Library.ID_Tools_Class.nested_list(curves);
            // cc and valid are indexed with the same j as morph in the loop below, so both need at
            // least as many entries as there are unioned regions.
            List<int>[] valid = ID_Tools_Library.ID_Tools_Class.get_values(cc.Select((x) => x.Count).ToArray(), 2, '>')[0];

            // Areas are taken before the loop replaces entries of morph, so a[j] stays the area of
            // region j as first unioned.
            double[] a = morph.Select((x) => AreaMassProperties.Compute(x).Area).ToArray();

            // push final geometry towards original crv position but leave a gap
            for (int j = 0; j < morph.Length; j++) 
            {
                List<Curve> cct = cc[j];
                int cc_int = cct.Count;
                int v_int = valid[j].Count;

                // When valid[j] holds as many entries as cc[j], the region is offset by width, and
                // deviate_curves picks a piece from the offsets measured against the current
                // outline.
                if (v_int == cc_int)
                {
                    Curve[] offset = Curve.CreateOffsetCurve(morph[j], width, Plane.WorldXY, 0.01);
                    morph[j] = ID_Tools_Library.ID_Tools_Class.deviate_curves(offset, morph[j], out _, 0.001, 0.1)[0];
                }

                // This block can run after the one above, and it then starts from the morph[j]
                // that block wrote. offset[0] holds the region offset by +width, and offset[1] to
                // offset[v_int] hold the first v_int member outlines offset by -width.
                if (v_int >= 1)
                {
                    Curve[][] offset = new Curve[v_int + 1][];
                    offset[0] = Curve.CreateOffsetCurve(morph[j], width, Plane.WorldXY, 0.01);

                    for (int n = 0; n < v_int; n++)
                    {
                        offset[n + 1] = Curve.CreateOffsetCurve(cct[n], -width, Plane.WorldXY, 0.01);
                    }

                    Curve[] combined_offsets = offset.SelectMany(s => s).ToArray();
                    // With fewer than two offset pieces this region keeps its outline.
                    if (combined_offsets.Length < 2) { continue; }

                    // need to run Boolean first instead of curve-by-curve to get proper outlines on multiple offset curves
                    Curve[] boolean_union = Curve.CreateBooleanUnion(combined_offsets);
                    // The index found among the union areas a2 is used to pick a group from cc2.
                    // This relies on nested_list grouping combined_offsets in the same order as
                    // the union pieces.
                    List<Curve>[] cc2 = ID_Tools_Library.ID_Tools_Class.nested_list(combined_offsets);
                    double[] a2 = boolean_union.Select((x) => AreaMassProperties.Compute(x).Area).ToArray();

                    // The piece is chosen by comparing a2 with the area the region had before any
                    // offset.
                    int index = ID_Tools_Library.ID_Tools_Class.get_values(a2, a[j])[0][0];
                    Curve[] main_curve = cc2[index].ToArray();

                    main_curve = ID_Tools_Library.ID_Tools_Class.deviate_curves(main_curve, morph[j], out _, 0.001, 0.1);
                    morph[j] = main_curve[0];
                }
            }

            // Every final region is hatched with the pattern index from IllustratorSolid, rotation
            // 0 and scale 1.
            Hatch[] hatch = Hatch.Create(morph, IllustratorSolid.PlotHatchPattern, 0, 1);

            // Only the first piece of the union of all regions is sent to Joined.
            Curve large_curve = Curve.CreateBooleanUnion(morph)[0];
            // Curves outputs the capped outlines as they were built per input, before union and
            // offset.
            DA.SetDataList(0, curves);
            DA.SetData(1, large_curve);
            DA.SetDataList(2, hatch);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Sausage;
        public override Guid ComponentGuid => new Guid("5714B74C-24AA-45AD-8F3D-DB5785882D21");
    }
}
