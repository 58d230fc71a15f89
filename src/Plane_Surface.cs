/*
 * Grasshopper component that outputs flat breps: either planar breps bounded by the Curves input
 * or an X by Y rectangle on a plane. The plane comes from the Plane input. When no plane is
 * connected, it comes from the world plane picked in the context menu; that choice is held in
 * setting and saved with the document. Connected curves take precedence, and a missing dimension
 * is filled from the other or set to 1.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{


    public class Plane_Surface : GH_Component
    {


        /// <summary>
        /// Index into labels of the fallback world plane: 0 gives XY, 1 gives YZ, and any other
        /// value falls through to ZX in SolveInstance; saved under the key "s".
        /// </summary>
        int setting;
        string[] labels = new string[] { "Plane World XY", "Plane World YZ", "Plane World ZX", };


        public Plane_Surface()
          : base("Surface", "Surface",
              "Create a rectangular surface or flat boundry surface",
              "Design", "3D Shapes")
        {
            
        }


        protected override string HelpDescription
        { get { return @"<html><body><h1>Surface Help</h1><p>Creates either a rectangular surface based on dimensions or a flat boundary surface from a set of curves.</p><ul><li><b>Rectangular Surface:</b> Provide X and Y dimensions to generate a rectangle oriented to the input Plane.</li><li><b>Boundary Surface:</b> Provide a list of curves to create a flat surface bounded by those curves (X and Y inputs are ignored in this mode).</li></ul></body></html>"; } }
        public override GH_Exposure Exposure
        { get { return GH_Exposure.primary; } }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "pl", "Plane to put the surface onto", GH_ParamAccess.item);
            pManager.AddNumberParameter("X", "x", "The X dimension", GH_ParamAccess.item);
            pManager.AddNumberParameter("Y", "y", "The Y dimension", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "crvs", "Optional curves for a flat boundry surface", GH_ParamAccess.list);

            // Every input is optional, so the component still solves with nothing connected and
            // uses the defaults set in SolveInstance.
            for (int i = 0; i < pManager.ParamCount; i++) pManager[i].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Surfaces", "srfs", "Final output surfaces", GH_ParamAccess.list);
        }


        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < this.labels.Length; i++)
            {
                // A copy of the loop index, so each menu lambda keeps its own value instead of the
                // final value of i.
                int idx = i;
                Menu_AppendItem(menu, this.labels[idx], (s, e) =>
                {
                    // Picking the item that is already active does nothing; any other pick stores
                    // the new index and recomputes. The last argument ticks the item for the
                    // current setting.
                    if (setting != idx)
                    {
                        setting = idx;
                        ExpireSolution(true);
                    }
                }, true, this.setting == idx);
            }
        }


        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("s", this.setting);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetInt32 only writes setting when the key is present, so a document saved without
            // it keeps the default of 0.
            reader.TryGetInt32("s", ref this.setting);
            return base.Read(reader);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var plane = Plane.WorldXY;
            double X = 0;
            double Y = 0;


            List<Curve> crv_list = new List<Curve>();


            bool input_plane = DA.GetData(0, ref plane);

            // Set the default plane in case no plane is chosen
            if (!input_plane)
            {
                if (setting == 0) plane = Plane.WorldXY;
                else if (setting == 1) plane = Plane.WorldYZ;
                else plane = Plane.WorldZX;
            }


            // These flags are true when the input is missing: GetData returns
            // false when nothing was supplied.
            bool no_X = !DA.GetData(1, ref X);
            bool no_Y = !DA.GetData(2, ref Y);
            bool no_curves = !DA.GetDataList(3, crv_list);

            // With neither dimension given, the rectangle defaults to 1 by 1.
            if (no_X & no_Y)
            {
                X = 1;
                Y = 1;
            }

            // no_curves is true when no curves came in, so this branch runs only when curves
            // exist and the X, Y and plane values are ignored.
            if (!no_curves)
            {
                DA.SetDataList(0, Brep.CreatePlanarBreps(crv_list, 0.01));
                return;
            }


            // A single given dimension is copied to the other, so X = 3 with no Y gives a 3 by 3
            // square.
            if (no_X) X = Y;
            else if (no_Y) Y = X;

            Console.WriteLine(X.ToString());

            // The rectangle comes from the library's plane_srf and is wrapped in a one-item array
            // for the list output.
            Brep[] breps = new Brep[] { ID_Tools_Class.plane_srf(plane, X, Y).ToBrep() };


            DA.SetDataList(0, breps);
        }


        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.Surface; } }
        public override Guid ComponentGuid
        { get { return new Guid("A1E0B5BB-AB5A-47A6-A276-B56CC9670D63"); } }
    }
}
