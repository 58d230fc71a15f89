/*
 * Extends or trims an open curve at either end, the sign of each amount choosing the operation:
 * positive lengthens smoothly, negative cuts back. A menu toggle, saved by Write and Read, makes
 * the amounts fractions of the curve length. SolveInstance handles the start first and then the
 * end, working on the already changed copy.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace ID_Tools
{
    public class Extend_Curve : GH_Component
    {
        /// <summary>
        /// Off by default, so amounts are plain lengths.
        /// </summary>
        bool proportional;
        public Extend_Curve() : base("Extend_Curve", "Extend", "Extend or trim back a curve from either end", "Design", "Curve Tools") { }

        protected override string HelpDescription => @"<html><body><h1>Extend Curve Help</h1><p>Extends or trims a curve from its start and/or end points. Use positive values to lengthen the curve and negative values to shorten it.</p><ul><li><b>Absolute:</b> When Proportional is off, inputs are treated as fixed units of length.</li><li><b>Proportional:</b> When Proportional is on, inputs are treated as a percentage of the total curve length (e.g., 0.5 for 50%).</li></ul></body></html>";

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "curve", "The main curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("Start", "start", "Amount to extend the start", GH_ParamAccess.item);
            pManager.AddNumberParameter("End", "end", "Amount to extend the end", GH_ParamAccess.item);
            // Amounts left unconnected stay 0.0, so with only a curve connected it passes through
            // unchanged.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "curve", "The extended curve", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendItem(menu, "Proportional", (s, e) =>
            {
                RecordUndoEvent("Proportional Change");
                proportional = !proportional;
                ExpireSolution(true);
            }, true, proportional);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("proportional", proportional);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetBoolean("proportional", ref proportional);
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            double startAmount = 0.0;
            double endAmount = 0.0;

            if (!DA.GetData(0, ref curve)) return;
            DA.GetData(1, ref startAmount);
            DA.GetData(2, ref endAmount);

            // Closed curves and zero amounts skip all work and return the input as given.
            if (curve == null || curve.IsClosed || (startAmount == 0.0 && endAmount == 0.0))
            {
                DA.SetData(0, curve);
                return;
            }

            // Works on a copy so extending and trimming never alter the incoming curve.
            curve = curve.DuplicateCurve();

            if (startAmount > 0)
            {
                // Example with proportional on: a curve of length 10 with start 0.5 is extended by
                // 5.
                double value = proportional ? startAmount * curve.GetLength() : startAmount;
                curve = curve.Extend(CurveEnd.Start, value, CurveExtensionStyle.Smooth);
            }
            else if (startAmount < 0)
            {
                double t;
                // Proportional trimming maps the fraction onto the parameter domain rather than
                // onto arc length, so on curves with uneven parameterization the trim can differ
                // from the same fraction of the length. A fraction of 1 or more trims the whole
                // curve away, as a length beyond the curve's does.
                if (proportional) t = curve.Domain.ParameterAt(Math.Min(1.0, Math.Abs(startAmount)));
                else curve.LengthParameter(Math.Abs(startAmount), out t);

                // Keeping t to the end removes the start portion; absolute start -2 on a curve of
                // length 10 keeps the last 8 units.
                curve = curve.Trim(t, curve.Domain.Max);
            }

            // Extend and Trim give null on failure, so the end stage runs only on a surviving
            // curve, and a null reaches the output as is.
            if (curve != null && endAmount > 0)
            {
                // The fraction is measured on the curve after the start stage: length 10 with
                // start 0.5 becomes 15, so end 0.5 then adds 7.5.
                double value = proportional ? endAmount * curve.GetLength() : endAmount;
                curve = curve.Extend(CurveEnd.End, value, CurveExtensionStyle.Smooth);
            }
            else if (curve != null && endAmount < 0)
            {
                double t;
                // Proportional keeps the parameter fraction 1 - |end|, floored at 0; absolute
                // keeps the first length - |end| units, so end -3 on length 10 keeps 7.
                if (proportional) t = curve.Domain.ParameterAt(Math.Max(0.0, 1.0 - Math.Abs(endAmount)));
                else curve.LengthParameter(curve.GetLength() - Math.Abs(endAmount), out t);
                curve = curve.Trim(curve.Domain.Min, t);
            }

            // The component label shows the mode; it is set only when the curve reaches this
            // point.
            if (proportional) Message = "Proportional";
            else Message = "";

            DA.SetData(0, curve);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Extend_Curve;
        public override Guid ComponentGuid => new Guid("459A0F90-941F-4216-86B8-EC0E356624DF");
    }
}
