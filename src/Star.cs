/*
 * Builds a star outline in the world XY plane by placing twice ptnum points alternately on an
 * outer circle of radius radA and an inner one of radius radB, then joining consecutive points
 * with line segments that wrap back to the start. The same segments are output one by one, as one
 * PolyCurve, and as their corner points.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using ID_Tools.Properties;
using Rhino.Geometry;

namespace ID_Tools
{
    public class Star : GH_Component
    {
        public Star()
          : base("Star", "Star",
              "Creates a star shape defined by the outer and inner radii",
              "Design", "2D Shapes") { }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Star Help</h1>" +
                    "<p>Creates a star shape by defining two circles, one on which creates the outside points, the other creates the inside valleys.</p>" +
                    "</body> </html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Radius A", "radA", "Outer construction circle radius", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Radius B", "radB", "Inner construction circle radius", GH_ParamAccess.item, 3.0);
            pManager.AddIntegerParameter("Number of Points", "ptnum", "Number of points", GH_ParamAccess.item, 5);
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddGenericParameter("Points", "points", "Control Points", GH_ParamAccess.list);
            pManager.HideParameter(1);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double radA = 5;
            double radB = 3;
            int ptnum = 5;

            DA.GetData(0, ref radA);
            DA.GetData(1, ref radB);
            DA.GetData(2, ref ptnum);

            // Each tip needs one outer and one inner point, and a step of π/ptnum spreads the
            // 2×ptnum points over a full turn, so ptnum 5 gives 10 points 36° apart. With ptnum 0
            // the arrays are empty and every output is empty.
            int numpoints = ptnum * 2;
            PolyCurve joinedcurves = new PolyCurve();

            Point3d[] points = new Point3d[numpoints];
            double radsegment = Math.PI / ptnum;
            for (int i = 0; i < numpoints; i++)
            {
                if (i % 2 == 0)
                {
                    // Sine feeds X and cosine feeds Y, so angles run clockwise from +Y and the
                    // first tip sits at (0, radA).
                    points[i] = new Point3d(Math.Sin(radsegment * i) * radA, Math.Cos(radsegment * i) * radA, 0);
                }
                else
                {
                    points[i] = new Point3d(Math.Sin(radsegment * i) * radB, Math.Cos(radsegment * i) * radB, 0);
                }
            }

            Curve[] lines = new Curve[numpoints];
            for (int i = 0; i < numpoints; i++)
            {
                // The modulo closes the outline by joining the last point back to the first.
                lines[i] = new LineCurve(points[i], points[(i + 1) % numpoints]);

                joinedcurves.AppendSegment(lines[i]);
            }

            DA.SetDataList(0, lines);
            DA.SetData(1, joinedcurves);
            DA.SetDataList(2, points);
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.Star;

        public override Guid ComponentGuid => new Guid("B1309602-F554-4C37-9088-F471708DA764");


    }


}
