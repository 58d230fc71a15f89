/*
 * Picks the single largest or smallest item from a list of geometry by one of four size measures
 * and passes the rest through in their original order. The measure and the biggest-or-smallest
 * choice are two integer fields that are set from the context menu and saved in the document by
 * Write and Read. Changing either one through the menu re-runs the solution. SolveInstance scores
 * each item once, keeps the index of the best score and splits the list at that index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using System.Linq;
using Grasshopper;

namespace ID_Tools
{
    public class Size_Select : GH_Component
    {
        /// <summary>
        /// This is the index into labels, and it is saved under key "s".
        /// </summary>
        int size; // 0 = biggest, 1 = smallest

        // 0 = bounding box volume, 1 = XY bounding box area, 2 = actual volume, 3 = actual area
        int measurement;

        /// <summary>
        /// The position of each entry in these arrays is the value stored in size or measurement.
        /// </summary>
        readonly string[] labels = { "Biggest", "Smallest" };
        readonly string[] tags = { "Box Volume (Fast)", "XY Area (Fast)", "Actual Volume", "Actual Area" };

        public Size_Select()
          : base("Size Select", "Size",
              "Select geometry based on it's size",
              "Design", "Select")
        {
        }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Size Select Help</h1><p>Identifies and extracts either the <b>largest</b> or <b>smallest</b> geometry from a list based on chosen measurement criteria (such as Volume, Area, or Bounding Box size).</p><p>The selected item is sent to the 'Piece' output, while all remaining objects are grouped in the 'Others' output.</p></body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.list);

            // With the input optional, an unconnected wire simply ends SolveInstance with no
            // outputs.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Piece", "piece", "Selected geometry", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Others", "others", "Non-selcted geometry", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            for (int i = 0; i < tags.Length; i++)
            {
                // The loop index is copied so each menu handler keeps its own value rather than
                // the loop's final one.
                int idx = i;
                Menu_AppendItem(menu, tags[idx], (s, e) =>
                {
                    // Clicking the entry that is already checked does nothing; any other entry
                    // stores its index and re-solves.
                    if (measurement != idx) { measurement = idx; ExpireSolution(true); }
                }, enabled: true, checkState: measurement == idx);
            }

            Menu_AppendSeparator(menu);

            for (int i = 0; i < labels.Length; i++)
            {
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    if (size != idx) { size = idx; ExpireSolution(true); }
                }, enabled: true, checkState: size == idx);
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("s", size);
            writer.SetInt32("m", measurement);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetInt32 leaves a field unchanged when its key is absent, so files without these
            // keys open with Biggest and Box Volume, both 0.
            reader.TryGetInt32("s", ref size);
            reader.TryGetInt32("m", ref measurement);
            return base.Read(reader);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The message is set first so that it still shows when the solve ends early on empty
            // input.
            Message = "Size Select";

            List<GeometryBase> input = new List<GeometryBase>();
            if (!DA.GetDataList(0, input)) { return; }
            // Null items are no geometry to measure; a list of only nulls ends the solution.
            input.RemoveAll(g => g == null);
            if (input.Count == 0) { return; }

            // biggest flips the comparison below.
            bool biggest = size == 0;
            Message = biggest ? "Select Biggest" : "Select Smallest";

            // record starts at the opposite extreme so the first scored item replaces it.
            double record = biggest ? double.MinValue : double.MaxValue;
            int selected = 0;

            for (int i = 0, l = input.Count; i < l; i++)
            {
                double val = double.MinValue;
                if (measurement == 0) // box vol
                {
                    BoundingBox box = input[i].GetBoundingBox(true);
                    // Inflating by 0.01 on every side gives flat or linear items a volume above
                    // zero. A flat 10 by 10 curve becomes 10.02 by 10.02 by 0.02, about 2.008.
                    box.Inflate(0.01);
                    val = box.Volume;
                }
                else if (measurement == 1) // box area
                {
                    BoundingBox box = input[i].GetBoundingBox(true);
                    // Only the X and Y extents count, so height is ignored.
                    val = (box.Max.X - box.Min.X) * (box.Max.Y - box.Min.Y);

                }
                else if (measurement == 2) // actual volume
                {
                    // Only an object whose type is exactly Brep gets a true volume. Any other type
                    // falls back to its bounding-box volume without the inflation used above, so
                    // flat items score 0.
                    if (input[i].GetType() == typeof(Brep))
                    {
                        val = ((Brep)input[i]).GetVolume(0.001, 0.001);
                    }
                    else
                    {
                        val = input[i].GetBoundingBox(true).Volume;
                    }
                }
                else // actual area
                {
                    // As with volume, only exact Breps get a real area; others use the XY box
                    // area.
                    if (input[i].GetType() == typeof(Brep))
                    {
                        val = ((Brep)input[i]).GetArea(0.001, 0.001);
                    }
                    else
                    {
                        BoundingBox box = input[i].GetBoundingBox(true);
                        val = (box.Max.X - box.Min.X) * (box.Max.Y - box.Min.Y);
                    }
                }

                // For biggest this accepts only strictly larger values, so ties keep the earlier
                // item. For smallest the XOR turns the test into val <= record, so ties take the
                // later item. Scores 4, 2, 2 give index 0 for biggest and index 2 for smallest.
                if ((val > record) ^ !biggest)
                {
                    record = val;
                    selected = i;
                }
            }

            // The chosen item goes to Piece and is then removed, so Others keeps the remaining
            // items in their input order.
            DA.SetData(0, input[selected]);
            input.RemoveAt(selected);
            DA.SetDataList(1, input);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Size_Select;
        public override Guid ComponentGuid => new Guid("B9B12D3A-9012-4A6B-91E1-C3562206ECBB");
    }
}
