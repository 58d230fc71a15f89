/*
 * A Grasshopper component that joins two points with a curvature-continuous blend steered by a
 * short guide curve at each end. Each guide is an arc or a line built from its point, its tangent
 * vector and a number that sets how tight the arc is. Each guide is then turned in quarter turns
 * about a plane normal that pt_normal picks from the two points. Both guides go to
 * Curve.CreateBlendCurve, with the start and end blend numbers as bulge factors.
 */
using Grasshopper.Kernel;
using Rhino;
using System;
using Rhino.Geometry;

namespace ID_Tools

{
    public class Blend_Curve : GH_Component
    {
        public Blend_Curve()
          : base("Blend_Curve", "Blend Curve",
              "Create and control a Blend Curve between points",
              "Design", "Curve Tools")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Blend Curves Help</h1><p>Creates a smooth curve between two points with precise control over the orientation at each endpoint.</p><ul><li><b>Orientation:</b> Define the specific direction (Vector) and rotation (Angle) for both the start and end of the curve.</li><li><b>Optional Curves:</b> Blend into or out of existing curves to match specific radii or shapes.</li><li><b>Blend Influence:</b> Control how much the start and end settings influence the overall curvature of the result.</li></ul></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Start Point", "start_point", "Point at the start", GH_ParamAccess.item);
            pManager.AddPointParameter("End Point", "end_point", "Point at the end", GH_ParamAccess.item);
            pManager.AddVectorParameter("Start Vector", "start_vector", "Vector at the start", GH_ParamAccess.item);
            pManager.AddVectorParameter("End Vector", "end_vector", "Vector at the end", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle at Start", "start_angle", "Angle at the start", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Angle at End", "end_angle", "Angle at the end", GH_ParamAccess.item, 0);
            // These guide inputs are numbers, not curves. Zero gives a straight guide and any
            // other value gives an arc.
            pManager.AddNumberParameter("Start Curve", "start_curve", "Optional Curve to blend with", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("End Curve", "end_curve", "Optional Curve to blend with", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Start Blend", "start_blend", "Influence of the start vector", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("End Blend", "end_blend", "Influence of the end vector", GH_ParamAccess.item, 0.5);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "curve", "Blend Curve", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d start_pt = Point3d.Unset;
            Point3d end_pt = Point3d.Unset;
            Vector3d start_vec = Vector3d.Unset;
            Vector3d end_vec = Vector3d.Unset;
            double start_angle = 0.0;
            double end_angle = 0.0;
            double start_curve = 0.0;
            double end_curve = 0.0;
            double start_blend = 0.0;
            double end_blend = 0.0;

            // Only the two points are required. A missing vector falls back to the unit
            // start-to-end direction.
            var fail1 = !DA.GetData(0, ref start_pt);
            var fail2 = !DA.GetData(1, ref end_pt);
            var fail3 = !DA.GetData(2, ref start_vec);
            var fail4 = !DA.GetData(3, ref end_vec);

            DA.GetData(4, ref start_angle);
            DA.GetData(5, ref end_angle);
            DA.GetData(6, ref start_curve);
            DA.GetData(7, ref end_curve);
            DA.GetData(8, ref start_blend);
            DA.GetData(9, ref end_blend);

            if (fail1 || fail2)
            {
                return;
            }

            var dir = end_pt - start_pt;
            dir.Unitize();

            if (fail3)
            {
                start_vec = dir;
            }

            if (fail4)
            {
                end_vec = dir;
            }

            // k0 is -1 for a straight guide, otherwise 1/start_curve⁴, which is always positive.
            // It is the distance from start_pt to the arc centre, so larger inputs give tighter
            // arcs. Example: 1 gives 1 and 2 gives 0.0625.
            var k0 = start_curve == 0 ? -1 : 1 / Math.Pow(start_curve, 4);
            var norm = pt_normal(new Point3d[] { start_pt, end_pt });
            // The centre lies off start_pt, perpendicular to both the tangent and the normal. rotP
            // is start_pt swung one radian around that centre and serves as the arc's far point.
            var cen = Vector3d.CrossProduct(start_vec, norm);
            cen.Unitize();
            cen *= k0;
            var centre = new Point3d(start_pt + cen);
            var rotP = start_pt;
            rotP.Transform(Rhino.Geometry.Transform.Rotation(1, norm, centre));

            Curve crv0;

            if (k0 >= 0)
            {
                crv0 = new ArcCurve(new Arc(start_pt, -start_vec, rotP));
            }
            else
            {
                crv0 = new LineCurve(start_pt, start_pt - start_vec);
            }

            // Reversed so the guide ends at start_pt. It is then turned about start_pt by
            // start_angle quarter turns, so an input of 1 gives 90°.
            crv0.Reverse();
            crv0.Transform(Rhino.Geometry.Transform.Rotation(start_angle * (0.5 * Math.PI), norm, start_pt));

            // Mirrors the start guide with the same sizing rule. This guide leaves end_pt along
            // end_vec and needs no reversal, and it swings and turns the opposite way.
            var k1 = end_curve == 0 ? -1 : 1 / Math.Pow(end_curve, 4);
            var cen2 = Vector3d.CrossProduct(end_vec, norm);
            cen2.Unitize();
            cen2 *= k1;
            var centre2 = new Point3d(end_pt + cen2);
            var rotP2 = end_pt;
            rotP2.Transform(Rhino.Geometry.Transform.Rotation(-1, norm, centre2));

            Curve crv1;

            if (k1 >= 0)
            {
                crv1 = new ArcCurve(new Arc(end_pt, end_vec, rotP2));
            }
            else
            {
                crv1 = new LineCurve(end_pt, end_pt + end_vec);
            }

            crv1.Transform(Rhino.Geometry.Transform.Rotation(-end_angle * (0.5 * Math.PI), norm, end_pt));

            var crv = Curve.CreateBlendCurve(crv0, crv1, BlendContinuity.Curvature, start_blend, end_blend);
            DA.SetData(0, crv);
        }

        /// <summary>
        /// Returns Z, X or Y for the first axis, checked in that order, along which the points'
        /// bounding box is thinner than 0.01. Otherwise it returns a horizontal unit vector
        /// perpendicular to the segment. Example: (0,0,0) and (1,0,5) are flat only in Y, giving
        /// the Y axis.
        /// </summary>
        public static Vector3d pt_normal(Point3d[] pts, double tol = 0.01)
        {
            var bb = new BoundingBox(pts);

            if (bb.Max.Z - bb.Min.Z < 0.01)
            {
                return Vector3d.ZAxis;
            }
            if (bb.Max.X - bb.Min.X < 0.01)
            {
                return Vector3d.XAxis;
            }
            if (bb.Max.Y - bb.Min.Y < 0.01)
            {
                return Vector3d.YAxis;
            }

            var nrm = Vector3d.CrossProduct(pts[1] - pts[0], Vector3d.ZAxis);
            nrm.Unitize();
            return nrm;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Blend_Curve;

        public override Guid ComponentGuid => new("D1E84657-3E84-40E9-A3F0-8F5AD38F11E5");
    }
}
