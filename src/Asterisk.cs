/*
 * A Grasshopper component that draws a star of equal arms radiating from the origin in the XY
 * plane. It outputs the arm segments, their joined polycurve and one control point per arm tip.
 * One arm template is built along the negative X axis for the chosen style, then copied and turned
 * clockwise once per arm. The style index is shared by three parts: the context menu sets it and
 * triggers a recompute, the Write/Read pair persists it, and SolveInstance branches on it.
 */
using System;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ID_Tools
{
    public class Asterisk : GH_Component
    {
        /// <summary>
        /// Style index into labels. 0 gives square arm ends and 1 gives arched ends on the outer
        /// circle. Any other value, including one loaded from a file, takes the round branch.
        /// </summary>
        int shape;
        readonly string[] labels = { "Flat", "Arched", "Round" };

        public Asterisk()
            : base("Asterisk", "Asterisk",
                "Creates an Astrix shape",
                "Design", "2D Shapes")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Asterisk Help</h1><p>Creates an asterisk-like shape with multiple radiating arms. You can customize the overall radius, the width of each arm, and the total number of arms. The component offers three distinct styles: <b>Flat</b>, <b>Arched</b>, and <b>Round</b>.</p></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Radius", "radius", "Radius of the containing circle", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("Width", "width", "Width of each arm", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Number of Arms", "arms", "Number of arms", GH_ParamAccess.item, 5);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                // With every input optional, an unset input falls back to its default value in
                // SolveInstance.
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "points", "Control Points", GH_ParamAccess.list);
            pManager.HideParameter(1);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                // The lambda needs its own copy of the index. Without it, every menu item would
                // capture the single loop variable i and act on its final value.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    if (shape != idx)
                    {
                        shape = idx;
                        ExpireSolution(true);
                    }
                }, true, shape == idx);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("s", shape);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Starting from the current value means that a file saved without the "s" key leaves
            // the style unchanged.
            int value = shape;
            if (reader.TryGetInt32("s", ref value))
            {
                shape = value;
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double radius = 5.0;
            double width = 2.0;
            int arms = 5;

            DA.GetData(0, ref radius);
            DA.GetData(1, ref width);
            DA.GetData(2, ref arms);

            // Counts below two are raised to two, which keeps the division below away from zero
            // and negative values.
            arms = Math.Max(2, arms);
            // quadrant starts as half the angle between neighbouring arms. sDist is how far from
            // the origin the facing edges of two neighbouring arms meet. Example: five arms and
            // width 2 give quadrant 36°, yDist 1 and sDist = 1 / tan 36° ≈ 1.376.
            double quadrant = Math.PI / Convert.ToDouble(arms);
            double xDist = radius;
            double yDist = width * 0.5;
            double sDist = yDist / Math.Tan(quadrant);

            // Doubled to the full step between arms, which is 72° for five arms.
            quadrant *= 2;
            // The arm template points along -X; a -90° turn moves the first arm to +Y so it lines
            // up with the control points in p.
            Transform quarterTurn = Transform.Rotation(-Math.PI * 0.5, Point3d.Origin);

            // Each control point starts on +Y at the tip distance and turns clockwise by one step
            // per arm. For Round it sits at the centre of the end semicircle. The points are
            // output before the overlap check, so they exist even when only a circle is returned.
            Point3d[] p = new Point3d[arms];
            for (int i = 0; i < arms; i++)
            {
                p[i] = (shape == 2) ? new Point3d(0, xDist - width * 0.5, 0) : new Point3d(0, xDist, 0);
                Transform rotation = Transform.Rotation(-quadrant * i, Point3d.Origin);
                p[i].Transform(rotation);
            }
            DA.SetDataList(2, p);

            int c = arms * 3;
            Curve[] curve = new Curve[c];
            PolyCurve pCrv = new PolyCurve();

            // If the inner corners lie beyond the radius, the arms cannot fit and a single circle
            // replaces the shape. Example: five arms, width 2 and radius 1 give sDist ≈ 1.376 > 1.
            if (sDist > xDist)
            {
                pCrv.AppendSegment(new ArcCurve(new Circle(radius)));

                Curve[] sCrv = { new ArcCurve(new Circle(radius)) };

                DA.SetDataList(0, sCrv);
                DA.SetData(1, pCrv);
                return;
            }

            if (shape == 0) //Flat
            {
                Point3d[] s = {
                    new Point3d(-sDist, -yDist, 0),
                    new Point3d(-xDist, -yDist, 0),
                    new Point3d(-xDist, yDist, 0),
                    new Point3d(-sDist, yDist, 0)
                };

                Curve[] rcCrv = {
                    new LineCurve(s[0], s[1]),
                    new LineCurve(s[1], s[2]),
                    new LineCurve(s[2], s[3])
                };

                // The template ends at (-sDist, yDist), quadrant short of 180°, and starts
                // quadrant past it. One clockwise step therefore puts each arm's start on the
                // previous arm's end, so the segments run head to tail around the star.
                for (int i = 0; i < arms; i++)
                {
                    curve[i * 3 + 0] = rcCrv[0].DuplicateCurve();
                    curve[i * 3 + 1] = rcCrv[1].DuplicateCurve();
                    curve[i * 3 + 2] = rcCrv[2].DuplicateCurve();

                    Transform revolveCurve = Transform.Rotation(-quadrant * i, Point3d.Origin);

                    curve[i * 3 + 0].Transform(revolveCurve);
                    curve[i * 3 + 1].Transform(revolveCurve);
                    curve[i * 3 + 2].Transform(revolveCurve);

                    curve[i * 3 + 0].Transform(quarterTurn);
                    curve[i * 3 + 1].Transform(quarterTurn);
                    curve[i * 3 + 2].Transform(quarterTurn);
                }

                for (int i = 0; i < c; i++)
                {
                    pCrv.AppendSegment(curve[i]);
                }
            }
            else if (shape == 1)  //Arched
            {
                // Shortens the straight sides so their ends lie on the circle of the given radius,
                // and the arc through (-radius, 0) closes the arm on that circle. Example: radius
                // 5 and width 2 give √24 ≈ 4.899.
                xDist = Math.Sqrt(xDist * xDist - yDist * yDist);

                Point3d[] s = {
                    new Point3d(-sDist, -yDist, 0),
                    new Point3d(-xDist, -yDist, 0),
                    new Point3d(-radius, 0, 0),
                    new Point3d(-xDist, yDist, 0),
                    new Point3d(-sDist, yDist, 0)
                };

                Curve[] rcCrv = {
                    new LineCurve(s[0], s[1]),
                    new ArcCurve(new Arc(s[1], s[2], s[3])),
                    new LineCurve(s[3], s[4])
                };

                for (int i = 0; i < arms; i++)
                {
                    curve[i * 3 + 0] = rcCrv[0].DuplicateCurve();
                    curve[i * 3 + 1] = rcCrv[1].DuplicateCurve();
                    curve[i * 3 + 2] = rcCrv[2].DuplicateCurve();

                    Transform revolveCurve = Transform.Rotation(-quadrant * i, Point3d.Origin);
                    curve[i * 3 + 0].Transform(revolveCurve);
                    curve[i * 3 + 1].Transform(revolveCurve);
                    curve[i * 3 + 2].Transform(revolveCurve);

                    curve[i * 3 + 0].Transform(quarterTurn);
                    curve[i * 3 + 1].Transform(quarterTurn);
                    curve[i * 3 + 2].Transform(quarterTurn);
                }

                for (int i = 0; i < c; i++)
                {
                    pCrv.AppendSegment(curve[i]);
                }
            }
            else //rounded
            {
                // The sides stop half a width short of the radius. A semicircle of radius width/2
                // through (-xDist, 0) then caps the arm, so the tip still reaches the radius.
                // Example: radius 5 and width 2 end the sides at x = -4.
                Point3d[] s = {
                    new Point3d(-sDist, -yDist, 0),
                    new Point3d(-xDist + width*.5, -yDist, 0),
                    new Point3d(-xDist, 0, 0),
                    new Point3d(-xDist + width*.5, yDist, 0),
                    new Point3d(-sDist, yDist, 0)
                };

                Curve[] rcCrv = {
                    new LineCurve(s[0], s[1]),
                    new ArcCurve(new Arc(s[1], s[2], s[3])),
                    new LineCurve(s[3], s[4])
                };
                
                for (int i = 0; i < arms; i++)
                {

                    Transform revolveCurve = Transform.Rotation(-quadrant * i, Point3d.Origin);
                    curve[i * 3 + 0] = rcCrv[0].DuplicateCurve();
                    curve[i * 3 + 1] = rcCrv[1].DuplicateCurve();
                    curve[i * 3 + 2] = rcCrv[2].DuplicateCurve();
                    curve[i * 3 + 0].Transform(revolveCurve);
                    curve[i * 3 + 1].Transform(revolveCurve);
                    curve[i * 3 + 2].Transform(revolveCurve);

                    curve[i * 3 + 0].Transform(quarterTurn);
                    curve[i * 3 + 1].Transform(quarterTurn);
                    curve[i * 3 + 2].Transform(quarterTurn);
                }

                for (int i = 0; i < c; i++)
                {
                    pCrv.AppendSegment(curve[i]);
                }
            }

            DA.SetDataList(0, curve);
            DA.SetData(1, pCrv);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Asterisk;

        public override Guid ComponentGuid => new("5BA4F8DE-B92F-4F66-B004-010DF4827A6E");
    }
}
