using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Globalization;
using System.Linq;
using System.Drawing;

namespace ID_Tools
{
    /// <summary>
    /// Builds the "font,case,height,alignH,alignV" string that Text parses by position. Field order
    /// and the use of commas must match that parser, so a font name containing a comma would shift
    /// every field.
    /// </summary>
    public class Text_style : GH_Component
    {
        public Text_style() : base("Text Style", "Text Style", "Set the style for the Text node", "Design", "Text") { }

        protected override string HelpDescription => "<html><body><h1>Text Style Help</h1><p>Defines the styling properties for a Text node. Use this component to set:</p><ul><li><b>Font</b> family</li><li><b>Text Case</b> (Normal, Upper, Lower, or Title case)</li><li><b>Height</b> of the text</li><li><b>Alignment</b> (Horizontal and Vertical positions)</li></ul><p>The output provides a formatted style string for use with the corresponding Text component.</p></body> </html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Font", "font", "Font", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Text Case", "text_case", "Normal, Upper case, Lower case, Title case", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Height", "height", "Text height", GH_ParamAccess.item, 5);
            pManager.AddIntegerParameter("Horizontal Align", "align_H", "0,1,2 for left, centre, right aligned", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Vertical Align", "align_V", "0,1,2 for above, centred, below the line", GH_ParamAccess.item, 0);

            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("style", "style", "Style for the Text node", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //inputs
            string font_name = "Arial";
            int text_case = 0;
            double text_height = 5;
            int alignH = 0;
            int alignV = 0;

            DA.GetData(0, ref font_name);
            DA.GetData(1, ref text_case);
            DA.GetData(2, ref text_height);
            DA.GetData(3, ref alignH);
            DA.GetData(4, ref alignV);

            //dummy proofing, negatives included: -1 gives 2 (or 3 for the case)
            alignH = ((alignH % 3) + 3) % 3;
            alignV = ((alignV % 3) + 3) % 3;
            text_case = ((text_case % 4) + 4) % 4;
            string text_cases = Convert.ToString(text_case);
            // The height is written with invariant culture so Text's invariant parse reads it
            // back, for example as "2.5" rather than "2,5".
            string text_heights = Convert.ToString(text_height, CultureInfo.InvariantCulture);
            string alignHs = Convert.ToString(alignH);
            string alignVs = Convert.ToString(alignV);



            string style = string.Join(",", new string[] { font_name, text_cases, text_heights, alignHs, alignVs });

            DA.SetData(0, style);

        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Text_Style;

        /// <summary>
        /// Each component must have a unique Guid to identify it.
        /// It is vital this Guid doesn't change otherwise old ghx files
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("79074BA4-4B2A-4F1B-BA70-9908DFD35964"); }
        }
    }
}
