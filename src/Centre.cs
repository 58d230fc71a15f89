/*
 * Moves geometry so that a chosen key point of its bounding box lands on the world origin. It also
 * outputs the translation vectors it used. The Location input picks one of 27 points on a 3×3×3
 * grid of min, middle and max per axis. In Union mode, one box around all items gives a single
 * shared move. In Individual mode, each item is moved by its own box. The mode is a menu choice
 * saved with the document through Read and Write.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ID_Tools.Properties;
using ID_Tools_Library;

namespace ID_Tools
{
    public class Centre : GH_Component
    {
        /// <summary>
        /// 0 is Union and 1 is Individual. The value also sets how many move vectors are output.
        /// </summary>
        private int setting;
        private readonly string[] labels = { "Union", "Individual" };
        public override Guid ComponentGuid => new Guid("F3EA37FE-8E19-4880-93C8-5E0AE5ED4D21");
        public Centre() : base("Centre", "Cent", "Finds the centre of geometry", "Design", "Transform") { }
        protected override string HelpDescription => $"<html><body><h1>Centre Help</h1><p>Finds the centre of geometry based on bounding boxes.<br><br>• <b>Union:</b> Get the centre of all items together as one group.<br>• <b>Individual:</b> Get the centres of each item independently.</p></body></html>";
        
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.list);
            // The default of 13 is the middle of the 27-point grid, so it moves the box centre to
            // the origin.
            pManager.AddIntegerParameter("Location", "loc", "0-26 which gets other key points on the boundingbox of the geometry", GH_ParamAccess.item,13);
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "geos", "The updated geometry", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moves", "moves", "The translation vectors used to move the geometry", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Re-selecting the current mode does nothing, so no undo entry or recompute is
                    // created.
                    if (setting == idx) return;
                    RecordUndoEvent("Toggle Union Individual");
                    setting = idx;
                    ExpireSolution(true);
                }, true, setting == idx);
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("s", setting);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetInt32("s", ref setting);
            return base.Read(reader);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> g = new List<object>();
            int loc = 13;
            if (!DA.GetDataList(0, g)) return;
            DA.GetData(1, ref loc);
            ID_Tools_Library.ID_Tools_Class.remove_nulls(g);
            GeometryBase[] geometries = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(g);
            int count = geometries.Length;
            // One shared vector in Union mode, otherwise one vector per item in input order.
            Vector3d[] moves = new Vector3d[setting == 0 ? 1 : count];
            // Wraps any integer into 0–26, including negatives: -1 becomes 26 and 30 becomes 3.
            loc = ((loc % 27) + 27) % 27;
            // Reads loc as three base-3 digits, loc = x + 3y + 9z, where each digit picks min (0),
            // middle (1) or max (2). For example, 13 gives 1,1,1 (all middles), 0 gives the min
            // corner, and 5 gives x max, y middle, z min.
            int sel_x = loc % 3;
            int sel_y = (loc / 3) % 3;
            int sel_z = loc / 9;
            if (setting == 0)
            {
                BoundingBox bb = ID_Tools_Library.ID_Tools_Class.bb_union(geometries);
                // Each array holds min, midpoint and max along one axis, indexed by the decoded
                // digit.
                double[] xs = { bb.Min.X, ((bb.Max.X - bb.Min.X) * 0.5) + bb.Min.X, bb.Max.X };
                double[] ys = { bb.Min.Y, ((bb.Max.Y - bb.Min.Y) * 0.5) + bb.Min.Y, bb.Max.Y };
                double[] zs = { bb.Min.Z, ((bb.Max.Z - bb.Min.Z) * 0.5) + bb.Min.Z, bb.Max.Z };
                // Negating the chosen point gives the translation that carries that point to the
                // origin.
                Vector3d move = new Vector3d(-xs[sel_x], -ys[sel_y], -zs[sel_z]);
                Transform xf = Transform.Translation(move);
                // All items get the same translation, so their positions relative to each other
                // are kept.
                for (int i = 0; i < count; i++)
                    geometries[i].Transform(xf);
                moves[0] = move;
            }
            else
            {
                // Each item uses its own box, so every item's chosen point lands on the origin on
                // its own.
                BoundingBox[] bbs = ID_Tools_Library.ID_Tools_Class.bb_each(geometries, 0);
                for(int i = 0; i < count; i++)
                {
                    double[] xs = { bbs[i].Min.X, ((bbs[i].Max.X - bbs[i].Min.X) * 0.5) + bbs[i].Min.X, bbs[i].Max.X };
                    double[] ys = { bbs[i].Min.Y, ((bbs[i].Max.Y - bbs[i].Min.Y) * 0.5) + bbs[i].Min.Y, bbs[i].Max.Y };
                    double[] zs = { bbs[i].Min.Z, ((bbs[i].Max.Z - bbs[i].Min.Z) * 0.5) + bbs[i].Min.Z, bbs[i].Max.Z };
                    Vector3d move = new Vector3d(-xs[sel_x], -ys[sel_y], -zs[sel_z]);
                    Transform xf = Transform.Translation(move);
                    geometries[i].Transform(xf);
                    moves[i] = move;
                }
            }
            Message = "Union";
            if (setting == 1)
                Message = "Individual";
            DA.SetDataList(0, geometries);
            DA.SetDataList(1, moves);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Centre;
    }
}
