/*
 * A Grasshopper component that outputs the arithmetic mean of a list of points. It sums each
 * coordinate separately and scales the sums by the reciprocal of the count.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ID_Tools

{
    public class Avgpoint : GH_Component
    {
        public Avgpoint()
          : base("Average Point", "Avg",
              "The average point in a list of points",
              "Design", "Points")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Average Point Help</h1><p>Calculates the average position of a collection of 3D points.</p></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Optional, so an unconnected input still reaches SolveInstance, which then leaves the
            // output empty.
            pManager.AddPointParameter("Points", "pts", "list of points", GH_ParamAccess.list);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Declared as a generic parameter, though SolveInstance only ever sets a Point3d on
            // it.
            pManager.AddGenericParameter("Average Point", "pt", "The middle point of the list of points", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = "Average Point";

            var pos = new List<Point3d>();
            // With no points connected, or an empty list, the output stays empty instead of
            // averaging nothing.
            if (!DA.GetDataList(0, pos) || pos.Count == 0)
            {
                return;
            }

            var c = pos.Count;
            var x = 0.0;
            var y = 0.0;
            var z = 0.0;
            for (int i = 0; i < c; i++)
            {
                Point3d p = pos[i];
                x += p.X;
                y += p.Y;
                z += p.Z;
            }

            // Multiplying by one reciprocal replaces three divisions. Example: (0,0,0) and (2,4,6)
            // sum to (2,4,6), and halving that gives (1,2,3).
            var inverseSize = 1.0 / c;
            var fx = x * inverseSize;
            var fy = y * inverseSize;
            var fz = z * inverseSize;

            DA.SetData(0, new Point3d(fx, fy, fz));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Average_Point;

        public override Guid ComponentGuid => new("2D47654A-CF8B-481C-BF78-CF3C2418555E");
    }
}
