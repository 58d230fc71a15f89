using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace ID_Tools
{
    /// <summary>
    /// Draws an equilateral triangle inscribed in a circle of the given radius, centred on the
    /// origin, with one vertex pointing along a direction chosen in quarter turns.
    /// </summary>
    public class Triangle : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Triangle()
          : base("Triangle", "Triangle", "Creates a triangle that can be oriented in different directions", "Design", "2D Shapes")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Triangle Help</h1><p>Use an integer number slider in the 'orient' input to change the direction it is pointing</p></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Radius", "radius", "The radius of the construction circle", GH_ParamAccess.item, 5);
            pManager.AddIntegerParameter("Orient", "orient", "Direction that the triangle points", GH_ParamAccess.item, 1);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("curves", "curves", "Individual curves", GH_ParamAccess.list);
            pManager.AddGenericParameter("joined", "joined", "Joined curves", GH_ParamAccess.item);
            pManager.AddGenericParameter("points", "points", "Control Points", GH_ParamAccess.list);
            pManager.HideParameter(1);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double radius = 5;
            int orient = 1;

            DA.GetData(0, ref radius);
            DA.GetData(1, ref orient);

            // This is 120 degrees (2π/3). The vertices sit at 0°, 120° and -120°.
            var third_turn = (Math.PI * 2 / 3);
            //define the construction triangle
            Point3d[] pts =
            {
                new Point3d(radius,0,0),
                new Point3d(Math.Cos(third_turn) * radius, Math.Sin(third_turn) * radius, 0),
                new Point3d(Math.Cos(third_turn) * radius, -Math.Sin(third_turn) * radius, 0)
            };

            //rotate it so it points in the desired direction
            Transform rotation = Transform.Rotation((Math.PI/2 * orient), Point3d.Origin);

            for (int i = 0; i < 3; i++) { pts[i].Transform(rotation); }

            //draw the triangle
            Curve[] triangle =
            {
                new LineCurve(pts[0], pts[1]),
                new LineCurve(pts[1], pts[2]),
                new LineCurve(pts[2], pts[0])
            };

            // The joined output is built from the same three segments, so it shares their end
            // points and stays closed.
            PolyCurve joinedTriangle = new PolyCurve();
            joinedTriangle.AppendSegment(triangle[0]);
            joinedTriangle.AppendSegment(triangle[1]);
            joinedTriangle.AppendSegment(triangle[2]);

            DA.SetDataList(0, triangle);
            DA.SetData(1, joinedTriangle);
            DA.SetDataList(2, pts);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Triangle;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DCA74425-10E4-4A5B-A30A-2F09795D0C77"); }
        }
    }
}
