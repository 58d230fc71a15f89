/*
 * Reports the overall X, Y and Z extents of a list of geometry. It merges the bounding boxes of
 * all items into one box and subtracts that box's minimum corner from its maximum. Items that are
 * null or give no valid box are skipped, and the three lengths are also shown in the component's
 * message.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ID_Tools
{
	public class Dimensions : GH_Component
	{
		public Dimensions() : base("Dimensions", "Dims", "Get the Bounding Box Dimensions of geometry", "Design", "Measure")
		{
		}

		protected override string HelpDescription
		{
			get
			{
				return "<html><body><h1>Dimensions Help</h1>" +
					"<p>Get the X, Y and Z bounding box dimensions of geometry</p>" +
					"</body></html>";
			}
		}

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGeometryParameter("Geometry", "geos", "Input geometry to measure", GH_ParamAccess.list);
			pManager[0].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddNumberParameter("X", "x", "The X Dimension", GH_ParamAccess.item);
			pManager.AddNumberParameter("Y", "y", "The Y Dimension", GH_ParamAccess.item);
			pManager.AddNumberParameter("Z", "z", "The Z Dimension", GH_ParamAccess.item);
		}


		protected override void SolveInstance(IGH_DataAccess DA)
		{
			List<IGH_Goo> geos = new List<IGH_Goo>();
			// With no input the solve stops and the outputs stay unset.
			if (!DA.GetDataList(0, geos)) return;


			double minValuex = double.MaxValue;
			// Seeded at the type's extremes so the first valid box replaces them. If no item
			// yields a valid box, the minimum stays above the maximum.
			double maxValuex = double.MinValue;
			double minValuey = double.MaxValue;
			double maxValuey = double.MinValue;
			double minValuez = double.MaxValue;
			double maxValuez = double.MinValue;


			for (int i = 0, n = geos.Count; i < n; i++)
			{
				IGH_Goo geoIgh = geos[i];

				if (geoIgh != null)
				{
					BoundingBox bb = BoundingBox.Empty;

					// Geometric goo supplies its own box. Other goo is unwrapped and, if it holds
					// Rhino geometry, measured with an accurate box.
					if (geoIgh is IGH_GeometricGoo)
						bb = ((IGH_GeometricGoo)geoIgh).Boundingbox;
					else
					{

						if (geoIgh.ScriptVariable() is GeometryBase sv)
							bb = sv.GetBoundingBox(true);
					}

					if (bb.IsValid)
					{
						var min = bb.Min;
						var max = bb.Max;

						double minx = min.X;
						double miny = min.Y;
						double minz = min.Z;

						double maxx = max.X;
						double maxy = max.Y;
						double maxz = max.Z;

						// Keeps a running minimum and maximum per axis across all items. Example:
						// boxes (0,0,0)-(2,3,1) and (5,-1,0)-(6,1,4) give x 6, y 4 and z 4.
						if (minx < minValuex) minValuex = minx;
						if (miny < minValuey) minValuey = miny;
						if (minz < minValuez) minValuez = minz;

						if (maxx > maxValuex) maxValuex = maxx;
						if (maxy > maxValuey) maxValuey = maxy;
						if (maxz > maxValuez) maxValuez = maxz;

					}

				}

			}

			// With no valid box the outputs stay unset and the label is cleared.
			if (minValuex > maxValuex) { Message = ""; return; }

			double x_len = maxValuex - minValuex;
			double y_len = maxValuey - minValuey;
			double z_len = maxValuez - minValuez;


			// Each length is shown with up to three decimals and trailing zeros dropped, e.g.
			// 2.5000 shows as 2.5.
			Message = $"x = {x_len.ToString("0.###")}{Environment.NewLine}y = {y_len.ToString("0.###")}{Environment.NewLine}z = {z_len.ToString("0.###")}";


			DA.SetData(0, x_len);
			DA.SetData(1, y_len);
			DA.SetData(2, z_len);
		}


		protected override System.Drawing.Bitmap Icon => Properties.Resources.Dimensions;

		public override Guid ComponentGuid => new Guid("31FC3DE6-5A73-49D0-8927-CECCAF0F9E26");
	}
}
