/*
 * Returns bounding-box centre points for a list of geometry. In Union mode it gives one point for
 * all items together. In Individual mode it gives one point per item. The mode is a menu choice
 * saved with the document.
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
    public class Centre_Point : GH_Component
    {
        /// <summary>
        /// 0 is Union and 1 is Individual. The value also sizes the output array.
        /// </summary>
        private int setting;
        private readonly string[] labels = { "Union", "Individual" };
        public override Guid ComponentGuid => new Guid("878BB005-2154-4F1A-B70B-909A0DDBAB1C");
        public Centre_Point() : base("Centre Point", "C", "Get the centre of one or more objects", "Design", "Points") { }
        protected override string HelpDescription => "<html><body><h1>Centre Point Help</h1><p>Finds the center points of input geometry. The component can be toggled between two modes:\r\n<ul>\r\n<li><b>Union</b>: Returns a single center point for all objects combined.</li>\r\n<li><b>Individual</b>: Returns a separate center point for every object in the list.</li>\r\n</ul></p></body> </html>";
        
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.list);
            pManager[0].Optional = true;
        }
       
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Centers", "c", "The centre point of the geometry", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Re-selecting the current mode returns early, without undo or recompute.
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
            // An empty or missing input ends the solve with no output.
            if (!DA.GetDataList(0, g)) return;
            ID_Tools_Library.ID_Tools_Class.remove_nulls(g);
            GeometryBase[] geometries = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(g);
            int count = geometries.Length;
            // One slot in Union mode, otherwise one slot per non-null item.
            Point3d[] pts = new Point3d[setting == 0 ? 1 : count];
            if (setting == 0)
                pts[0] = ID_Tools_Library.ID_Tools_Class.bb_union(geometries).Center;
            else
            {
                // Each item's own box, with zero inflation, gives that item's centre, in input
                // order.
                BoundingBox[] bbs = ID_Tools_Library.ID_Tools_Class.bb_each(geometries, 0);
                for (int i = 0; i < count; i++)
                    pts[i] = bbs[i].Center;
            }
            // The message shows the active mode on the component.
            Message = "Union";
            if (setting == 1)
                Message = "Individual";              
            DA.SetDataList(0, pts);
        }
      
        protected override System.Drawing.Bitmap Icon => Resources.Centre_Point;
    }
}
