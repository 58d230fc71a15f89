/*
 * Spreads geometry across a reference box as a Grasshopper component. SolveInstance copies the
 * input items and measures one bounding box per item, or one per branch when several branches come
 * in. It shrinks the reference box by the insets, then for each enabled axis orders the boxes and
 * steps a cursor along that axis to build one translation per box. The mode, order and align
 * fields are set from the context menu, saved by Write and Read, and read on every solve. The
 * edges of the reference box are kept in a field so DrawViewportWires can draw them after the
 * solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using WinForms = System.Windows.Forms;

namespace ID_Tools
{
    public class Distribute : GH_Component
    {
        /// <summary>
        /// Indexed by centre, so the order here fixes the mode numbers 0 to 3 used by the menu, the
        /// solve and the Message text.
        /// </summary>
        private readonly string[] labels = new string[]{"Even Gaps","From Left (Min)","From Centres","From Right (Max)"};
        /// <summary>
        /// Distribution mode index, changed only from the context menu and persisted; SolveInstance
        /// reduces it modulo 4 before use.
        /// </summary>
        private int centre;
        /// <summary>
        /// When false, every axis pass sorts items by position; when true, the input order is kept.
        /// </summary>
        private bool order;
        /// <summary>
        /// Requested alignment to the reference box; SolveInstance applies it only when refs were
        /// supplied.
        /// </summary>
        private bool align;
        /// <summary>
        /// Twelve edges of the inset reference box for the viewport preview, reset at the start of
        /// every solve.
        /// </summary>
        private Line[] lines = new Line[12];

        public Distribute() : base("Distribute","Distribute","Distribute the geometry with even gaps","Design","Transform")
        {
        }
        protected override string HelpDescription
        {
            get
            {
                return "<html><body>" +
                       "<h1>Distribute Help</h1>" +
                       "<p>Distributes geometry across a bounding box with uniform gaps or specific alignment points.</p>" +
                       "<ul>" +
                       "<li><b>Geometry:</b> The objects to be distributed.</li>" +
                       "<li><b>Reference Geo:</b> The boundary for distribution (optional). If empty, the bounding box of the input geometry is used.</li>" +
                       "<li><b>X, Y, Z:</b> Use <i>True/False</i> to force the geometry to match the reference size in that dimension, or a <i>Number</i> to set a specific gap distance between objects.</li>" +
                       "<li><b>Insets:</b> The amount to offset the distribution from the edges of the bounding box.</li>" +
                       "</ul>" +
                       "<p><b>Distribution Modes (Centre):</b></p>" +
                       "<ul>" +
                       "<li>0 - Even Gaps</li>" +
                       "<li>1 - From Left (Min)</li>" +
                       "<li>2 - From Centres</li>" +
                       "<li>3 - From Right (Max)</li>" +
                       "</ul>" +
                       "<p>The <b>Order</b> toggle sorts items by position, and the <b>Align</b> toggle snaps the final group to the reference boundary.</p>" +
                       "</body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access: a single branch means its items are distributed one by one, and several
            // branches mean each branch moves as one group.
            pManager.AddGenericParameter("Geometry","geos","The main geometry",GH_ParamAccess.tree);
            pManager.AddGenericParameter("Reference Geo","refs","The geometry to use as a reference",GH_ParamAccess.list);
            // Read by parse_axis_input: a number becomes the gap for this axis, a boolean switches
            // the axis on or off, and no input leaves the axis untouched.
            pManager.AddGenericParameter("X","x","0, 1 or 2 sets the position to left, centre or right, can also be true/false",GH_ParamAccess.item);
            pManager.AddGenericParameter("Y","y","0, 1 or 2 sets the position to front, centre or back, can also be true/false",GH_ParamAccess.item);
            pManager.AddGenericParameter("Z","z","0, 1 or 2 sets the position to bottom, centre or top, can also be true/false",GH_ParamAccess.item);
            // Up to three values for X, Y and Z; missing ones are filled in SolveInstance.
            pManager.AddNumberParameter("Insets","insets","The ammount to inset from the edge",GH_ParamAccess.list);
            // Every input is optional, so SolveInstance has to cope with each one being absent.
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].Optional = true; }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry","geo","The updated geometry",GH_ParamAccess.tree);
            pManager.AddVectorParameter("Moves","moves","The translation vectors used to move the geometry",GH_ParamAccess.list);
            pManager.AddTextParameter("Notes","notes","A description of how to use this tool",GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(WinForms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < labels.Length; i++)
            {
                // The for-loop variable is shared by all iterations, so each handler captures its
                // own copy to remember which mode it sets.
                int idx = i;
                Menu_AppendItem(menu, labels[idx], (s,e) => {
                    // Picking the mode already active does nothing, so no empty undo record is
                    // made.
                    if (centre == idx) return;
                    RecordUndoEvent("Centre Type");
                    centre = idx;
                    ExpireSolution(true);
                }, true, centre == idx);
            }
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "order", (s, e) => { RecordUndoEvent("order Toggle"); order = !order; ExpireSolution(true); }, true, order);
            Menu_AppendItem(menu, "align", (s, e) => { RecordUndoEvent("align Toggle"); align = !align; ExpireSolution(true); }, true, align);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones Read looks up.
            writer.SetInt32("centre",centre);
            writer.SetBoolean("order",order);
            writer.SetBoolean("align",align);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGet leaves the field unchanged when a key is missing, so files without these keys
            // keep the defaults of mode 0 and both toggles off.
            reader.TryGetInt32("centre",ref centre);
            reader.TryGetBoolean("order",ref order);
            reader.TryGetBoolean("align",ref align);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = "";
            lines = new Line[12];
            // Without the geometry tree all outputs stay empty.
            if (!DA.GetDataTree(0,out GH_Structure<IGH_Goo> geotree))
            {
                return;
            }
            var refs = new List<IGH_Goo>();
            bool no_refs = !DA.GetDataList(1,refs);
            // Align is skipped without a reference, for this solve only; the saved toggle is kept.
            bool aligned = align && !no_refs;

            object gap_x = null;
            object gap_y = null;
            object gap_z = null;
            bool no_x = !DA.GetData(2,ref gap_x);
            bool no_y = !DA.GetData(3,ref gap_y);
            bool no_z = !DA.GetData(4,ref gap_z);
            var insets = new List<double>();
            if (!DA.GetDataList(5,insets)) { insets = null; }

            // Keeps a value read from a file inside the four modes so labels[centre] below cannot
            // go out of range.
            centre %= 4;
            int type = centre;
            bool even_gaps = (type == 0);
            bool from_left = (type == 1);
            bool from_centres = (type == 2);
            bool from_right = (type == 3);

            int geo_count = geotree.Branches.Count;
            bool has_groups = (geo_count > 1);

            var transform = Transform.Identity;
            var geos = new GH_Structure<IGH_GeometricGoo>();
            for (int b = 0; b<geo_count; b++) {
                var path = geotree.Paths[b];
                var br = geotree.Branches[b];
                for (int s = br.Count, i = 0; i < s; i++) {
                    if (br[i] is IGH_GeometricGoo goo) {
                        // Duplicates are moved later, so the upstream objects are not changed.
                        // Items that are not geometry are dropped, but their branch path is kept.
                        geos.Append(goo.DuplicateGeometry(), path);
                    }
                }
            }
            if (geos.IsEmpty) { return; }
            // gcount is the number of boxes: one per branch in group mode, otherwise one per item
            // of the first branch.
            int gcount = has_groups ? geos.Branches.Count : geos.Branches[0].Count;
            var boxes = new BoundingBox[gcount];
            if (has_groups) {
                for (int i = 0;i<gcount;i++) {
                    var group = geos.Branches[i];
                    int n = group.Count;
                    var box = BoundingBox.Empty;
                    for (int j = 0; j < n; j++) {
                        box.Union(group[j].GetBoundingBox(transform));
                    }
                    boxes[i] = box;
                }
            }
            else {
                var branch = geos.Branches[0];
                for (int i = 0; i < gcount; i++) {
                    boxes[i] = branch[i].GetBoundingBox(transform);
                }
            }
            // Pads the insets to three values: none gives 0,0,0; one value a gives a,a,a; a and b
            // give a,b,0. With more than three values, only the first three are used.
            if (insets == null || insets.Count == 0) {
                insets = new List<double>(){0,0,0};
            }
            else if (insets.Count == 1) {
                insets.AddRange(new double[]{insets[0],insets[0]});
            }
            else if (insets.Count == 2) {
                insets.Add(0);
            }
            var geo_box = BoundingBox.Empty;
            for (int i = 0; i < gcount; i++) {
                geo_box.Union(boxes[i]);
            }
            var ref_box = BoundingBox.Empty;
            if (no_refs) {
                ref_box = geo_box;
            }
            else {
                for (int s = refs.Count, i = 0; i < s; i++) {
                    if (refs[i] is IGH_GeometricGoo goo) {
                        ref_box.Union(goo.GetBoundingBox(transform));
                    }
                }
            }
            // Negative inflation moves every face inward, so an inset of 5 narrows a 100-wide box
            // to 90 on that axis.
            ref_box.Inflate(-insets[0],-insets[1],-insets[2]);

            double ref_x = ref_box.Max.X - ref_box.Min.X;
            double ref_y = ref_box.Max.Y - ref_box.Min.Y;
            double ref_z = ref_box.Max.Z - ref_box.Min.Z;
            // GetEdges can return null for an invalid box; the fallback keeps twelve entries for
            // the preview loop.
            lines = ref_box.GetEdges() ?? new Line[12];
            var obj_lx = new double[gcount];
            var obj_ly = new double[gcount];
            var obj_lz = new double[gcount];
            for (int i = 0; i < gcount; i++) {
                obj_lx[i] = boxes[i].Max.X - boxes[i].Min.X;
                obj_ly[i] = boxes[i].Max.Y - boxes[i].Min.Y;
                obj_lz[i] = boxes[i].Max.Z - boxes[i].Min.Z;
            }
            // Only Even Gaps subtracts the item sizes. In the other modes the totals stay 0, so
            // the gap becomes the pitch between key points: a 100-wide reference with three items
            // gives 50.
            var total_lx = 0d; var total_ly = 0d; var total_lz = 0d;
            if (even_gaps)
            {
                for (int i = 0; i < gcount; i++)
                {
                    total_lx += obj_lx[i];
                    total_ly += obj_ly[i];
                    total_lz += obj_lz[i];
                }
            }
            // In Even Gaps mode, a 100-wide reference holding widths 10, 20 and 10 gives (100 -
            // 40) / 2 = 30 between neighbours. A single item gets no gap.
            var gap_space_x = gcount > 1 ? (ref_x - total_lx) / (gcount - 1) : 0;
            var gap_space_y = gcount > 1 ? (ref_y - total_ly) / (gcount - 1) : 0;
            var gap_space_z = gcount > 1 ? (ref_z - total_lz) / (gcount - 1) : 0;
            // A numeric axis input clears these flags, so its gap is used as given and not
            // shortened below.
            bool match_x = true, match_y = true, match_z = true;
            parse_axis_input(gap_x, ref gap_space_x, ref match_x, ref no_x);
            parse_axis_input(gap_y, ref gap_space_y, ref match_y, ref no_y);
            parse_axis_input(gap_z, ref gap_space_z, ref match_z, ref no_z);


            // idx is a permutation of the box indices that each axis pass re-sorts, and
            // sortkeys[i] always belongs to idx[i].
            var sortkeys = new double[gcount]; var idx = new int[gcount];
            for (int i = 0; i < gcount; i++) { idx[i] = i; }
            var offsets = new Vector3d[gcount];
            for (int i = 0; i < gcount; i++) { offsets[i] = Vector3d.Zero; }
            if (!no_x) // X
            {
                for (int i = 0; i < gcount; i++)
                {
                    int sort_index = idx[i];
                    // The key point is the box minimum for Even Gaps and From Left, the centre for
                    // From Centres, and the maximum for From Right.
                    if (even_gaps || from_left) { sortkeys[i] = boxes[sort_index].Min.X; }
                    else if (from_centres) { sortkeys[i] = boxes[sort_index].Center.X; }
                    else { sortkeys[i] = boxes[sort_index].Max.X; }
                }
                // Array.Sort reorders idx together with the keys, so the smallest key comes first.
                if (!order) { Array.Sort(sortkeys,idx); }

                // The cursor starts at the minimum of the combined input box, not the reference
                // box; the later moves shift the whole set into place.
                var pos_x = geo_box.Min.X;
                // This shortens the pitch so the outer extents, not just the key points, span the
                // reference. From Left example: a 100 span with three items and a last width of 10
                // gives 50 - 5 = 45, so the minimums fall at 0, 45 and 90 and the last maximum at
                // 100.
                if (match_x && gcount > 1)
                {
                    double first = obj_lx[idx[0]];
                    double last = obj_lx[idx[gcount - 1]];
                    if (from_left) { gap_space_x -= last / (gcount - 1); }
                    else if (from_right) { gap_space_x -= first / (gcount - 1); }
                    else if (from_centres) {
                        gap_space_x -= (first + last) * 0.5 / (gcount - 1);
                    }                    
                }
                for (int i = 0; i < gcount; i++)
                {
                    int index = idx[i];
                    // This offset moves the item's key point onto the cursor.
                    offsets[index].X = pos_x - sortkeys[i];
                    // In Even Gaps mode the cursor skips past the item's own width, so each
                    // minimum lands one gap beyond the previous maximum: 0, 40 and 90 in the 10,
                    // 20, 10 example.
                    if (even_gaps) { pos_x += obj_lx[index] + gap_space_x; }
                    else { pos_x += gap_space_x; }
                }
            }

            // Keys are read through the idx order left by the X pass, which keeps each sortkeys
            // entry paired with its idx entry before the Y sort.
            if (!no_y) // Y
            {
                for (int i = 0; i < gcount; i++)
                {
                    int index = idx[i];
                    if (even_gaps || from_left) { sortkeys[i] = boxes[index].Min.Y; }
                    else if (from_centres) { sortkeys[i] = boxes[index].Center.Y; }
                    else { sortkeys[i] = boxes[index].Max.Y; }
                }
                if (!order) { Array.Sort(sortkeys,idx); }
                var pos_y = geo_box.Min.Y;
                if (match_y && gcount > 1)
                {
                    double first = obj_ly[idx[0]];
                    double last = obj_ly[idx[gcount - 1]];
                    if (from_left) { gap_space_y -= last / (gcount - 1); }
                    else if (from_right) { gap_space_y -= first / (gcount - 1); }
                    else if (from_centres) {
                        gap_space_y -= (first + last) * 0.5 / (gcount - 1);
                    }
                }
                for (int i = 0; i < gcount; i++)
                {
                    int index = idx[i];
                    offsets[index].Y = pos_y - sortkeys[i];
                    if (even_gaps) { pos_y += obj_ly[index] + gap_space_y; }
                    else { pos_y += gap_space_y; }
                }
            }

            if (!no_z) // Z
            {
                for (int i = 0; i < gcount; i++)
                {
                    int index = idx[i];
                    if (even_gaps || from_left) { sortkeys[i] = boxes[index].Min.Z; }
                    else if (from_centres) { sortkeys[i] = boxes[index].Center.Z; }
                    else { sortkeys[i] = boxes[index].Max.Z; }
                }
                if (!order) { Array.Sort(sortkeys,idx); }
                var pos_z = geo_box.Min.Z;
                if (match_z && gcount > 1)
                {
                    double first = obj_lz[idx[0]];
                    double last = obj_lz[idx[gcount - 1]];
                    if (from_left) { gap_space_z -= last / (gcount - 1); }
                    else if (from_right) { gap_space_z -= first / (gcount - 1); }
                    else if (from_centres) {
                        gap_space_z -= (first + last) * 0.5 / (gcount - 1);
                    }
                }
                for (int i = 0; i < gcount; i++)
                {
                    int index = idx[i];
                    offsets[index].Z = pos_z - sortkeys[i];
                    if (even_gaps) { pos_z += obj_lz[index] + gap_space_z; }
                    else { pos_z += gap_space_z; }
                }
            }

            // Pure translations move the boxes exactly, so their union is the exact extent of the
            // spaced layout.
            for (int i = 0; i < gcount; i++) {
                boxes[i].Transform(Transform.Translation(offsets[i]));
            }
            var final_box = BoundingBox.Empty;
            for (int i = 0; i < gcount; i++) {
                final_box.Union(boxes[i]);
            }
            // Puts the spaced layout back at the min, max or centre of the original input box. In
            // Even Gaps mode the move stays zero.
            var move = Vector3d.Zero;
            if(from_left) { move = geo_box.Min - final_box.Min; }
            else if(from_right) { move = geo_box.Max - final_box.Max; }
            else if(from_centres) { move = geo_box.Center - final_box.Center; }
            for (int i = 0; i < gcount; i++) { offsets[i] += move; }
            final_box.Transform(Transform.Translation(move));
            // For each enabled axis, replaces that component of move with the distance from the
            // layout to the inset reference box: min to min, max to max, or centre to centre for
            // Even Gaps and From Centres.
            if (aligned)
            {
                // align all points to the reference
                if (!no_x)
                {
                    if (from_left) { move.X = ref_box.Min.X - final_box.Min.X; }
                    else if (from_right) { move.X = ref_box.Max.X - final_box.Max.X; }
                    else { move.X = ref_box.Center.X - final_box.Center.X; }
                }
                if (!no_y)
                {
                    if (from_left) { move.Y = ref_box.Min.Y - final_box.Min.Y; }
                    else if (from_right) { move.Y = ref_box.Max.Y - final_box.Max.Y; }
                    else { move.Y = ref_box.Center.Y - final_box.Center.Y; }
                }
                if (!no_z)
                {
                    if (from_left) { move.Z = ref_box.Min.Z - final_box.Min.Z; }
                    else if (from_right) { move.Z = ref_box.Max.Z - final_box.Max.Z; }
                    else { move.Z = ref_box.Center.Z - final_box.Center.Z; }
                }
                for (int i = 0; i < gcount; i++) {
                    offsets[i] += move;
                }
            }
            // offsets[i] belongs to box i, which is branch i in group mode or item i of the single
            // branch in item mode.
            if (has_groups)
            {
                int n = geos.Branches.Count;
                for (int i = 0; i < n; i++) {
                    var xform = Transform.Translation(offsets[i]);
                    var group = geos.Branches[i];
                    int m = group.Count;
                    for (int j = 0; j < m; j++) {
                        group[j]?.Transform(xform);
                    }
                }
            }
            else
            {
                var group = geos.Branches[0];
                for (int i = 0; i < gcount; i++)
                {
                    var xform = Transform.Translation(offsets[i]);
                    group[i]?.Transform(xform);
                }
            }
            DA.SetDataTree(0,geos);
            // The Moves output lists one vector per box, in the same index order as the boxes.
            DA.SetDataList(1,offsets);
            string mode = labels[centre];
            if (order) { mode += "\nOrdered"; }
            if (aligned) { mode += "\nAligned"; }
            // TrimEnd removes any trailing whitespace left after the mode label and the
            // newline-separated flags.
            Message = mode.TrimEnd();

// Returned on the Notes output each solve as usage text.
var extra = @"'geos' takes a list or a datatree
            If a list is input (datatree with one branch), the items are treated individually
            If more than one branch is input, the branches are treated as groups
        
            'refs' takes one or more geometries to form the reference bounding box
            No 'refs' uses the bounding box of the geos to distribute to
        
            If a bool is input into X/Y/Z, then it will make the geos match the size of the refs for that dimension
            If a double is input into X/Y/Z, then the gaps between geos will be whatever that value is
        
            'centre' controls how it is distributed:
            0 - Even Gaps
            1 - From Left - using the Min point of each geo
            2 - From Centres
            3 - From Right - using the Max point of each geo
        
            'align' will make the geos align to the 'refs', but only in the axis that have an input
            If you want to make the shape align to an axis but do not want to change its size, input a false bool
        
            'union' if true, will align all the 'geos' items as a single object
            if false, will align each of the 'geos' individually";
            DA.SetData(2,extra);
        }

        /// <summary>
        /// Writes only what the input sets. Values of any other type, including null, leave the
        /// gap, match and no_val arguments as the caller had them, so an axis with no input stays
        /// disabled.
        /// </summary>
        private void parse_axis_input(object input, ref double gap, ref bool match, ref bool no_val)
        {
            switch (input) {
                case double d: gap = d; match = false; break;
                case int i: gap = i; match = false; break;
                // A boolean true enables the axis with the computed gap, and false disables it.
                case bool b: no_val = !b; break;
                case GH_Number ghn: gap = ghn.Value; match = false; break;
                case GH_Integer ghi: gap = ghi.Value; match = false; break;
                case GH_Boolean ghb: no_val = !ghb.Value; break;
            }
        }

        /// <summary>
        /// Draws the twelve reference edges in white. Before a solve builds them, or after an early
        /// return, these are default lines sitting at the origin.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            var col = Color.White;
            for (int i = 0; i < 12; i++) {
                args.Display.DrawLine(lines[i],col);
            }
        }
        protected override Bitmap Icon => ID_Tools.Properties.Resources.Distribute;
        /// <summary>
        /// Grasshopper uses this ID to find the component in saved files, so it has to stay the
        /// same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("996F3CF8-D072-411C-9D3A-4E5A187998D9");
    }
}
