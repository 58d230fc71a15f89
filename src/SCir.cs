/*
 * Builds a circle of the given radius at the origin in the XY plane, split into equal arcs, and
 * outputs the arcs and their end points. The points start at +Y and run clockwise. One arc is made
 * between the first two points and then rotated step by step about the Z axis to produce all the
 * segments.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ID_Tools.Properties;

namespace ID_Tools
{
    public class SCir : GH_Component
    {
        public override Guid ComponentGuid => new Guid("5CC10B42-A585-4A9F-9569-F260CB7ABE85");
        public SCir() : base("Circle", "Circle", "Create an advanced Circle ", "Design", "2D Shapes") { }
        protected override string HelpDescription => "<html><body><h1>Circle Help</h1><p>Creates a set of arcs that form a circle based on a specified radius and the number of segments.</p><p>This component provides:</p><ul><li><b>Arcs:</b> The individual curved segments making up the shape.</li><li><b>Points:</b> The shared endpoints between each arc.</li></ul></body></html>";
        
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Radius", "radius", "Radius of the circle", GH_ParamAccess.item, 5);
            pManager.AddIntegerParameter("Number", "num", "Number of segments of the circle", GH_ParamAccess.item, 1);
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddArcParameter("Arcs", "arcs", "The split arcs", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "pts", "The points between arcs", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double rad = 5;
            int num = 1;
            DA.GetData(0, ref rad);
            DA.GetData(1, ref num);
            // Counts below 1 are raised to 1, which also prevents division by zero in rot.
            if (num < 1)
                num = 1;
            Curve[] arcs = new Curve[num];
            Point3d[] pts = new Point3d[num];
            // Angle per segment. For example, num = 4 gives π/2.
            double rot = 2 * Math.PI / num;
            for (int i = 0; i < num; i++)
            {
                double ang = i * rot;
                // Sine for x and cosine for y measure the angle clockwise from +Y. With rad 5 and
                // num 4, the points are about (0,5), (5,0), (0,-5) and (-5,0).
                pts[i] = new Point3d(rad * Math.Sin(ang), rad * Math.Cos(ang), 0);
            }
            // Starting at pts[0] with tangent +X bends the arc clockwise toward pts[1]. With one
            // segment, a full circle through (0,-rad) is used instead, and the rotation by 2π
            // leaves it in place.
            Curve arc = num > 1 ?
                new ArcCurve(new Arc(pts[0], Vector3d.XAxis, pts[1])) : new ArcCurve(new Circle(pts[0], Vector3d.XAxis, new Point3d(0, -rad, 0)));
            var rotate = Transform.Rotation(rot, Point3d.Origin);
            for (int i = 0; i < num; i++)
            {
                // The rotation is applied before each copy and builds up, so arcs[0] is already
                // turned once and runs from pts[num-1] to pts[0]. After num turns the arcs cover
                // the whole circle.
                arc.Transform(rotate);
                // Each stored arc is an independent copy, since the single arc object keeps being
                // rotated.
                arcs[i] = arc.DuplicateCurve();
            }
            DA.SetDataList(0, arcs);
            DA.SetDataList(1, pts);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Circle;
    }
}
