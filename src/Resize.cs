/*
 * Resizes and optionally recenters a list of Grasshopper geometry, either as one group or item by
 * item. SolveInstance reads the geometry, an optional reference list and three per-axis inputs.
 * ParseInputType turns each axis input into a bool, a double or null, and CalculateScales combines
 * these with the geometry and reference bounding box sizes. Each result is a scale about the
 * bounding box center, followed by a translation toward the reference center when alignment is on.
 * The three menu toggles live in fields that Write and Read save and load, and the reference box
 * edges are kept in a field for DrawViewportWires to draw.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using ID_Tools_Library;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ID_Tools.Properties;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using System.Linq;

namespace ID_Tools
{
    public class Resize : GH_Component
    {
        /// <summary>
        /// Set from the context menu; when true, the scaled geometry is also translated so its
        /// center meets the reference center on every axis that has a target.
        /// </summary>
        private bool align;
        /// <summary>
        /// When true, all geometry is measured by one combined bounding box and gets a single
        /// scale, plane and move; when false, each item is sized around its own box.
        /// </summary>
        private bool union;
        /// <summary>
        /// When true and exactly one of x, y or z has input, that axis's scale is copied to the
        /// other two, giving a uniform resize.
        /// </summary>
        private bool match;

        /// <summary>
        /// Edges of the reference bounding box from the last solve, drawn in DrawViewportWires;
        /// reset to empty at the start of every solve so a stale box is not drawn after refs are
        /// removed.
        /// </summary>
        private Line[] lines= new Line[0];

        public Resize()
          : base("Resize", "Resize",
              "Change the size of the geometry",
              "Design", "Transform")
        {
        }

        protected override string HelpDescription => "<html><body><h1>Resize Help</h1><p>Resizes geometry based on target dimensions, reference objects, or both.</p><p>Key features include:</p><ul><li><b>Manual Sizing:</b> Input numbers into X, Y, or Z to set exact target sizes.</li><li><b>Reference Matching:</b> Input a boolean <i>true</i> to match the size of a reference object for that specific axis.</li><li><b>Alignment:</b> Automatically aligns and centers geometry relative to a reference object's bounding box.</li><li><b>Group Control:</b> Choose whether to resize all objects as a single unit (Union) or scale each item individually based on its own center.</li></ul></body></html>";

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "geos", "Geometry to resize", GH_ParamAccess.list);
            pManager.AddGenericParameter("refs", "refs", "The geometry to use as a reference", GH_ParamAccess.list);

            // Generic rather than number inputs, so a bool can be passed to match or lock an axis
            // as well as a number for an exact size.
            pManager.AddGenericParameter("x", "x", "X target sizing", GH_ParamAccess.item);
            pManager.AddGenericParameter("y", "y", "Y target sizing", GH_ParamAccess.item);
            pManager.AddGenericParameter("z", "z", "Z target sizing", GH_ParamAccess.item);

            // Make all inputs optional to prevent hard solution failures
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
            pManager.AddGeometryParameter("Geometry", "geo", "Resized geometry", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Planes", "planes", "Transformation base planes", GH_ParamAccess.list);
            pManager.AddVectorParameter("Scales", "scales", "Applied scale factors", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moves", "moves", "The translation vectors used to move the geometry", GH_ParamAccess.list);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);

            // Index 1 is the Planes output; hiding it keeps the base planes out of the viewport
            // preview.
            pManager.HideParameter(1);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each toggle records an undo event before flipping its field, then expires the
            // solution so the new mode is recomputed at once; the last two arguments enable the
            // item and show its checkmark.
            Menu_AppendItem(menu, "Align to Reference", (s, e) => { RecordUndoEvent("Align Toggle"); align = !align; ExpireSolution(true); }, true, align);
            Menu_AppendItem(menu, "Treat as Group", (s, e) => { RecordUndoEvent("Union Toggle"); union = !union; ExpireSolution(true); }, true, union);
            Menu_AppendItem(menu, "Resize All", (s, e) => { RecordUndoEvent("Match Toggle"); match = !match; ExpireSolution(true); }, true, match);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Keys written here must match the keys read in Read.
            writer.SetBoolean("align", align);
            writer.SetBoolean("union", union);
            writer.SetBoolean("match", match);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetBoolean leaves a field at its current value when the key is absent, so files
            // saved without these keys keep the default of false.
            reader.TryGetBoolean("align", ref align);
            reader.TryGetBoolean("union", ref union);
            reader.TryGetBoolean("match", ref match);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            lines = new Line[0];

            List<IGH_Goo> geosGoo = new List<IGH_Goo>();
            List<IGH_Goo> refsGoo = new List<IGH_Goo>();
            object xGoo = null, yGoo = null, zGoo = null;

            // Without geometry the solve ends here and all outputs stay empty.
            if (!DA.GetDataList(0, geosGoo)) return;
            // An empty refs input is allowed; reference sizes then stay 0 and the reference center
            // stays at the origin.
            bool refsIsEmpty = !DA.GetDataList(1, refsGoo);

            // These flags record only whether anything was connected, whatever ParseInputType
            // later makes of the value; the match step relies on them.
            bool xIsEmpty = !DA.GetData(2, ref xGoo);
            bool yIsEmpty = !DA.GetData(3, ref yGoo);
            bool zIsEmpty = !DA.GetData(4, ref zGoo);

            var geos = CleanToGeometricGoo(geosGoo);
            var refs = refsIsEmpty ? new List<IGH_GeometricGoo>() : CleanToGeometricGoo(refsGoo);

            // Count is taken after cleaning, so unconvertible items are gone and output indices
            // follow the cleaned list, not the input list.
            int count = geos.Count;
            if (count == 0) return;

            // Union mode yields one plane, one scale and one move for the whole set, so these
            // arrays have length 1 there.
            int resultCount = union ? 1 : count;
            Vector3d[] moves = new Vector3d[resultCount];
            Vector3d[] scales = new Vector3d[resultCount];
            Plane[] planes = new Plane[resultCount];

            double refSize_x = 0, refSize_y = 0, refSize_z = 0;
            Point3d refCenter = Point3d.Origin;

            if (!refsIsEmpty && refs.Count > 0)
            {
                // Reference sizes come from one box around all refs, so several references act as
                // a single object.
                BoundingBox refUnionBB = ComputeUnionBoundingBox(refs);
                refSize_x = refUnionBB.Max.X - refUnionBB.Min.X;
                refSize_y = refUnionBB.Max.Y - refUnionBB.Min.Y;
                refSize_z = refUnionBB.Max.Z - refUnionBB.Min.Z;
                refCenter = refUnionBB.Center;
                lines = refUnionBB.GetEdges(); // Save the reference bounding box edges for preview
            }

            // Cast raw scripts into precise C# primitives
            object targetX = ParseInputType(xGoo);
            object targetY = ParseInputType(yGoo);
            object targetZ = ParseInputType(zGoo);

            if (union)
            {
                BoundingBox geosUnionBB = ComputeUnionBoundingBox(geos);
                // One box around every item is measured, so the items scale together about the
                // group center and keep their relative positions.
                CalculateScales(geosUnionBB, targetX, targetY, targetZ, refSize_x, refSize_y, refSize_z, out double sx, out double sy, out double sz);

                if (match)
                {
                    // The copy happens only when a single axis is filled; with two or three
                    // filled, the per-axis scales stand. Example: x = 10 on a box 5 wide gives sx
                    // = 2, and with y and z empty the whole group is doubled.
                    if (!xIsEmpty && yIsEmpty && zIsEmpty) { sy = sz = sx; }
                    else if (xIsEmpty && !yIsEmpty && zIsEmpty) { sx = sz = sy; }
                    else if (xIsEmpty && yIsEmpty && !zIsEmpty) { sx = sy = sz; }
                }

                Point3d geosCenter = geosUnionBB.Center;

                planes[0] = new Plane(geosCenter, Vector3d.XAxis, Vector3d.YAxis);
                scales[0] = new Vector3d(sx, sy, sz);
                Transform scaleXform = Transform.Scale(planes[0], sx, sy, sz);

                // Scaling about the box center leaves that center in place, so this vector carries
                // the center straight to the reference center.
                moves[0] = refCenter - geosCenter;
                // An axis whose target is null keeps its position. Example: a box centered at (4,
                // 4, 0), aligned to refs at the origin with only x set, moves by (-4, 0, 0).
                moves[0] = new Vector3d(targetX == null ? 0 : moves[0].X, targetY == null ? 0 : moves[0].Y, targetZ == null ? 0 : moves[0].Z);

                // In a RhinoCommon transform product the right-hand transform is applied first, so
                // geometry is scaled and then moved.
                Transform finalXform = align ? Transform.Translation(moves[0]) * scaleXform : scaleXform;

                for (int i = 0; i < count; i++)
                {
                    geos[i] = geos[i].Transform(finalXform);
                }
            }
            else
            {
                Transform identity = Transform.Identity;

                for (int i = 0; i < count; i++)
                {
                    // Each item uses its own box, so scales differ per item when a target size is
                    // given, and each item stays centered where it was unless aligned.
                    BoundingBox geoBB = geos[i].GetBoundingBox(identity);
                    CalculateScales(geoBB, targetX, targetY, targetZ, refSize_x, refSize_y, refSize_z, out double sx, out double sy, out double sz);

                    if (match)
                    {
                        if (!xIsEmpty && yIsEmpty && zIsEmpty) { sy = sz = sx; }
                        else if (xIsEmpty && !yIsEmpty && zIsEmpty) { sx = sz = sy; }
                        else if (xIsEmpty && yIsEmpty && !zIsEmpty) { sx = sy = sz; }
                    }

                    Point3d geoCenter = geoBB.Center;

                    planes[i] = new Plane(geoCenter, Vector3d.XAxis, Vector3d.YAxis);
                    scales[i] = new Vector3d(sx, sy, sz);
                    Transform scaleXform = Transform.Scale(planes[i], sx, sy, sz);

                    moves[i] = refCenter - geoCenter;
                    moves[i] = new Vector3d(targetX == null ? 0 : moves[i].X, targetY == null ? 0 : moves[i].Y, targetZ == null ? 0 : moves[i].Z);

                    Transform finalXform = align ? Transform.Translation(moves[i]) * scaleXform : scaleXform;
                    geos[i] = geos[i].Transform(finalXform);
                }
            }

            DA.SetDataList(0, geos);
            DA.SetDataList(1, planes);
            DA.SetDataList(2, scales);
            DA.SetDataList(3, moves);

            // The component label lists the active modes one per line; TrimEnd drops the trailing
            // newline.
            string message = "";
            if (match) message += "Resize All\n";
            if (align) message += "Aligned\n";
            if (union) message += "Union";

            message = message.TrimEnd();
            Message = message;

            string notes = @"'ref_geos' takes one or more geometries to form the reference bounding box
            No 'refs' just uses the origin to align to and 0 as the scale.
            If a bool is input into X/Y/Z, then it will make the geos match the size of the refs for that dimension
            If a double is input into X/Y/Z, then it will make the geos scale the size of the double
            If a double is input into X/Y/Z, and a bool of true is input into X/Y/Z, then the axis that has the 
            bool input will be scaled proportionally to the resize made for the dimension that has a double input

            'align' will make the geos align to the the centre of the 'refs', but only in the axis that have an input
            If you want to make the shape align to an axis but do not want to change its size, input a false bool

            'union' if true, will align all the 'geos' items as a single object
            if false, will align each of the 'geos' individually";

            DA.SetData(4, notes);
        }

        // Helper functions

        private static List<IGH_GeometricGoo> CleanToGeometricGoo(List<IGH_Goo> sourceList)
        {
            // Geometric items are duplicated before they are transformed. Other items are
            // unwrapped and converted with GH_Convert. Nulls and items that cannot be converted
            // are dropped, so the result can be shorter than the input.
            var cleaned = new List<IGH_GeometricGoo>(sourceList.Count);
            for (int i = 0; i < sourceList.Count; i++)
            {
                IGH_Goo item = sourceList[i];
                if (item == null) continue;

                if (item is IGH_GeometricGoo geometricGoo)
                {
                    cleaned.Add((IGH_GeometricGoo)geometricGoo.Duplicate());
                    continue;
                }

                IGH_GeometricGoo converted = GH_Convert.ToGeometricGoo(item.ScriptVariable());
                if (converted != null)
                {
                    cleaned.Add(converted);
                }
            }
            return cleaned;
        }

        private static BoundingBox ComputeUnionBoundingBox(List<IGH_GeometricGoo> items)
        {
            // Starts from an empty box so the first item's box sets the initial extent; null items
            // are skipped.
            BoundingBox bb = BoundingBox.Empty;
            Transform identity = Transform.Identity;
            int count = items.Count;

            for (int i = 0; i < count; i++)
            {
                if (items[i] != null)
                {
                    bb.Union(items[i].GetBoundingBox(identity));
                }
            }
            return bb;
        }

        // Grabs the .Value from a Goo, or returns a pure C# value
        private static object ParseInputType(object goo)
        {
            // Unwraps goo and keeps only bools and numbers, widening int and float to double;
            // SolveInstance treats a null result as no target for that axis, so the axis is
            // neither scaled nor moved.
            if (goo == null) return null;

            if (goo is IGH_Goo ghGoo)
                goo = ghGoo.ScriptVariable();

            if (goo is bool b) return b;
            if (goo is double d) return d;
            if (goo is int i) return (double)i;
            if (goo is float f) return (double)f;

            return null; // Treats it as unassigned
        }

        private static void CalculateScales(BoundingBox bb, object xMode, object yMode, object zMode, double refX, double refY, double refZ, out double sx, out double sy, out double sz)
        {
            // Sizes are floored at 0.000001 so a flat box does not divide by zero; such a box can
            // then get a very large scale.
            double geoSizeX = Math.Max(0.000001, bb.Max.X - bb.Min.X);
            double geoSizeY = Math.Max(0.000001, bb.Max.Y - bb.Min.Y);
            double geoSizeZ = Math.Max(0.000001, bb.Max.Z - bb.Min.Z);

            sx = 1.0; sy = 1.0; sz = 1.0;
            // -1 means no axis had a number. Otherwise it holds the scale of the last numeric axis
            // in x, y, z order, so z wins when several have numbers.
            double masterScale = -1.0;

            // X Evaluation
            if (xMode is double xResize)
            {
                sx = xResize / geoSizeX;
                masterScale = sx;
            }

            // Y Evaluation
            if (yMode is double yResize)
            {
                sy = yResize / geoSizeY;
                masterScale = sy;
            }

            // Z Evaluation
            if (zMode is double zResize)
            {
                sz = zResize / geoSizeZ;
                masterScale = sz;
            }

            // Resize Matching (Bool True mapping to ref)
            if (xMode is bool xMatch && xMatch)
                sx = (masterScale > 0) ? masterScale : (geoSizeX == 0 ? 0 : (refX / geoSizeX));

            // A true axis follows masterScale when it is positive, else it takes the reference
            // ratio. Example: x = 6 on a width of 3 gives masterScale 2, so a true y also scales
            // by 2; with no numbers, a ref height of 10 over a geo height of 4 gives 2.5.
            if (yMode is bool yMatch && yMatch)
                sy = (masterScale > 0) ? masterScale : (geoSizeY == 0 ? 0 : (refY / geoSizeY));

            if (zMode is bool zMatch && zMatch)
                sz = (masterScale > 0) ? masterScale : (geoSizeZ == 0 ? 0 : (refZ / geoSizeZ));

            // Exclusion (Bool False locking scale to 1.0)
            if (xMode is bool xLock && !xLock) sx = 1.0;
            // A false input forces a scale of 1 over any earlier step, yet the axis still counts
            // as having a target, so align can move it without resizing it.
            if (yMode is bool yLock && !yLock) sy = 1.0;
            if (zMode is bool zLock && !zLock) sz = 1.0;
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            for (int i = 0; i < lines.Length; i++)
            {
                // Drawn on every redraw from the lines field, so the reference box stays visible
                // until the next solve replaces or clears it.
                args.Display.DrawLine(lines[i], Color.White);
            }
        }

        protected override Bitmap Icon => Properties.Resources.Resize;
        /// <summary>
        /// Grasshopper identifies saved instances of this component by this value, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("84CEC446-92BC-48EC-ACB9-B91D903B082A");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
