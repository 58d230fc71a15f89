/*
 * Moves one geometry input by a fixed step picked from right-click menus: one group picks the
 * world axis and another picks a signed step from a fixed list. A menu click records an undo
 * event, stores the new index and re-solves, and both indices are saved and read back with the
 * document. Each solution gets a copy of the input, builds a translation vector with only the
 * chosen axis set, shows the move as the component message and outputs the moved copy.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Nudge : GH_Component
    {
        /// <summary>
        /// Index into axis; the default 2 selects Z.
        /// </summary>
        private int axis_idx = 2;
        /// <summary>
        /// Index into values; the default 2 gives a step of 0.1.
        /// </summary>
        private int val_idx = 2;
        private readonly string[] axis = new[] { "X Axis", "Y Axis", "Z Axis" };
        private readonly double[] values = new[] { 1.0, 0.5, 0.1, 0.01, -0.01, -0.1, -0.5, -1.0 };

        public Nudge() : base("Nudge", "N", "Nudge geometry in small amounts in X, Y and Z", "Design", "Transform") { }

        protected override string HelpDescription
        {
            get { return @"<html><body><h1>Nudge Help</h1><p>Translates input geometry by a small increment along either the X, Y, or Z axis. This is useful for making precise manual adjustments to the position of objects.</p></body></html>"; }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geo", "Geometry to nudge", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geo", "Nudged geometry", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < axis.Length; i++)
            {
                // Copied on each pass so every menu handler keeps its own index rather than
                // sharing the loop variable.
                int idx = i;
                // Clicking the item that is already checked returns early, so no undo record is
                // made and nothing re-solves.
                Menu_AppendItem(menu, axis[idx], (s, e) => { if (axis_idx == idx) return; RecordUndoEvent("Axis Change"); axis_idx = idx; ExpireSolution(true); }, true, axis_idx == idx);
            }
            Menu_AppendSeparator(menu);
            for (int i = 0; i < values.Length; i++)
            {
                int idx = i; string val_label = values[idx].ToString();
                Menu_AppendItem(menu, val_label, (s, e) => { if (val_idx == idx) return; RecordUndoEvent("Value Change"); val_idx = idx; ExpireSolution(true); }, true, val_idx == idx);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer) { writer.SetInt32("AxisIdx", axis_idx); writer.SetInt32("ValIdx", val_idx); return base.Write(writer); }
        public override bool Read(GH_IO.Serialization.GH_IReader reader) { reader.TryGetInt32("AxisIdx", ref axis_idx); reader.TryGetInt32("ValIdx", ref val_idx); return base.Read(reader); }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo o = null; if (!DA.GetData(0, ref o) || o == null) return;
            IGH_GeometricGoo geo = CleanToSingleGeometricGoo(o); if (geo == null) return;

            // Math.Min keeps an index read from a file inside the array, so a stored 12 gives
            // -1.0.
            double val = values[Math.Min(val_idx, values.Length - 1)];
            // Example: axis_idx 1 with val -0.5 gives the vector (0, -0.5, 0).
            Vector3d v = new Vector3d(axis_idx == 0 ? val : 0, axis_idx == 1 ? val : 0, axis_idx == 2 ? val : 0);
            string t = axis_idx == 0 ? " in X" : axis_idx == 1 ? " in Y" : " in Z";
            Message = $"Move {val}{t}";

            Transform xform = Transform.Translation(v);
            geo = geo.Transform(xform);
            DA.SetData(0, geo);
        }

        private static IGH_GeometricGoo CleanToSingleGeometricGoo(IGH_Goo item)
        {
            // Duplicated so the translation below acts on a copy and not on the incoming goo
            // object.
            if (item is IGH_GeometricGoo direct) return (IGH_GeometricGoo)direct.Duplicate();
            // Other goo is unwrapped to its script value and converted; a null result ends the
            // solution with no output.
            return GH_Convert.ToGeometricGoo(item.ScriptVariable());
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Nudge;
        public override Guid ComponentGuid => new Guid("FF537007-5C33-48BF-A343-EBC179547E37");
    }
}
