/*
 * Extracts a brep's edge curves, keeps those that pass the naked, smooth or sharp filters chosen
 * from the context menu, and outputs them with their edge indices as two matching trees. The menu
 * handlers flip the flags and expire the solution, and Write and Read persist the flags.
 * SolveInstance reads the flags on each run. In loop mode the kept curves are chained end to end,
 * one branch per chain of two or more curves. Naked edges kept while highlighting is on are also
 * collected for DrawViewportWires to paint in magenta.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using ID_Tools_Library;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Edges : GH_Component
    {
        /// <summary>
        /// Filter and mode flags set from the context menu; all three start off.
        /// </summary>
        bool smooth;
        bool sharp;
        bool loop;

        /// <summary>
        /// Naked edges are kept and highlighted by default.
        /// </summary>
        bool naked = true;
        bool show = true;

        /// <summary>
        /// Curves painted by DrawViewportWires; filled in SolveInstance only for kept naked edges
        /// while show is on.
        /// </summary>
        List<Curve> crv_list = new List<Curve>();

        public Edges() : base("Edges", "Edges", "Get the edges of a brep", "Design", "Select") { }

        protected override string HelpDescription => @"<html><body><h1>Edges Help</h1><p>Extracts specific edges from a Brep geometry. It allows you to filter for:</p><ul><li>Naked edges</li><li>Smooth edges</li><li>Sharp edges</li></ul><p>The component can also organize these curves into continuous loops.</p></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "brep", "The main brep", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance", "tol", "Tolerance", GH_ParamAccess.item, 0.0175);
            // Every input is optional, so a missing brep makes SolveInstance return quietly, and a
            // missing tolerance falls back to the default.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Both outputs are trees so loop mode can put each chain in its own branch, with the
            // numbers branches mirroring the curves branches.
            pManager.AddCurveParameter("Edge Curves", "curves", "Edge curves of the Brep", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Edge Numbers", "edges", "The number id of each edge", GH_ParamAccess.tree);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each toggle records an undo step before flipping its flag, then expires the solution
            // so outputs and highlight are rebuilt; the last argument shows the flag as a check
            // mark.
            Menu_AppendItem(menu, "Naked", (s, e) =>
            {
                RecordUndoEvent("Naked Toggle");
                naked = !naked;
                ExpireSolution(true);
            }, true, naked);


            Menu_AppendItem(menu, "Smooth", (s, e) =>
            {
                RecordUndoEvent("Smooth Toggle");
                smooth = !smooth;
                ExpireSolution(true);
            }, true, smooth);

            Menu_AppendItem(menu, "Sharp", (s, e) =>
            {
                RecordUndoEvent("Sharp Toggle");
                sharp = !sharp;
                ExpireSolution(true);
            }, true, sharp);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Loop", (s, e) =>
            {
                RecordUndoEvent("Loop Toggle");
                loop = !loop;
                ExpireSolution(true);
            }, true, loop);

            Menu_AppendSeparator(menu);


            Menu_AppendItem(menu, "Highlight Naked Edges", (s, e) =>
            {
                RecordUndoEvent("Show Edges Toggle");
                show = !show;
                ExpireSolution(true);
            }, true, show);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Keys must match the ones read back in Read.
            writer.SetBoolean("naked", naked);
            writer.SetBoolean("smooth", smooth);
            writer.SetBoolean("sharp", sharp);
            writer.SetBoolean("loop", loop);
            writer.SetBoolean("show", show);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A key absent from the file leaves its field at the default set in the declaration.
            reader.TryGetBoolean("naked", ref naked);
            reader.TryGetBoolean("smooth", ref smooth);
            reader.TryGetBoolean("sharp", ref sharp);
            reader.TryGetBoolean("loop", ref loop);
            reader.TryGetBoolean("show", ref show);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The preview list is rebuilt on every solution, including ones that return early
            // without a brep, so a missing input clears the highlight; the later runs of one
            // solution (one per brep) add to it.
            if (DA.Iteration == 0) crv_list.Clear();

            Brep brep = null;
            double tol = 0.0175;

            if (!DA.GetData(0, ref brep)) return;
            DA.GetData(1, ref tol);

            // The loop below pairs curves[c] with brep.Edges[c], so it relies on one curve per
            // edge in edge order.
            Curve[] curves = brep.DuplicateEdgeCurves();
            int count = curves.Length;



            // Sized for the case where every edge is kept; the smooth and sharp tests are
            // opposites, so each edge fills at most one slot and cur_count never exceeds count.
            Curve[] toPut = new Curve[count];
            int[] number = new int[count];
            int cur_count = 0;

            for (int c = 0; c < count; c++)
            {
                // With naked on, a naked edge is kept once and never tested for smoothness; with
                // naked off it goes through the smooth and sharp tests like any other edge. tol is
                // used only by those tests.
                if (naked && brep.Edges[c].Valence == EdgeAdjacency.Naked)
                {
                    if (show) crv_list.Add(curves[c]);
                    toPut[cur_count] = curves[c];
                    // number keeps the original edge index, so keeping edges 2 and 5 gives number
                    // [2, 5] and the outputs stay traceable to brep.Edges.
                    number[cur_count] = c;
                    cur_count++;
                }
                else
                {
                    if (smooth && brep.Edges[c].IsSmoothManifoldEdge(tol))
                    {
                        toPut[cur_count] = curves[c];
                        number[cur_count] = c;
                        cur_count++;
                    }
                    if (sharp && !brep.Edges[c].IsSmoothManifoldEdge(tol))
                    {
                        toPut[cur_count] = curves[c];
                        number[cur_count] = c;
                        cur_count++;
                    }
                }
            }

            // Trims the unused tail so every later array holds exactly cur_count entries.
            Array.Resize(ref toPut, cur_count);
            Array.Resize(ref number, cur_count);

            DataTree<Curve> curves_output = new DataTree<Curve>();
            DataTree<int> numbers_output = new DataTree<int>();




            // Without loop mode all kept curves go into one branch in edge order.
            if (!loop)
            {
                curves_output.AddRange(toPut);
                numbers_output.AddRange(number);
            }
            else
            {
                // Tangent tolerance for IsCloseVec; the point tests use the literal 0.001.
                double Tol = 0.001;

                Point3d[] start_pts = new Point3d[cur_count];
                Point3d[] end_pts = new Point3d[cur_count];
                Vector3d[] start_tan = new Vector3d[cur_count];
                Vector3d[] end_tan = new Vector3d[cur_count];

                for (int i = 0; i < cur_count; i++)
                {
                    start_pts[i] = toPut[i].PointAtStart;
                    end_pts[i] = toPut[i].PointAtEnd;
                    start_tan[i] = toPut[i].TangentAtStart;
                    end_tan[i] = toPut[i].TangentAtEnd;
                }

                bool[] taken = new bool[cur_count];
                // Each chain grows outward from a seed at index cur_count, appends going right and
                // prepends going left. A chain holds at most cur_count curves, so start_i stays at
                // least 1 and next_i at most 2 * cur_count. The buffers are reused by every chain,
                // but only the freshly written range start_i to next_i is read.
                Curve[] crvs = new Curve[cur_count * 2];
                int[] nums = new int[cur_count * 2];

                int path = 0;

                // Each untaken curve seeds a new chain, so seeds come in edge order and every kept
                // curve lands in at most one chain.
                for (int idx = 0; idx < cur_count; idx++)
                {
                    if (!taken[idx])
                    {
                        int start_i = cur_count;
                        int next_i = cur_count + 1;

                        crvs[start_i] = toPut[idx];
                        nums[start_i] = number[idx];
                        taken[idx] = true;

                        Point3d _start = start_pts[idx];
                        Point3d _end = end_pts[idx];
                        Vector3d st_ = start_tan[idx];
                        Vector3d et_ = end_tan[idx];
                        bool found1 = true;
                        bool found2 = true;

                        // A pass repeats while the previous one grew either end; continue moves to
                        // the next candidate with the updated ends, so one pass can add several
                        // curves, and the loop stops after a pass with no match.
                        while (found1 || found2)
                        {
                            found1 = false;
                            found2 = false;
                            for (int i = 0; i < cur_count; i++)
                            {
                                if (taken[i] == false)
                                {
                                    // A candidate whose start or end meets the chain end is
                                    // appended; one whose end or start meets the chain start is
                                    // prepended. The free end becomes the candidate's far point
                                    // and tangent. Curves are not reversed, so a curve joined end
                                    // to end keeps its own direction.
                                    if ((ID_Tools_Class.IsClose(_end, start_pts[i], 0.001))
                                       && (ID_Tools_Class.IsCloseVec(et_, start_tan[i], true, Tol)))
                                    {
                                        crvs[next_i] = toPut[i];
                                        nums[next_i] = number[i];
                                        taken[i] = true;
                                        next_i++;

                                        _end = end_pts[i];
                                        et_ = end_tan[i];
                                        found1 = true;
                                        continue;
                                    }

                                    if ((ID_Tools_Class.IsClose(_end, end_pts[i], 0.001))
                                       && (ID_Tools_Class.IsCloseVec(et_, end_tan[i], true, Tol)))
                                    {
                                        crvs[next_i] = toPut[i];
                                        nums[next_i] = number[i];
                                        taken[i] = true;
                                        next_i++;

                                        _end = start_pts[i];
                                        et_ = start_tan[i];
                                        found1 = true;
                                        continue;
                                    }

                                    if ((ID_Tools_Class.IsClose(_start, end_pts[i], 0.001))
                                       && (ID_Tools_Class.IsCloseVec(st_, end_tan[i], true, Tol)))
                                    {
                                        start_i--;
                                        crvs[start_i] = toPut[i];
                                        nums[start_i] = number[i];
                                        taken[i] = true;


                                        _start = start_pts[i];
                                        st_ = start_tan[i];
                                        found2 = true;
                                        continue;
                                    }

                                    if ((ID_Tools_Class.IsClose(_start, start_pts[i], 0.001))
                                        && (ID_Tools_Class.IsCloseVec(st_, start_tan[i], true, Tol)))
                                    {
                                        start_i--;
                                        crvs[start_i] = toPut[i];
                                        nums[start_i] = number[i];
                                        taken[i] = true;

                                        _start = end_pts[i];
                                        st_ = end_tan[i];
                                        found2 = true;
                                        continue;
                                    }
                                }
                            }
                        }

                        // Example: cur_count 3, seed at crvs[3]; one append sets next_i to 5, one
                        // prepend sets start_i to 2, so length is 3 and crvs[2..4] is copied.
                        int length = next_i - start_i;
                        // A seed that joined nothing is dropped, so isolated edges appear in
                        // neither output in loop mode.
                        if (length > 1)
                        {
                            Curve[] cls = new Curve[length];
                            Array.Copy(crvs, start_i, cls, 0, length);


                            int[] cnm = new int[length];
                            Array.Copy(nums, start_i, cnm, 0, length);

                            // Chains get consecutive paths {0}, {1}, ... in seed order within one
                            // run, and the numbers tree uses the same path.
                            GH_Path branch = new GH_Path(path);
                            curves_output.AddRange(cls, branch);
                            numbers_output.AddRange(cnm, branch);

                            path++;
                        }
                    }
                }
            }

            DA.SetDataTree(0, curves_output);
            DA.SetDataTree(1, numbers_output);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            // Draws the highlight list left by the last solution; it is empty when naked or
            // highlighting is off.
            for (int i = 0; i < crv_list.Count; i++)
            {
                args.Display.DrawCurve(crv_list[i], Color.Magenta, 2);
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Edges;

        public override Guid ComponentGuid => new Guid("15408A2F-F64B-4ACE-AD86-5078F0EBB470");
    }
}
