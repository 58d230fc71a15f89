/*
 * Outputs a box Brep with the given X, Y and Z sizes, centred on the origin in X and Y. A
 * context-menu toggle, saved with the document, chooses whether Z is centred on the origin or
 * starts at zero. Sizes left unset are filled from the given ones or default to 10.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;

namespace ID_Tools {
  public class Cube : GH_Component {
    /// <summary>
    /// When true the box is centred on Z = 0, when false its base sits on the XY plane; persisted
    /// under the key "centre".
    /// </summary>
    private bool centre = true;

    public Cube()
      : base("Cube", "Cube", "Create a cube", "Design", "3D Shapes") {
    }

    protected override string HelpDescription => @"<html><body><h1>Cube Help</h1><p>Creates a 3D cube based on specified X, Y, and Z dimensions. Includes an option to either center the cube on its midpoint or align it starting from its base.</p></body></html>";

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      pManager.AddNumberParameter("X", "x", "Description", GH_ParamAccess.item);
      pManager.AddNumberParameter("Y", "y", "Description", GH_ParamAccess.item);
      pManager.AddNumberParameter("Z", "z", "Description", GH_ParamAccess.item);
      for (int i = 0; i < pManager.ParamCount; i++) {
        pManager.Param(i).Optional = true;
      }
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddBrepParameter("cube", "cube", "Description", GH_ParamAccess.item);
    }
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) {
      base.AppendAdditionalComponentMenuItems(menu);
      Menu_AppendItem(menu, "Centre", (_, _) => {
        RecordUndoEvent("Toggle Centre");
        centre = !centre;
        ExpireSolution(true);
      }, true, centre);
    }
    public override bool Write(GH_IO.Serialization.GH_IWriter writer) {
      writer.SetBoolean("centre", centre);
      return base.Write(writer);
    }
    public override bool Read(GH_IO.Serialization.GH_IReader reader) {
      reader.TryGetBoolean("centre", ref centre);
      return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      double x = 10;
      double y = 10;
      double z = 10;

      // GetData returns false when an input has no value, leaving the default of 10 in place.
      bool missingX = !DA.GetData(0, ref x);
      bool missingY = !DA.GetData(1, ref y);
      bool missingZ = !DA.GetData(2, ref z);
      // X alone makes a cube of side X; X with Z copies X into Y; Y without X copies Y into X. Z
      // is filled only when X is the sole input, so X = 4 and Y = 6 give 4×6×10.
      if (!missingX && missingY && missingZ) {
        z = y = x;
      } else if (!missingX && missingY) {
        y = x;
      } else if (missingX && !missingY) {
        x = y;
      }

      // With z = 10 the box spans -5..5 in Z when centred and 0..10 otherwise.
      double bot = centre ? -z * 0.5 : 0;
      double top = centre ? z * 0.5 : z;
      var box = new Box(new BoundingBox(x * -0.5, y * -0.5, bot, x * 0.5, y * 0.5, top)).ToBrep();
      DA.SetData(0, box);
    }

    protected override System.Drawing.Bitmap Icon => ID_Tools.Properties.Resources.Cube;

    public override Guid ComponentGuid => new("54FF312E-922A-4635-993D-D126C1FDAB7A");
  }
}
