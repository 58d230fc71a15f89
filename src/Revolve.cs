/*
 * Revolves each profile curve about an axis line by a clamped angle and outputs the resulting
 * breps both separately and joined. The angle arrives in degrees, is limited to 0–360 and
 * converted to radians. The axis defaults to world Z through the origin unless a line or vector is
 * supplied. Start and end capping come from two menu toggles that are saved and loaded with the
 * document.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ID_Tools_Library;
using Rhino.Geometry;
using System.Drawing;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Revolve : GH_Component
    {

        /// <summary>
        /// Passed to Brep.CreateFromRevSurface to cap the start and end of each revolved surface;
        /// toggled from the context menu and stored by Write and Read.
        /// </summary>
        private bool start_cap;
        private bool end_cap;

        public Revolve()
          : base("Revolve", "Revolve",
              "Created revolved surfaces from profile curves",
              "Design", "3D Forms")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Revolve Help</h1><p>Revolves profile curves around a line to create 3D surfaces or solids. The rotation angle can be adjusted, and there are options to cap the start and end of the resulting geometry.</p></body> </html>";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "curves", "Profile curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Angle", "angle", "The angle through which the profile is revolved", GH_ParamAccess.item);
            pManager.AddGenericParameter("Axis", "axis", "Line around which the surfaces are revolved", GH_ParamAccess.item);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Revolve", "revolve", "Final surfaces", GH_ParamAccess.list);
            pManager.AddGenericParameter("joined", "joined", "Joined final surfaces", GH_ParamAccess.list);

            // Index 1 is the joined output; hiding its preview avoids drawing the same surfaces
            // over the separate ones.
            pManager.HideParameter(1);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendItem(menu, "Start Cap", (s, e) => { RecordUndoEvent("Start Cap Toggle"); start_cap = !start_cap; ExpireSolution(true); }, true, start_cap);
            Menu_AppendItem(menu, "End Cap", (s, e) => { RecordUndoEvent("End Cap Toggle"); end_cap = !end_cap; ExpireSolution(true); }, true, end_cap);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("start_cap", start_cap);
            writer.SetBoolean("end_cap", end_cap);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("start_cap", ref start_cap);
            reader.TryGetBoolean("end_cap", ref end_cap);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            // Kept when the angle input is empty, so an unconnected angle gives a full turn.
            double angle = 360.0;
            Line axis = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 1));
            object goo_axis = null;

            if (!DA.GetDataList(0, curves)) return;
            // The value is read in degrees; for example, 90 becomes about 1.5708 radians after the
            // division below.
            DA.GetData(1, ref angle);

            // Clamp the angle range
            if (angle > 360.0) angle = 360.0;
            else if (angle < 0) angle = 0;
            // A zero angle sweeps no surface, so there is nothing to output.
            if (angle == 0) return;

            // Convert to radians
            angle /= 57.295779513_082320876798154814105;

            // Accepts Grasshopper line and vector wrappers as well as plain Line and Vector3d
            // values; any other type leaves the default Z axis.
            if (DA.GetData(2, ref goo_axis) && goo_axis != null)
            {
                if (goo_axis is Grasshopper.Kernel.Types.GH_Line gh_line)
                {
                    axis = gh_line.Value;
                }
                else if (goo_axis is Grasshopper.Kernel.Types.GH_Vector gh_vec)
                {
                    // Both vector branches build the axis from the origin along the vector's
                    // direction, so the axis then passes through the origin.
                    axis = new Line(Point3d.Origin, gh_vec.Value, 1.0); // Length 1.0
                }
                else if (goo_axis is Line native_line)
                {
                    axis = native_line;
                }
                else if (goo_axis is Vector3d native_vec)
                {
                    axis = new Line(Point3d.Origin, native_vec, 1.0);
                }
            }

            // Drop nulls to prevent NullReferenceExceptions in loop
            ID_Tools_Class.remove_nulls(curves);

            int count = curves.Count;
            // One brep slot per curve left after remove_nulls, so the separate output lines up
            // with that list.
            var breps_new = new Brep[count];

            for (int i = 0; i < count; i++)
            {
                // Sweeps from 0 to the radian angle about the axis; the curve's position relative
                // to the axis sets the radius.
                RevSurface rev_surface = RevSurface.Create(curves[i], axis, 0.0, angle);
                breps_new[i] = Brep.CreateFromRevSurface(rev_surface, start_cap, end_cap);
            }

            // Joins with a distance tolerance of 0.001 and an angle tolerance of 0.1, so
            // revolutions that share edges can merge into one brep.
            Brep[] joined_breps = Brep.JoinBreps(breps_new, 0.001, 0.1);

            DA.SetDataList(0, breps_new);
            DA.SetDataList(1, joined_breps);
        }

        protected override Bitmap Icon => Properties.Resources.Revolve;
        public override Guid ComponentGuid => new Guid("B9552135-4790-42A3-8642-529A0BC5D356");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
