/*
 * Sorts one input geometry into an inside and an outside output by testing bounding boxes against
 * selection boxes built from a list of box sources. The right-click menu holds four settings:
 * containment mode, union or separate boxes, a 2D-only flag, and whole, face or edge selection.
 * Read and Write save these settings with the document. SolveInstance turns the box sources into
 * one or several boxes. It then tests the whole geometry, each Brep face or each Brep edge against
 * them. An item counts as inside as soon as any box accepts it. The indices of the inside items go
 * to the Pattern output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Box_Select : GH_Component
    {
        /// <summary>
        /// Index into labels: 1 selects strict containment, and any other value selects
        /// overlapping.
        /// </summary>
        private int setting;
        private bool union;
        private bool check_xy;
        /// <summary>
        /// Index into selection_type: 0 is whole geometry, 1 is faces, 2 is edges. SolveInstance
        /// falls back to 0 for input that is neither a Brep nor a Surface.
        /// </summary>
        private int sel;
        private readonly string[] labels = new string[] { "Overlapping", "Strictly Inside" };
        private readonly string[] selection_type = new string[] { "Geometry", "Faces", "Edges" };
        public override Guid ComponentGuid => new Guid("6ACADA51-35E5-460A-933E-61B2A0638F75");
        public Box_Select() : base("Box Select", "Select", "Use Bounding Boxes to select geometry", "Design", "Select") { }
        protected override string HelpDescription => "<html><body><h1>Box Select</h1><p>Use Bounding Boxes to select geometry</p><p><b>Key Features:</b></p><ul><li><b>Selection Types:</b> Filter results by whole geometry, faces, or edges.</li><li><b>Containment Modes:</b> Choose between 'Overlapping' and 'Strictly Inside'.</li><li><b>Box Behavior:</b> Treat all input boxes as a single Union area or as individual selection zones.</li><li><b>Advanced Options:</b> Use Inflate to expand the selection box size and a toggle for 2D-only checks in the X and Y dimensions.</li></ul></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "Main Geometry", GH_ParamAccess.item);
            pManager.AddGenericParameter("Boxes", "boxes", "The boxes or geometry used to seledt from the main geometry", GH_ParamAccess.list);
            pManager.AddNumberParameter("Inflate", "inflate", "Increase the size of the selection box in all dimensions", GH_ParamAccess.item, 0);
            // Every input is optional, so SolveInstance decides what to do when geometry or boxes
            // are missing instead of the component refusing to run.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry Inside", "geo_in", "The geometry inside the boxes", GH_ParamAccess.list);
            pManager.AddGenericParameter("Geometry Outside", "geo_out", "The geometry outside the boxes", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Pattern", "pattern", "The index values for all the included geometry", GH_ParamAccess.list);
            // Hides the preview of the outside output, so by default only the selected geometry is
            // drawn.
            pManager.HideParameter(1);
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                // Copies the loop variable, because one C# for-loop variable is shared across
                // iterations and every lambda would otherwise see labels.Length once the loop
                // ends.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s, e) =>
                {
                    // Clicking the already checked item leaves early, so it creates no undo record
                    // and no recompute.
                    if (setting == idx) return;
                    // The undo event is recorded before the field changes, so undo restores the
                    // previous choice.
                    RecordUndoEvent("Setting Change");
                    setting = idx;
                    ExpireSolution(true);
                }, true, setting == idx);
            }
            Menu_AppendSeparator(menu);
            // Unlike the radio-style items, the two toggles always flip, record undo and
            // recompute.
            Menu_AppendItem(menu, "Union - Treat boxes input as 1 object", (s, e) =>
            {
                RecordUndoEvent("Union Toggle");
                union = !union;
                ExpireSolution(true);
            }, true, union);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "2D only check X and Y", (s, e) =>
            {
                RecordUndoEvent("2D Check Toggle");
                check_xy = !check_xy;
                ExpireSolution(true);
            }, true, check_xy);
            Menu_AppendSeparator(menu);
            for (int i = 0; i < selection_type.Length; i++)
            {
                int idx = i;
                Menu_AppendItem(menu, selection_type[idx], (s, e) =>
                {
                    if (sel == idx) return;
                    RecordUndoEvent("Selection Change");
                    sel = idx;
                    ExpireSolution(true);
                }, true, sel == idx);
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones Read looks up.
            writer.SetInt32("s", setting);
            writer.SetBoolean("xy", check_xy);
            writer.SetInt32("sel", sel);
            writer.SetBoolean("u", union);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGet leaves the field unchanged when a key is absent, so a file saved without it
            // keeps the default 0 or false.
            reader.TryGetInt32("s", ref setting);
            reader.TryGetBoolean("xy", ref check_xy);
            reader.TryGetInt32("sel", ref sel);
            reader.TryGetBoolean("u", ref union);
            return base.Read(reader);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = "Box Select";
            bool strict = setting == 1;
            double inflate = 0;            
            object geo = null;
            // Without geometry the method returns before setting any output.
            if (!DA.GetData(0, ref geo)) return;
            GeometryBase geometry = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(new List<object> { geo })[0];
            List<object> boxes = new List<object>();
            // GetDataList returns false when nothing arrives on the Boxes input, and that is
            // treated as having no boxes.
            bool no_boxes = !DA.GetDataList(1, boxes);
            DA.GetData(2, ref inflate);
            
            // With no boxes nothing can be selected: the geometry goes to the outside output,
            // Pattern is empty and the inside output is left unset.
            if (no_boxes)
            {                
                DA.SetDataList(1, new List<GeometryBase> { geometry });
                DA.SetDataList(2, new List<int>());
                return;
            }
            ID_Tools_Library.ID_Tools_Class.remove_nulls(boxes);           
            GeometryBase[] id_geo = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(boxes);
            BoundingBox[] bbs = union ? new BoundingBox[] { ID_Tools_Library.ID_Tools_Class.bb_union(id_geo, inflate) } :
                                        ID_Tools_Library.ID_Tools_Class.bb_each(id_geo, inflate);
            // box_count is the number of selection boxes: one per source, or the single union box.
            int box_count = bbs.Length;          
            // Works on a copy, so the menu choice in sel survives when a non-Brep input forces
            // whole-geometry mode.
            int mode = sel;
            if (geometry is not Brep && geometry is not Surface) 
                mode = 0;
            string type = mode == 0 ? "Geometry Select" : (mode == 1 ? "Faces Select" : "Edges Select");
            Message = (strict ? "Strictly Inside" : "Overlapping") + "\n" + type;
            if (mode == 0)
            {                
                // Whole mode tests one box of the entire geometry against each selection box and
                // stops at the first hit. For example, with three boxes where the second accepts,
                // the loop ends at i = 1.
                BoundingBox whole = geometry.GetBoundingBox(true);
                bool t = false;
                for (int i = 0; i < box_count; i++)
                {
                    t = ID_Tools_Library.ID_Tools_Class.boxboxinside(bbs[i], whole, strict, true, true, !check_xy);
                    if (t) break;

                }
                if (t)
                    DA.SetDataList(0, new List<GeometryBase> { geometry });
                else
                    DA.SetDataList(1, new List<GeometryBase> { geometry });
                // The single input counts as index 0 in Pattern when it is selected.
                DA.SetDataList(2, t ? new List<int> { 0 } : new List<int>());
            }
            else if (mode == 1)
            {
                // Converts a Surface to a Brep so both input kinds share the face path. The cast
                // can only meet a Brep here, because mode 1 is reached only for a Brep or a
                // Surface.
                Brep bf = geometry is Surface srf ? srf.ToBrep() : (Brep)geometry;
                int face_count = bf.Faces.Count;
                BoundingBox[] face_boxes = new BoundingBox[face_count];
                for (int i = 0; i < face_count; i++)
                    face_boxes[i] = bf.DuplicateSubBrep(new int[] { i }).GetBoundingBox(true);
                // in_faces and out_faces are sized for the worst case and filled from the front;
                // n_in and n_out count the used slots, and the arrays are trimmed to them below.
                int[] in_faces = new int[face_count];
                int[] out_faces = new int[face_count];
                int n_in = 0, n_out = 0;
                for (int i = 0; i < face_count; i++)
                {
                    BoundingBox x = face_boxes[i];
                    bool t = false;
                    for (int j = 0; j < box_count; j++)
                    {
                        t = ID_Tools_Library.ID_Tools_Class.boxboxinside(bbs[j], x, strict, true, true, true);
                        // A face goes in on the first box that accepts it. Indices stay ascending
                        // because i increases. For example, with six faces where faces 1 and 4
                        // hit, in_faces is [1,4] and out_faces is [0,2,3,5].
                        if (t) { in_faces[n_in++] = i; break; }
                    }
                    if (!t)
                        out_faces[n_out++] = i;
                }
                // Trimming is needed because the unused slots hold 0, and DuplicateSubBrep would
                // otherwise receive face 0 again.
                System.Array.Resize(ref in_faces, n_in);
                System.Array.Resize(ref out_faces, n_out);
                // Each side is returned as one Brep assembled from its face indices, not as
                // separate faces.
                Brep[] init = new Brep[] { bf.DuplicateSubBrep(in_faces) };
                Brep[] outit = new Brep[] { bf.DuplicateSubBrep(out_faces) };
                DA.SetDataList(0, init);
                DA.SetDataList(1, outit);
                DA.SetDataList(2, in_faces);
            }
            else
            {
                // Edge mode tests each edge curve's own box. A Surface is converted to a Brep
                // first, as in face mode.
                Curve[] c = (geometry is Surface esrf ? esrf.ToBrep() : (Brep)geometry).DuplicateEdgeCurves();
                int cs = c.Length;              
                int[] index = new int[cs];
                Curve[] in_edges = new Curve[cs];
                Curve[] out_edges = new Curve[cs];
                int n_in = 0, n_out = 0;
                for (int i = 0; i < cs; i++)
                {
                    BoundingBox tb = c[i].GetBoundingBox(true);
                    bool t = false;
                    for (int j = 0; j < box_count; j++)
                    {
                        t = ID_Tools_Library.ID_Tools_Class.boxboxinside(bbs[j], tb, strict, true, true, !check_xy);
                        if (t)
                        {
                            // index keeps each inside edge's position in c, in step with in_edges.
                            index[n_in] = i;
                            in_edges[n_in++] = c[i];
                            break;
                        }
                    }
                    if (!t)
                        out_edges[n_out++] = c[i];
                }
                Array.Resize(ref index, n_in);
                // Exact-size copies drop the empty trailing slots of the worst-case arrays before
                // output.
                Curve[] inside = new Curve[n_in];
                Curve[] outside = new Curve[n_out];
                for (int i = 0; i < n_in; i++)
                    inside[i] = in_edges[i];
                for (int i = 0; i < n_out; i++)
                    outside[i] = out_edges[i];
                DA.SetDataList(0, inside);
                DA.SetDataList(1, outside);
                DA.SetDataList(2, index);
            }
        }
        protected override System.Drawing.Bitmap Icon => ID_Tools.Properties.Resources.Box_Select;        
    }
}
