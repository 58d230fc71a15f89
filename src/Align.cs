/*
 * Moves geometry so that its bounding box meets a reference box at the minimum, centre or maximum
 * on each of the X, Y and Z axes. The reference box is built from the reference inputs. When no
 * reference data arrives, it is the origin point if the Centre toggle is on, or else the combined
 * box of the geometry. Insets can shrink it. With the Union toggle, one vector moves every item as
 * a group; otherwise each item gets its own vector. Write and Read keep both toggles across saves,
 * and DrawViewportWires draws the reference box edges kept in a field by each solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Align : GH_Component
    {
        // to add to the menu and store state:
        private bool union;

        /// <summary>
        /// When set and no reference data arrives, the reference box collapses to the origin point;
        /// it also adds "Centred" to the component message.
        /// </summary>
        private bool centre;
        /// <summary>
        /// Edges of the latest reference box for the viewport preview; there are twelve slots
        /// because DrawViewportWires reads indices 0 to 11.
        /// </summary>
        private Line[] lines = new Line[12];

        public Align()
            : base("Align", "Align",
                "Align the geometry in the X, Y or Z dimensions",
                "Design", "Transform")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Align Help</h1><p>Arranges multiple geometries into a target area defined by reference geometry, a center point, or their own combined boundaries. You can choose to align the objects as a single group or individually while adjusting the layout size with insets and specific X, Y, Z positions.</p></body> </html>";

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "Main Geometry", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reference", "refs", "The geometry to use as a reference", GH_ParamAccess.list);

            pManager.AddIntegerParameter("X", "x", "0, 1 or 2 sets the position to left, centre or right", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Y", "y", "0, 1 or 2 sets the position to front, centre or back", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Z", "z", "0, 1 or 2 sets the position to bottom, centre or top", GH_ParamAccess.item);

            pManager.AddNumberParameter("Inset", "inset", "Description", GH_ParamAccess.list);

            // Every input may stay unconnected; SolveInstance tells an unset axis from a set one
            // by the return value of GetData.
            for (var i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output order matters: SolveInstance writes geometry to index 0, moves to 1 and notes
            // to 2.
            pManager.AddGeometryParameter("Geometry", "geos", "The updated geometry", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moves", "moves", "The translation vectors used to move the geometry", GH_ParamAccess.list);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(
            ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each toggle records an undo step before flipping its flag, then expires the solution
            // so the new mode is applied at once; the last argument shows the current state as a
            // check mark.
            Menu_AppendItem(menu, "Union", (s, e) => {
                RecordUndoEvent("Union Toggle");
                union = !union;
                ExpireSolution(true);
            }, true, union);

            Menu_AppendItem(menu, "Centre", (s, e) => {
                RecordUndoEvent("Centre Toggle");
                centre = !centre;
                ExpireSolution(true);
            }, true, centre);
        }

        public override bool Write(GH_IWriter writer)
        {
            // These keys must match the ones Read looks up.
            writer.SetBoolean("Union", union);
            writer.SetBoolean("Centre", centre);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // TryGetBoolean leaves the field unchanged when the key is absent, so a file without
            // it loads with the toggle off.
            reader.TryGetBoolean("Union", ref union);
            reader.TryGetBoolean("Centre", ref centre);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starts each solve with twelve default zero-length lines, so a solve that returns
            // before the reference box is built does not leave the previous box on screen.
            lines = new Line[12];

            // 1. Initialize all local variables at the top
            var main_geos  = new List<IGH_GeometricGoo>();
            var ref_geos   = new List<IGH_GeometricGoo>();
            int x_val      = 1;
            int y_val      = 1;
            int z_val      = 1;
            var insets     = new List<double>();

            bool ref_failed    = false;
            // A false return from GetData marks an axis as unset; that axis keeps a zero move and
            // adds no message line.
            bool x_method_none = true;
            bool y_method_none = true;
            bool z_method_none = true;

            // 2. Data Retrieval
            if (!DA.GetDataList(0, main_geos))
                return;

            // A false return means no reference data arrived, which selects the origin or own-box
            // fallback below.
            ref_failed    = !DA.GetDataList(1, ref_geos);
            x_method_none = !DA.GetData(2, ref x_val);
            y_method_none = !DA.GetData(3, ref y_val);
            z_method_none = !DA.GetData(4, ref z_val);

            // Insets are optional; an empty list leaves the reference box at full size.
            DA.GetDataList(5, insets);

            // Early exit for safety if main geometry is missing/empty
            if (main_geos.Count == 0)
                return;

            // Folds the input onto the three positions, for example 4 becomes 1 (centre), 5
            // becomes 2 (max) and -1 becomes 2.
            x_val = ((x_val % 3) + 3) % 3; // 0, 1, 2
            y_val = ((y_val % 3) + 3) % 3; // 0, 1, 2
            z_val = ((z_val % 3) + 3) % 3; // 0, 1, 2

            int count = main_geos.Count;

            // 3. Get the main geometry boxes, their union box and create the list of moves
            var boxes           = new BoundingBox[count];

            // Starts invalid, so the first Union adopts the first valid box and later ones enlarge
            // it.
            var union_box       = BoundingBox.Empty;

            var moves           = new Vector3d[count];

            // Null entries are skipped, so their box stays the default value and their computed
            // move is never applied; boxes and moves stay index-aligned with main_geos.
            for (var i = 0; i < count; i++) {
                if (main_geos[i] == null)
                    continue;

                // The translation is applied to this duplicate rather than to the object passed in
                // from upstream.
                main_geos[i] = main_geos[i].DuplicateGeometry();
                boxes[i] = main_geos[i].GetBoundingBox(Transform.Identity); union_box.Union(boxes[i]);
            }

            // 4. Get the reference geometry box
            var ref_box = BoundingBox.Empty;

            if (!ref_failed) {
                int ref_count = ref_geos.Count;
                for (int i = 0; i < ref_count; i++) {
                    if (ref_geos[i] == null) continue;
                    ref_box.Union(ref_geos[i].GetBoundingBox(Transform.Identity));
                }
            } else {
                // 5. No references, align to the origin or the main geometry
                if (centre)
                    ref_box = new BoundingBox(Point3d.Origin, Point3d.Origin);
                else
                    ref_box = union_box;
            }

            int insets_count = insets.Count;

            // Missing inset values repeat earlier ones: [2] insets all three axes by 2, and [1, 3]
            // gives x 1, y 3 and z 3.
            if (insets_count > 0) {
                double x = insets[0];
                double y = insets[insets_count > 1 ? 1 : 0];
                double z = insets[insets_count > 2 ? 2 : insets_count - 1];

                // Negative inflation pulls each face inwards, so a box 10 wide with an inset of 2
                // ends up 6 wide.
                ref_box.Inflate(-x, -y, -z);
            }

            // Store the reference box edges for the preview; an invalid box has none, so the
            // default lines stay.
            lines = ref_box.GetEdges() ?? lines;

            // Indices 0, 1 and 2 hold the reference minimum, centre and maximum, matching the
            // folded x_val, y_val and z_val.
            var refX = new[] { ref_box.Min.X, ref_box.Center.X, ref_box.Max.X };
            var refY = new[] { ref_box.Min.Y, ref_box.Center.Y, ref_box.Max.Y };
            var refZ = new[] { ref_box.Min.Z, ref_box.Center.Z, ref_box.Max.Z };

            // --- Calculate Transforms and Move
            if (!union) {
                for (var i = 0; i < count; i++) {
                    var vector = Vector3d.Zero;

                    // Each axis moves the matching side of the item box onto the same side of the
                    // reference box: with x_val 0, a reference min X of 0 and an item min X of 5,
                    // vector.X is -5.
                    if (!x_method_none)  vector.X = refX[x_val] - (x_val == 1 ? boxes[i].Center.X : (x_val == 0 ? boxes[i].Min.X : boxes[i].Max.X));
                    if (!y_method_none)  vector.Y = refY[y_val] - (y_val == 1 ? boxes[i].Center.Y : (y_val == 0 ? boxes[i].Min.Y : boxes[i].Max.Y));
                    if (!z_method_none)  vector.Z = refZ[z_val] - (z_val == 1 ? boxes[i].Center.Z : (z_val == 0 ? boxes[i].Min.Z : boxes[i].Max.Z));

                    moves[i] = vector;
                }
            } else {
                // A single vector taken from the combined box moves all items alike, so their
                // spacing is kept.
                var vector = Vector3d.Zero;

                if (!x_method_none) vector.X = refX[x_val] - (x_val == 1 ? union_box.Center.X : (x_val == 0 ? union_box.Min.X : union_box.Max.X));
                if (!y_method_none) vector.Y = refY[y_val] - (y_val == 1 ? union_box.Center.Y : (y_val == 0 ? union_box.Min.Y : union_box.Max.Y));
                if (!z_method_none) vector.Z = refZ[z_val] - (z_val == 1 ? union_box.Center.Z : (z_val == 0 ? union_box.Min.Z : union_box.Max.Z));

                for (var i = 0; i < count; i++)
                    moves[i] = vector;
            }

            // Only non-null items are moved, but every move stays in the output list.
            for (var i = 0; i < count; i++)
                if (main_geos[i] != null)
                    main_geos[i].Transform(Transform.Translation(moves[i]));

            DA.SetDataList(0, main_geos);
            DA.SetDataList(1, moves);

            // Build the multi-line message
            var messages = new string[4];
            int msg_count = 0;
            var x_descriptions = new[] { "X Left", "X Centre", "X Right" };
            var y_descriptions = new[] { "Y Front", "Y Centre", "Y Back" };
            var z_descriptions = new[] { "Z Bottom", "Z Centre", "Z Top" };

            if (!x_method_none) messages[msg_count++] = "Aligned: " + x_descriptions[x_val];
            if (!y_method_none) messages[msg_count++] = "Aligned: " + y_descriptions[y_val];
            if (!z_method_none) messages[msg_count++] = "Aligned: " + z_descriptions[z_val];

            // Reported whenever the toggle is on, including when references are present and the
            // toggle does not change the box.
            if (centre) messages[msg_count++] = "Centred";

            Message = string.Join("\n", messages, 0, msg_count);

            const string notes = """
                                 'ref_geos' takes one or more geometries.
                                     If it has an input, then the 'geometry' will be aligned to the ref_geos bounding box
                                     If the only input is the 'geometry', then they will be aligned according to their own bounding box
                                     The 'geometry' can also be aligned to a point
                                     'Centre' in the menu aligns to the centre
                                     'inset' insets the bounding box
                                     'union' if true, will align all the 'geometry' items as a single object
                                     if false, will align each geo in the 'geometry' individually
                                 """;
            DA.SetData(2, notes);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            // Draws the twelve stored edges in white.
            for (var i = 0; i < 12; i++)
                args.Display.DrawLine(lines[i], Color.White);
        }
        protected override Bitmap Icon => Properties.Resources.Align;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new("F75E76FC-C89C-4484-BAD4-303C396FBD72");
    }
}
