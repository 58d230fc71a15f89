/*
 * Builds a flat rectangle, circle or pill-shaped outline around the combined bounding box of the
 * input geometry, laid in the world XY, ZX or ZY plane through the box center. The shape comes
 * from a field that is set from the right-click menu and saved with the document. The plane comes
 * from an input or is picked from the box's thinnest extent. SolveInstance builds the outline at
 * the world origin with rectangle, pill or a circle, may turn it a quarter turn, and then maps it
 * onto the chosen plane.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using ID_Tools_Library;

using System.Windows.Forms;
using GH_IO.Serialization;

using Rhino.Display;
using System.Drawing;
using Grasshopper.Kernel.Data;
using static ID_Tools.Properties.Resources;

namespace ID_Tools
{
    public class Bounding_curve : GH_Component
    {
        /// <summary>
        /// Menu captions, indexed by the same values stored in shape.
        /// </summary>
        readonly string[] labels = { "Rectangle", "Circle", "Pill" };
        int shape; //0 = rectangle, 1 = circle, 2 = pill

        public Bounding_curve()
            : base("Bounding_curve", "Boundry",
                "Get the 2D Bounding box, circle or pill shape around an object",
                "Design", "2D Tools")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body>" +
                    "<h1>Bounding Curve Help</h1>" +
                    "<p>Create a 2D bounding rectangle from a geometry.  Choose between rectangle, pill and circle shapes.</p>" +
                    "</body> </html>";
            }
        }


        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "The geometry to get the curves from", GH_ParamAccess.list);
            pManager.AddNumberParameter("inflate", "inflate", "Offset the bounding curve", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Plane", "plane", "The orientation of the curves", GH_ParamAccess.item, 3);
            
            for(int i=0; i<pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "The curves that make up the bounding box", GH_ParamAccess.list);
            pManager.AddGenericParameter("Plane", "plane", "The construction plane for the curves", GH_ParamAccess.item);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for(int i=0; i<labels.Length; i++)
            {
                // The index is copied on each pass so each click handler keeps its own value
                // rather than sharing the loop variable.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) => {
                    // Picking the shape already checked does nothing, so no empty undo step is
                    // recorded; otherwise the undo record is taken before shape changes so undoing
                    // restores the old shape, and the solution is then recomputed.
                    if (shape == idx) return;
                    RecordUndoEvent("Change Bound Type");
                    shape = idx;
                    ExpireSolution(true);
                }, true, shape == idx);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            // Stored under key s so the chosen shape survives saving and reopening.
            writer.SetInt32("s", shape);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // When the key is absent, shape keeps its current value, which is 0 (rectangle) for a
            // new component.
            reader.TryGetInt32("s", ref shape);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string notes = "Right-click to switch between rectangle, circle and pill shapes\r\n" +
                "'Plane' input takes a number:\r\n" +
                "0 = XY Plane\r\n" +
                "1 = ZX Plane\r\n" +
                "2 = ZY Plane\r\n" +
                "3 = Auto Select (Default)";
            // The notes are output before any input check so the instructions appear even when no
            // geometry is connected.
            DA.SetData(2, notes);

            Plane plane = Plane.Unset;
            List<object> geos = new List<object>();
            // With no geometry input the solve ends with only the notes set.
            if (!DA.GetDataList(0, geos)) return;
            ID_Tools_Class.remove_nulls(geos);

            var g = ID_Tools_Class.unwrap_geometry(geos);

            double inflate = 0;
            int auto = 3;
            DA.GetData(1, ref inflate);
            DA.GetData(2, ref auto);

            Message = "Get Bounding Rect";

            double Epsilon = 0.01;
            // Wraps larger values into 0 to 3, e.g. 5 becomes 1; a negative value keeps its sign
            // under C#'s remainder and so falls through to the ZY branch.
            auto %= 4;

            // Union bounding box of all geometry; its extents along world X, Y and Z are called
            // width, depth and height below.
            var v = ID_Tools_Class.bb_union(g, inflate);
            double width = v.Max.X - v.Min.X;
            double depth = v.Max.Y - v.Min.Y;
            double height = v.Max.Z - v.Min.Z;

            if (auto == 3)
            {
                // The outline lies in the plane normal to the box's thinnest axis. Because &&
                // binds before ||, a height under Epsilon picks XY outright. Example: width 10,
                // depth 2, height 5 fails the first test and passes the second, giving ZX.
                if (height < Epsilon || height <= width && height <= depth)
                    auto = 0;
                else if (depth < Epsilon || depth < width && depth < height)
                    auto = 1;
                else
                    auto = 2;
            }

            var curves = new Curve[4];
            //arc might have issue when even small differences
            bool flipped = false;
            if (auto == 0)
            {
                Message = "XY Plane";
                plane = new Plane(v.Center, Vector3d.XAxis, Vector3d.YAxis);

                // For circle and pill the longer side is moved into width so the circle's diameter
                // and the pill's length follow it, and flipped records that the pill must be
                // turned afterward; rectangles keep their sides as measured.
                if (shape != 0 && depth > width)
                {
                    ID_Tools_Class.Swap(ref width, ref depth);
                    flipped = true;
                }

                if (shape == 0)
                {
                    curves = rectangle(width, depth);
                }
                else if (shape == 1 || (shape == 2 && width - depth < Epsilon))
                {
                    // A pill whose sides differ by less than Epsilon is drawn as a circle, since
                    // its straight segments would have almost no length.
                    curves = new Curve[] { new ArcCurve(new Circle(width * 0.5)) };
                }
                else
                {
                    // The pill radius is half the shorter side, so its rounded ends span that side
                    // exactly.
                    curves = pill(width, depth * 0.5, out _);
                }
            }
            else if (auto == 1)
            {
                Message = "ZX Plane";
                // This plane's local Y runs along world Z, so height is the second size passed
                // below.
                plane = new Plane(v.Center, Vector3d.XAxis, Vector3d.ZAxis);

                if (shape != 0 && height > width)
                {
                    ID_Tools_Class.Swap(ref width, ref height);
                    flipped = true;
                }

                if (shape == 0)
                {
                    curves = rectangle(width, height);
                }
                else if (shape == 1 || (shape == 2 && width - height < Epsilon))
                {
                    curves = new Curve[] { new ArcCurve(new Circle(width * 0.5)) };
                }
                else
                {
                    curves = pill(width, height * 0.5, out _);
                }
            }
            else
            {
                Message = "ZY Plane";
                // Local X runs along world Y here, so depth is the first size in each shape call.
                plane = new Plane(v.Center, Vector3d.YAxis, Vector3d.ZAxis);

                if (shape != 0 && height > depth)
                {
                    ID_Tools_Class.Swap(ref height, ref depth);
                    flipped = true;
                }

                if (shape == 0)
                {
                    curves = rectangle(depth, height);
                }
                else if (shape == 1 || (shape == 2 && depth - height < Epsilon))
                {
                    curves = new Curve[] { new ArcCurve(new Circle(depth * 0.5)) };
                }
                else
                {
                    curves = pill(depth, height * 0.5, out _);
                }
            }

            // The pill was built along local X with the swapped, longer side, so a quarter turn
            // about the Z axis through the origin lays it along the original longer direction.
            // Circles need no turn.
            if (flipped && shape == 2) ID_Tools_Class.TransformGeos(curves, Transform.Rotation(Math.PI / 2, Point3d.Origin));

            //adjust to plane
            Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
            // Shapes were built centered on the world origin in XY, so mapping WorldXY onto plane
            // carries them to the box center in the chosen orientation.
            ID_Tools_Class.TransformGeos(curves, xform);

            DA.SetDataList(0, curves);
            DA.SetData(1, plane);
        }

        /// <summary>
        /// Returns four lines centered on the origin, x wide along X and y tall along Y. Each line
        /// starts where the previous one ends, and the last closes back to the first corner.
        /// </summary>
        public static Curve[] rectangle(double x, double y)
        {
            x *= 0.5;
            y *= 0.5;

            Point3d[] pts = new Point3d[]
            {
                new Point3d(-x, -y, 0),
                new Point3d(-x, y, 0),
                new Point3d(x, y, 0),
                new Point3d(x, -y, 0)
            };

            return new Curve[]
            {
                new LineCurve(pts[0], pts[1]),
                new LineCurve(pts[1], pts[2]),
                new LineCurve(pts[2], pts[3]),
                new LineCurve(pts[3], pts[0])
            };
        }

        /// <summary>
        /// Builds a closed pill of overall length rect along X and height twice radius. The
        /// straight sides run between x = ±(rect/2 − radius), and each end is a half circle that
        /// leaves a corner with its tangent pointing outward along X. Example: rect 10 and radius 2
        /// give corners at x = ±3, y = ±2 and arcs reaching x = ±5. The corners are also returned
        /// through points.
        /// </summary>
        private Curve[] pill(double rect, double radius, out Point3d[] points)
        {
            rect *= 0.5;
            rect -= radius;

            var pts = new Point3d[]
            {
                new Point3d(-rect, -radius ,0),
                new Point3d(-rect, radius,0),
                new Point3d(rect, radius,0),
                new Point3d(rect, -radius ,0)
            };
            points = pts;

            return new Curve[]
            {
                new ArcCurve(new Arc(pts[0],-Vector3d.XAxis,pts[1])),
                new LineCurve(pts[1],pts[2]),
                new ArcCurve(new Arc(pts[2],Vector3d.XAxis,pts[3])),
                new LineCurve(pts[3],pts[0])
            };
        }

        public double average(double x, double y)
        {
            return (x + y) * 0.5;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ID_Tools.Properties.Resources.Bounding_Curve;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D1E93914-B66C-4DAD-9BA5-461D2E3ED0AB"); }
        }
    }
}
