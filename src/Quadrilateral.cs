/*
 * Builds a closed four-sided outline in the XY plane, centred on the origin. The shape is a
 * parallelogram, trapezium, rhombus or kite, picked from the right-click menu and held in the
 * shape field. The menu handler changes shape, records an undo step and re-solves, while Write and
 * Read save and restore that index with the document. SolveInstance fills in missing inputs, works
 * out four corner points for the chosen shape, and outputs four line segments, the same segments
 * joined into one polycurve, and the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{
    public class Quadrilateral : GH_Component   // change the base if this is a dynamic component
    {
        /// <summary>
        /// Index into labels and the case chosen in SolveInstance, 0 to 3, starting as the
        /// parallelogram; it is saved under the key "shape".
        /// </summary>
        int shape = 0;
        readonly string[] labels =              // add labels for any new shapes, also the order here needs to match the GH editor
        {
            "Parallelogram",
            "Trapezium",
            "Rhombus",
            "Kite"
        };

        public Quadrilateral() : base("Quadrilateral", "Quad", "Creates a Quadrilateral Shape", "Design", "2D Shapes")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Quadrilateral Help</h1>" +
                    "<p>Creates a Parallelogram, Trapezium, Rhombus, or Kite shape. " +
                    "The angle of the sides can either be set by using the angle input or the inset input.</p>" +
                    "</body></html>";
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("X", "x", "The X dimension", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Y", "y", "The Y dimension", GH_ParamAccess.item, 10.0);
            // Insets and Angles take lists, but only the first two values are read; a single value
            // is copied to both sides in SolveInstance.
            pManager.AddNumberParameter("Insets", "insets", "The amount to inset from the edge", GH_ParamAccess.list);
            pManager.AddNumberParameter("Angles", "angles", "The angle of the sides", GH_ParamAccess.list);

            // Set all inputs to optional
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "points", "Corner Points", GH_ParamAccess.list);
            // Hides the joined curve in the preview, since it traces the same segments as the
            // Curves output.
            pManager.HideParameter(1);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            for (int i = 0; i < labels.Length; i++)
            {
                // A per-iteration copy, so each menu handler captures its own index rather than
                // the shared loop variable.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Choosing the shape that is already active does nothing, so no empty undo
                    // step or recompute happens.
                    if (shape == idx) return;
                    RecordUndoEvent("Change Shape Type");
                    shape = idx;
                    ExpireSolution(true);
                }, true, shape == idx);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("shape", shape);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // If the key is absent, shape keeps its current value.
            reader.TryGetInt32("shape", ref shape);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Set the component label to the shape
            Message = labels[shape];

            double x = 10.0;
            double y = 10.0; 
            List<double> insets = new List<double>();
            List<double> angles = new List<double>();

            // Get data
            DA.GetData(0, ref x);
            DA.GetData(1, ref y);
            
            // GetDataList returns false when no data arrives; that selects the defaults below and,
            // further on, whether insets or angles drive each shape.
            bool no_insets = !DA.GetDataList(2, insets);
            bool no_angles = !DA.GetDataList(3, angles);

            // Use default for no inputs
            if (no_insets)
            {
                insets = new List<double> { 0, 0 };
            }
            else if (insets.Count == 1)
            {
                // With one value both sides use it, so insets {3} becomes {3, 3}.
                insets.Add(insets[0]);
            }

            if (no_angles)
            {
                angles = new List<double> { 0, 0 };
            }
            else if (angles.Count == 1)
            {
                angles.Add(angles[0]);
            }

            // Convert angles to radians
            if(!no_angles)
            {
                if (angles[0] != 0)
                    angles[0] *= (Math.PI / 180.0);
                if (angles[1] != 0)
                    angles[1] *= (Math.PI / 180.0);
            }
            // Set up outputs
            PolyCurve pcrv = new PolyCurve();
            Point3d[] pts = new Point3d[4];

            // Make rectangle
            x *= 0.5;
            y *= 0.5;

            switch (shape)
            {
                case 0: // Parallelogram
                    {
                        // Supplied insets take priority over angles and are halved, because one
                        // half moves the bottom edge and the other the top: insets {4} shifts each
                        // edge by 2, offsetting the top from the bottom by 4.
                        if(!no_insets)
                        { 
                            insets[0] *= 0.5;
                            insets[1] *= 0.5;
                        }
                        else
                        {
                            // From angles, each edge shifts by half-height × tan(angle): Y 10 at
                            // 45° gives 5 × 1 = 5, so X 10 yields (-10,-5), (0,5), (10,5), (0,-5).
                            insets[0] = y * Math.Tan(angles[0]);
                            insets[1] = y * Math.Tan(angles[1]);
                        }

                        // Corners run bottom-left, top-left, top-right, bottom-right; insets[0]
                        // pushes the bottom edge left and insets[1] pushes the top edge right.
                        pts = new Point3d[4] 
                        {
                            new Point3d(-x - insets[0],  -y, 0),
                            new Point3d(-x + insets[1],   y, 0),
                            new Point3d( x + insets[1],   y, 0),
                            new Point3d( x - insets[0],  -y, 0)
                        };
                        break;
                    }
                case 1: // Trapezium
                    {
                        // Supplied insets are used whole here; from angles, y is the half height,
                        // so doubling gives full height × tan(angle).
                        if(no_insets)
                        {
                            insets[0] = y * Math.Tan(angles[0]) * 2;
                            insets[1] = y * Math.Tan(angles[1]) * 2;
                        }
                        // The bottom edge keeps the full X width while insets[0] pulls the
                        // top-left corner right and insets[1] pulls the top-right corner left: X
                        // 10 with insets {2} gives a top edge from -3 to 3.
                        pts = new Point3d[4]
                        {
                            new Point3d(-x,           -y, 0),
                            new Point3d(-x + insets[0], y, 0),
                            new Point3d( x - insets[1], y, 0),
                            new Point3d( x,           -y, 0)
                        };
                        break;
                    }
                case 2: // Rhombus
                    {
                        if(no_insets)
                        {
                            // From angles the offset is half-width × sin(angle); the rhombus reads
                            // only insets[0].
                            insets[0] = x * Math.Sin(angles[0]);
                            insets[1] = x * Math.Sin(angles[1]);
                        }
                        double middle = insets[0];
                        // Clamping to ±x keeps the square root below non-negative.
                        if (middle > x) middle = x;
                        if (middle < -x) middle = -x;

                        // The Y input is replaced so every side is 2x long: a side spans 2·middle
                        // across and 2y up, and (2·middle)² + (2y)² = (2x)². X 10 at 30° gives
                        // middle 2.5 and y ≈ 4.33.
                        y = Math.Sqrt(x * x - middle * middle);

                        pts = new Point3d[4]
                        {
                            new Point3d(-x - middle, -y, 0),
                            new Point3d(-x + middle,  y, 0),
                            new Point3d( x + middle,  y, 0),
                            new Point3d( x - middle, -y, 0)
                        };
                        break;
                    }
                case 3: // Kite
                    {
                        // The kite ignores angles and insets[1]; half of insets[0] lowers the top
                        // point, so Y 10 with inset 4 puts it at 3 instead of 5. A zero inset
                        // gives a symmetric diamond.
                        double middle = insets[0] * 0.5;
                        pts = new Point3d[4]
                        {
                            new Point3d(0, -y, 0),
                            new Point3d(-x, 0, 0),
                            new Point3d(0, y - middle, 0),
                            new Point3d( x, 0, 0)
                        };
                        break;
                    }
            }
            // Curves from points
            Curve[] crvs = new Curve[4]
            {
                new LineCurve(pts[0], pts[1]),
                new LineCurve(pts[1], pts[2]),
                new LineCurve(pts[2], pts[3]),
                new LineCurve(pts[3], pts[0])
            };

            // Construct polycurve and set data
            pcrv.AppendSegment(crvs[0]);
            // Each segment starts where the previous one ends and the last returns to pts[0], so
            // the joined polycurve is closed.
            pcrv.AppendSegment(crvs[1]);
            pcrv.AppendSegment(crvs[2]);
            pcrv.AppendSegment(crvs[3]);
            DA.SetDataList(0, crvs);
            DA.SetData(1, pcrv);
            DA.SetDataList(2, pts);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Quadrilateral;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("F4BDADF6-2A5D-4033-BB04-D989760590EC"); }
        }
    }
}
