using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Collections;

using ID_Tools_Library;
using Grasshopper.Kernel.Data;
using System.Drawing;
using static ID_Tools.Properties.Resources;

namespace ID_Tools
{
    /// <summary>
    /// Grasshopper component that lofts a curvature-continuous blend surface between one naked edge
    /// of each input Brep and labels every candidate edge in the viewport so the user can pick
    /// indices.
    /// </summary>
    public class Blend_surface : GH_Component
    {

        //Create Lists to hold references for viewport preview
        int fA;
        /// <summary>
        /// fA and fB hold the edge indices chosen in the last solve so the preview can highlight
        /// them in white; the lists are rebuilt on every solve.
        /// </summary>
        int fB;
        List<Point3d> pt_list_A = new List<Point3d>();
        List<Point3d> pt_list_B = new List<Point3d>();
        List<Curve> crv_list_A = new List<Curve>();
        List<Curve> crv_list_B = new List<Curve>();
        double text_size = 2.0;

        /// Initializes a new instance of the Blend_surface class.
        public Blend_surface()
            : base("Blend Surface", "Blend Surface",
                "Create a blend surface between two Breps",
                "Design", "3D Tools")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body>" +
                    "<h1>Blend Surface Help</h1>" +
                    "<p>Creates a smooth transition surface between two <b>Breps</b> along specified edges. It allows you to control the curvature influence of each side and adjust the number of sections to define the blend's resolution.</p>" +
                    "</body></html>";
            }
        }


        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        /// Registers all the input parameters for this component.
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep A", "brep_A", "First Brep", GH_ParamAccess.item);
            pManager.AddBrepParameter("Brep B", "brep_B", "Second Brep", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Edge A", "edge_A", "Edge on First Brep", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Edge B", "edge_B", "Edge on Second Brep", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Blend A", "blend_A", "Influence of First Brep on the surface curvature", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Blend B", "blend_B", "Influence of Second Brep on the surface curvature", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Number of Sections", "sections", "Number of sections controlling the blend surface ", GH_ParamAccess.item, 15);

            // Every input is optional so the component can run with defaults, but SolveInstance
            // still returns without output when either Brep is missing.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        /// Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("surface", "srf", "Blend Surface", GH_ParamAccess.item);
        }

        /// This is the method that actually does the work.
        /// The DA object can be used to retrieve data from input parameters and
        /// to store data in output parameters.
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            pt_list_A.Clear();
            pt_list_B.Clear();
            crv_list_A.Clear();
            crv_list_B.Clear();

            Brep brepA = null;
            Brep brepB = null;
            int i = 0;
            int j = 0;
            double w1 = 0.5;
            double w2 = 0.5;
            int sections = 15; // Default number of sections

            bool missingA = !DA.GetData(0, ref brepA);
            bool missingB = !DA.GetData(1, ref brepB);
            DA.GetData(2, ref i);
            DA.GetData(3, ref j);
            DA.GetData(4, ref w1);
            DA.GetData(5, ref w2);
            DA.GetData(6, ref sections);
            // The index and weight inputs are read before this check so their defaults stay in
            // place; with either Brep absent nothing is output and the preview lists stay empty.
            if (missingA | missingB) { return; }

            // Fewer than 3 sections would make the increment divide by zero at 1 or give only the
            // two end curves at 2.
            if (sections < 3) sections = 3; // Ensure at least 3 sections

            Curve[] curves_sectional = new Curve[sections];
            // Sections run from 0 to 1 inclusive, so with 15 sections the step is 1/14, about
            // 0.0714.
            double increment = 1.0 / (sections - 1);

            Curve[] cA = brepA.DuplicateNakedEdgeCurves(true,true);
            Curve[] cB = brepB.DuplicateNakedEdgeCurves(true,true);

            int cA_count = cA.Length;
            int cB_count = cB.Length;

            // A closed Brep has no naked edge to blend from, so nothing is output.
            if (cA_count == 0 || cB_count == 0) { return; }

            //FIX VABLUES OUT OF RANGE...IF INCREMENTING PAST TOTAL COUNT, RETURN TO 0.
            i = (i % cA_count + cA_count) % cA_count;
            // Wraps the indices so stepping a slider past the last edge cycles back, e.g. 7 % 5 =
            // 2, and a negative index counts back from the last edge, e.g. -1 gives 4.
            j = (j % cB_count + cB_count) % cB_count;

            fA = i;
            fB = j;


            //add points and curves to lists
            for (int k = 0; k < cA_count; k++)
            {
                pt_list_A.Add(cA[k].PointAtMid);
                crv_list_A.Add(cA[k]);
            }

            for (int k = 0; k < cB_count; k++)
            {
                pt_list_B.Add(cB[k].PointAtMid);
                crv_list_B.Add(cB[k]);
            }


            Curve ca = cA[i];
            Curve cb = cB[j];
            // When the start of A lies nearer the end of B, B is walked from 1 down to 0 so both
            // edges advance the same way and the section curves do not cross.
            bool flip = flip_crvs(ca, cb);

            Point3d testPt; double t1; double t2; Vector3d tangent;

            // The edge midpoint's closest Brep component is usually the naked edge itself, whose
            // one face is taken; the out values here are scratch and are overwritten in the loop.
            brepA.ClosestPoint(pt_list_A[i], out testPt, out ComponentIndex ciA, out t1, out t2, .1, out tangent);
            brepB.ClosestPoint(pt_list_B[j], out testPt, out ComponentIndex ciB, out t2, out t1, .1, out tangent);

            BrepFace faceA = brepA.Faces[ID_Tools_Class.face_index(brepA, ciA)];
            BrepFace faceB = brepB.Faces[ID_Tools_Class.face_index(brepB, ciB)];

            for (int k = 0; k < sections; k++)
            {
                double t = increment * k;
		double f = flip ? 1 - t : t;
                // Converts the fraction of arc length into a curve parameter so sections are
                // evenly spaced by length rather than by parameter. f is computed before t is
                // overwritten.
                ca.NormalizedLengthParameter(t, out t);
                Point3d ptA = ca.PointAt(t);
                Vector3d tA = ca.TangentAt(t);

                cb.NormalizedLengthParameter(f, out f);
                Point3d ptB = cb.PointAt(f);
                Vector3d tB = cb.TangentAt(f);

                faceA.ClosestPoint(ptA, out t1, out t2);
                // Face normal crossed with edge tangent gives a direction across the edge in the
                // face, used to pick the proxy curve.
                Vector3d crossA = Vector3d.CrossProduct(faceA.NormalAt(t1, t2), tA);

                faceB.ClosestPoint(ptB, out t1, out t2);
                Vector3d crossB = Vector3d.CrossProduct(faceB.NormalAt(t1, t2), tB);

                Curve proxyA = ID_Tools_Class.GetSurfaceProxyCurve(faceA, ptA, crossA);
                // Proxy A is reversed so it ends at the edge, letting the blend start where A
                // leaves off and run toward B.
                proxyA.Reverse();
                Curve proxyB = ID_Tools_Class.GetSurfaceProxyCurve(faceB, ptB, crossB);

                curves_sectional[k] = Curve.CreateBlendCurve(proxyA, proxyB, BlendContinuity.Curvature, w1, w2);
            }

            // On two closed edges the first and last sections sit at the same seam point, so
            // reusing the first curve makes the network close exactly.
            if (ca.IsClosed && cb.IsClosed) curves_sectional[sections - 1] = curves_sectional[0];

            // Edges form one direction of the network and sections the other; errorCode is not
            // checked, so a failed build sends null to the output.
            Surface blendSurface = NurbsSurface.CreateNetworkSurface(new Curve[] { ca, cb }, 3, 3, curves_sectional, 3, 3, 0.0001, 0.0001, 0.0001, out int errorCode);

            DA.SetData(0, blendSurface);
        }

        /// <summary>
        /// Returns true when curve_B runs opposite to curve_A, judged only by which end of B is
        /// nearer A's start.
        /// </summary>
        public bool flip_crvs(Curve curve_A, Curve curve_B)
        {
            double a_start_b_end = curve_A.PointAtStart.DistanceToSquared(curve_B.PointAtEnd);
            double a_start_b_start = curve_A.PointAtStart.DistanceToSquared(curve_B.PointAtStart);

            if (a_start_b_end < a_start_b_start) return true;
            else return false;
        }

        //So Match Curve takes curveA, accepts curveB and matches by moving curveB's end or start points
        public void match_crvs(Curve curve_A, Curve curve_B)
        {
            double a_start_b_end = curve_A.PointAtStart.DistanceToSquared(curve_B.PointAtEnd);
            double a_start_b_start = curve_A.PointAtStart.DistanceToSquared(curve_B.PointAtStart);

            if (a_start_b_end < a_start_b_start) curve_B.Reverse();
        }


        /// <summary>
        /// Empty box keeps this component from affecting zoom extents and clipping.
        /// </summary>
        public override BoundingBox ClippingBox => BoundingBox.Empty;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {

            base.DrawViewportWires(args);

            // Get camera frame to align the text with
            args.Viewport.GetCameraFrame(out Plane plane);

            //Do Point A text first
            for (int i = 0; i < pt_list_A.Count; i++)
            {
                // Align the plane with the camera
                plane.Origin = new Point3d(pt_list_A[i] + new Point3d(2.0, 2.0, 2.0));
                // Labels show each edge's index in the naked-edge array, which is the number the
                // Edge A and Edge B inputs expect.
                using var text = new Text3d(i.ToString(), plane, text_size);
                if (i == fA)
                {
                    args.Display.Draw3dText(text, Color.White);
                    args.Display.DrawPoint(pt_list_A[i], Color.White);
                }
                else
                {
                    args.Display.Draw3dText(text, Color.DarkGray);
                    args.Display.DrawPoint(pt_list_A[i], Color.DarkGray);
                }
            }

            //Do Points B text
            for (int i = 0; i < pt_list_B.Count; i++)
            {
                // Align the plane with the camera
                plane.Origin = new Point3d(pt_list_B[i] + new Point3d(2.0, 2.0, 2.0));
                using var text = new Text3d(i.ToString(), plane, text_size);
                if (i == fB)
                {
                    args.Display.Draw3dText(text, System.Drawing.Color.White);
                    args.Display.DrawPoint(pt_list_B[i], Color.White);
                }
                else
                {
                    args.Display.Draw3dText(text, Color.DarkGray);
                    args.Display.DrawPoint(pt_list_B[i], Color.DarkGray);
                }
            }


            for (int i = 0; i < crv_list_A.Count; i++)
            {
                args.Display.DrawCurve(crv_list_A[i], System.Drawing.Color.DarkGray);
            }

            for (int i = 0; i < crv_list_B.Count; i++)
            {
                args.Display.DrawCurve(crv_list_B[i], Color.DarkGray);
            }

        }

        /// Provides an Icon for the component.
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ID_Tools.Properties.Resources.Blend_Surface;
            }
        }

        /// Gets the unique ID for this component. Do not change this ID after release.
        public override Guid ComponentGuid
        {
            get { return new Guid("D3D757EA-1BB4-40A0-80C3-6515061F6E50"); }
        }
    }
}
