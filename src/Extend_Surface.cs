/*
 * Extends a surface outward from chosen sides, or from every side when none is chosen, and labels
 * each edge in the viewport with the number that selects its side. A menu toggle, saved with the
 * file, picks between two modes. Simple mode widens the parameter domain by the length. The
 * default mode calls Extend once for each requested side by a distance. SolveInstance rebuilds the
 * edge curves, midpoints, labels and text size that DrawViewportWires draws, so the preview
 * follows the latest call.
 */
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Extend_Surface : GH_Component
    {
        bool simple;

        /// <summary>
        /// Preview data with one entry per edge in each list; edge_count bounds the draw loop.
        /// </summary>
        int edge_count = 0;
        List<String> num_list = new List<string>();
        List<Curve> crv_list = new List<Curve>();
        List<Point3d> pt_list = new List<Point3d>();
        /// <summary>
        /// Label height, rescaled to each surface in SolveInstance.
        /// </summary>
        double text_size = 1;

        public Extend_Surface() : base("Extend Surface", "Extend", "Extend a surface from an edge", "Design", "3D Tools") { }

        protected override string HelpDescription => @"<html><body><h1>Extend Surface Help</h1><p>Extends an existing surface outward from one or more of its edges by a specified distance. You can choose to extend specific edges or all sides simultaneously.</p></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "surface", "The main surface", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "length", "Length of the extension to the surface", GH_ParamAccess.item, 5);
            pManager.AddIntegerParameter("Edge", "edge", "Choose which edge to extend", GH_ParamAccess.list);
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "surface", "The extended surface", GH_ParamAccess.item);
            pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendItem(menu, "Use Simple Domain Extension", (s, e) =>
            {
                RecordUndoEvent("simple Toggle");
                simple = !simple;
                ExpireSolution(true);
            }, true, simple);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("simple", simple);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("simple", ref simple);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Cleared first so a call that returns early without a surface leaves nothing to draw.
            num_list.Clear();
            crv_list.Clear();
            pt_list.Clear();
            edge_count = 0;

            Surface surface = null;
            double length = 5;

            List<int> edge_indices = new List<int>();


            if (!DA.GetData(0, ref surface)) return;
            DA.GetData(1, ref length);
            // False when nothing is connected; an empty list is also treated as no selection
            // below, and either way every side is extended.
            bool edge_empty = !DA.GetDataList(2, edge_indices);

            BoundingBox bb = surface.GetBoundingBox(true);
            Vector3d v3d = bb.Diagonal;
            // Label height is 5 percent of the bounding-box diagonal, so a diagonal of 100 gives
            // text 5 units high.
            text_size = v3d.Length * 0.05;

            for (int i = 0; i < edge_indices.Count; i++)
            {
                // Indices wrap modulo 4, and negative input counts back from 3, for example -1
                // gives 3.
                edge_indices[i] = (edge_indices[i] % 4 + 4) % 4;
            }

            if (edge_empty == false)
            {
                if (edge_indices.Count == 0)
                {
                    edge_empty = true;
                }
            }






            // Edge curves come from a brep of the input so each can be labelled; the surface to
            // extend is taken from a duplicate brep's first face, leaving the input untouched.
            Brep brp = surface.ToBrep();
            Curve[] curves = brp.DuplicateEdgeCurves();
            edge_count = curves.Length;
            surface = brp.DuplicateBrep().Faces[0].UnderlyingSurface();

            if (simple)
            {
                Message = "Domain";

                Interval interval_u = surface.Domain(0);
                Interval interval_v = surface.Domain(1);


                for (int i = 0; i < edge_count; i++)
                {
                    pt_list.Add(curves[i].PointAtMid);
                    crv_list.Add(curves[i]);

                    // The side is found in parameter space: the edge's first trim is evaluated at
                    // its midpoint, whose X and Y are u and v, and the nearest domain bound wins,
                    // ties going to the earlier check in the order u min, u max, v min, v max.
                    BrepTrim trim = brp.Trims[brp.Edges[i].TrimIndices()[0]];
                    Point3d pt = trim.PointAt(trim.Domain.Mid);

                    double n, ns, l, ls;
                    n = Math.Abs(pt.X - interval_u.Min);
                    ns = Math.Abs(pt.X - interval_u.Max);

                    l = Math.Abs(pt.Y - interval_v.Min);
                    ls = Math.Abs(pt.Y - interval_v.Max);

                    double val = n;
                    int ind = 0;

                    if (ns < val)
                    {
                        val = ns;
                        ind = 1;
                    }

                    if (l < val)
                    {
                        val = l;
                        ind = 2;
                    }

                    if (ls < val)
                    {
                        val = ls;
                        ind = 3;
                    }

                    // Labels follow the notes output, u min 0, v min 1, u max 2, v max 3, hence
                    // ind 1 and 2 swap; a trim midpoint at (0, 0.5) on a unit domain is labelled
                    // 0.
                    if (ind == 0) num_list.Add("0");
                    else if (ind == 1) num_list.Add("2");
                    else if (ind == 2) num_list.Add("1");
                    else num_list.Add("3");
                }

                int index_count;

                index_count = edge_indices.Count;

                // A length of zero leaves the surface unchanged.
                if (length != 0)
                {

                    if (edge_empty == true)
                    {
                        Interval interval;

                        // Length is in parameter units, so the distance gained depends on the
                        // parameterization; each bound is reread before it moves, so u domain [0,
                        // 10] with length 5 becomes [-5, 15].
                        interval = surface.Domain(0);
                        surface.Extend(0, new Interval(interval.Min - length, interval.Max));
                        interval = surface.Domain(0);
                        surface.Extend(0, new Interval(interval.Min, interval.Max + length));

                        interval = surface.Domain(1);
                        surface.Extend(1, new Interval(interval.Min - length, interval.Max));
                        interval = surface.Domain(1);
                        surface.Extend(1, new Interval(interval.Min, interval.Max + length));
                    }
                    else
                    {
                        // A repeated index extends the same side again because the domain is
                        // reread each time: [0, 0] with length 5 moves u min by 10 in total.
                        for (int i = 0; i < index_count; i++)
                        {
                            int v = edge_indices[i];

                            if (v == 0)
                            {
                                Interval interval = surface.Domain(0);
                                surface.Extend(0, new Interval(interval.Min - length, interval.Max));
                            }
                            if (v == 2)
                            {
                                Interval interval = surface.Domain(0);
                                surface.Extend(0, new Interval(interval.Min, interval.Max + length));
                            }
                            if (v == 1)
                            {
                                Interval interval = surface.Domain(1);
                                surface.Extend(1, new Interval(interval.Min - length, interval.Max));
                            }
                            if (v == 3)
                            {
                                Interval interval = surface.Domain(1);
                                surface.Extend(1, new Interval(interval.Min, interval.Max + length));
                            }
                        }
                    }
                }
                DA.SetData(0, surface);
                String notes = "The numbers on the edges correspond to: 0 = Start of U, 1 = Start of V, 2 = End of U, 3 = End of V";
                DA.SetData(1, notes);
            }
            else
            {
                Message = "Distance";

                IsoStatus[] iso_statuses = new IsoStatus[edge_count];
                for (int i = 0; i < edge_count; i++)
                {

                    // The iso status of the edge's first trim names the domain side the edge lies
                    // on.
                    iso_statuses[i] = brp.Trims[brp.Edges[i].TrimIndices()[0]].IsoStatus;
                }



                for (int i = 0; i < edge_count; i++)
                {
                    pt_list.Add(curves[i].PointAtMid);
                    crv_list.Add(curves[i]);
                    // West, South and East map to 0, 1 and 2; any other status, North included, is
                    // labelled 3.
                    if (iso_statuses[i].ToString() == "West") num_list.Add("0");
                    else if (iso_statuses[i].ToString() == "South") num_list.Add("1");
                    else if (iso_statuses[i].ToString() == "East") num_list.Add("2");
                    else num_list.Add("3");
                }




                int index_count;

                index_count = edge_indices.Count;

                if (length != 0)
                {

                    if (edge_empty == true)
                    {
                        // IsoStatus values 3 to 6 are West, South, East and North, so this covers
                        // all four sides and index + 3 below picks the side its label names.
                        for (int i = 3; i < 7; i++)
                        {
                            // Extend returns a new surface, and that result replaces the old one
                            // before the next side is extended; a side that cannot be extended,
                            // such as the seam of a closed surface, gives null and is left as it is.
                            surface = surface.Extend((IsoStatus)i, length, false) ?? surface;
                        }
                    }
                    else
                    {
                        // Each listed index extends the result of the previous one, so a repeated
                        // index extends that side again.
                        for (int i = 0; i < index_count; i++)
                        {
                            surface = surface.Extend((IsoStatus)(edge_indices[i] + 3), length, false) ?? surface;
                        }
                    }
                }
                DA.SetData(0, surface);
                String notes = "The numbers on the edges are not edge numbers, they correspond to West, South, East and North";
                DA.SetData(1, notes);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            Plane plane;
            // Labels lie in the camera frame plane so they face the viewer, shifted from each
            // midpoint by half the text height along every world axis.
            args.Viewport.GetCameraFrame(out plane);
            double offset = text_size * 0.5;

            for (int i = 0; i < edge_count; i++)
            {
                plane.Origin = new Point3d(pt_list[i] + new Point3d(offset, offset, offset));
                using Text3d text = new Text3d(num_list[i], plane, text_size);

                // Labels, points and curves all describe the edges before extension, since the
                // lists were filled before the surface changed.
                args.Display.Draw3dText(text, Color.White);
                args.Display.DrawPoint(pt_list[i], Color.White);

                args.Display.DrawCurve(crv_list[i], Color.Gray);
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Extend_Surface;
        public override Guid ComponentGuid => new Guid("1BCA5A5D-8355-48E5-8A1B-2CC8398C9B6D");
    }
}
