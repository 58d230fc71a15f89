/*
 * Builds a flat gear outline in the XY plane around the origin, with one of four tooth styles
 * picked from the component's context menu. The style lives in a field that the menu handler
 * changes, Write and Read store, and SolveInstance reads on each run. SolveInstance draws the
 * curves for one tooth centred on +Y, then copies them once per tooth with a clockwise rotation,
 * so each tooth's last curve ends where the next tooth's first begins. It outputs the separate
 * curves, the same curves appended into one PolyCurve, four control points per tooth and a fixed
 * text note.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Windows.Forms;

namespace ID_Tools {
  public class Cog : GH_Component {
    /// <summary>
    /// Index into labels: 0 Angled, 1 Square sides, 2 Flat sides, 3 Right-Angled. SolveInstance
    /// treats any value other than 1, 2 or 3 as Angled.
    /// </summary>
    private int shape = 0;
    /// <summary>
    /// The order of these strings sets the index stored in shape, so reordering them changes which
    /// style a saved file selects.
    /// </summary>
    private readonly string[] labels = new string[] { "Angled", "Square sides", "Flat sides", "Right-Angled" };

    public Cog()
      : base("Cog", "Cog", "Description", "Design", "2D Shapes") {
    }

    protected override string HelpDescription => @"<html><body><h1>Cog Help</h1><p>Generates gear-like geometry (cogs) based on a circular base. It produces individual curves, joined curves, and control points.</p><p>The component provides different tooth styles:</p><ul>
<li><b>Angled</b>: Teeth with adjustable slanted sides.</li>
<li><b>Square sides</b>: Rectangular teeth perpendicular to the circle.</li>
<li><b>Flat sides</b>: Simple flat-edged teeth.</li>
<li><b>Right-Angled</b>: Teeth oriented at a specific right angle.</li>
</ul><p>Use <i>Radius</i> and <i>Segments</i> for the basic shape, then adjust <i>Angle</i>, <i>Offset</i>, and <i>Extend</i> to fine-tune the tooth thickness and spacing.</p></body></html>";

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// All five inputs are optional with defaults, and SolveInstance starts from the same values,
    /// so an unconnected input keeps its default.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      pManager.AddNumberParameter("Radius", "radius", "Radius of the containing circle", GH_ParamAccess.item, 10);
      pManager.AddIntegerParameter("Segments", "segments", "Number of teeth", GH_ParamAccess.item, 4);
      pManager.AddNumberParameter("Angle", "angle", "Angle of the sides of the teeth", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("Offset", "offset", "Controls the size of the teeth", GH_ParamAccess.item, 2.0);
      pManager.AddNumberParameter("Extend", "extend", "Changes the width of the teeth", GH_ParamAccess.item, 0.5);
      for (int i = 0; i < pManager.ParamCount; i++) {
        pManager.Param(i).Optional = true;
      }
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
      pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
      pManager.AddPointParameter("Points", "points", "Control Points", GH_ParamAccess.list);
      pManager.AddTextParameter("Notes", "notes", "A description of how to use this tool", GH_ParamAccess.list);
      // Turns off viewport preview of the Joined output, which traces the same path as Curves.
      Params.HideParameter(1);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) {
      base.AppendAdditionalComponentMenuItems(menu);
      for (int i = 0; i < labels.Length; i++) {
        // Copies the loop index so each click handler keeps its own value instead of capturing the
        // shared loop variable, which ends at labels.Length.
        var idx = i;
        Menu_AppendItem(menu, labels[idx],
          (s, e) => {
            // Picking the style that is already checked returns early, so no undo step or
            // recompute happens.
            if (shape == idx) return;
            RecordUndoEvent("Tooth Type Change");
            shape = idx;
            ExpireSolution(true);
          },
          true, shape == idx);
      }
    }
    public override bool Write(GH_IO.Serialization.GH_IWriter writer) {
      // Stores the style under the key "s", which Read looks up.
      writer.SetInt32("s", shape);
      return base.Write(writer);
    }
    public override bool Read(GH_IO.Serialization.GH_IReader reader) {
      // TryGetInt32 leaves shape as it was when the key is absent.
      reader.TryGetInt32("s", ref shape);
      return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      double r = 10.0;
      int teeth = 4;
      double angle = 0.0;
      double offset = 2.0;
      double width = 0.5;
      DA.GetData(0, ref r);
      DA.GetData(1, ref teeth);
      DA.GetData(2, ref angle);
      DA.GetData(3, ref offset);
      DA.GetData(4, ref width);

      // Extend is clamped to 0..1 and doubled, giving 0..2. At 2 the teeth fill the whole slot and
      // the root arc between them has no length, which groupAmount below accounts for.
      width = Math.Max(0, Math.Min(width, 1)) * 2;

      /* ----- internal variables ---- */
      teeth = Math.Max(teeth, 2);
      // Angle is a ratio limited to -0.5..0.5. The Angled style turns the side by angle·π/2, so at
      // most π/4 either way from radial.
      angle = Math.Max(angle, -0.5);
      angle = Math.Min(angle, 0.5);
      // Half the angle of one tooth slot; with teeth = 4, π/8, so one full slot is 4·calcAngle =
      // π/2.
      double calcAngle = Math.PI / (teeth * 2);
      // Half of a tooth's base width, as an angle from the Y axis. With teeth = 4 and extend 0.5,
      // width is 1 and calcAngle2 = π/8, so sP sits on the base circle π/8 to the right of +Y.
      double calcAngle2 = calcAngle * width;
      double width2 = r * Math.Sin(calcAngle2);
      double height2 = r * Math.Cos(calcAngle2);
      // trans[1] is used below to find the start of the next tooth, which is why teeth is forced to
      // at least 2.
      Transform[] trans = new Transform[teeth];
      // Each step is -2π/teeth, so trans[i] turns tooth i clockwise about the origin, matching the
      // clockwise root arc below.
      double change = (-calcAngle * 4);
      for (int i = 0; i < teeth; ++i) {
        double rot = change * i;
        trans[i] = Transform.Rotation(rot, Point3d.Origin);
      }

      // Right base corner of the tooth centred on +Y; the left corner is its mirror across the YZ
      // plane.
      Point3d sP = new(Math.Max(width2, 0), height2, 0);

      if (shape != 2) {
        Vector3d angledV = new(sP);
        angledV.Unitize();

        // Sets the direction of the tooth's right side. Right-Angled uses +Y turned
        // counterclockwise by π/teeth, Square sides uses +Y so both sides stay parallel, and
        // Angled turns the radial direction of sP by angle·π/2.
        switch (shape) {
          case 3:
            angledV = Vector3d.YAxis;
            angledV.Rotate(Math.PI / teeth, Vector3d.ZAxis);
            break;
          case 1:
            angledV = Vector3d.YAxis;
            break;
          default:
            angledV.Rotate(angle * Math.PI * 0.5, Vector3d.ZAxis);
            break;
        }

        // The side is drawn 2r long and cut by the tip circle of radius r + offset; eP takes the
        // second intersection point the call reports.
        Line angledLine = new(sP, angledV, r * 2);
        Circle tipCircle = new(Plane.WorldXY, r + offset);
        Intersection.LineCircle(angledLine, tipCircle, out _, out _, out _, out Point3d eP);
        // If the side crosses the Y axis, its end is pulled back to where it meets x = 0, so the
        // two mirrored sides meet at a point instead of crossing.
        if (eP.X < 0) {
          Intersection.LinePlane(angledLine, Plane.WorldYZ, out double intersectDom);
          eP = angledLine.PointAt(intersectDom);
        }
        angledLine = new Line(sP, eP);
        // Runs tip to base, while the mirrored copy is reversed to run base to tip, so each tooth
        // reads left side, tip, right side in one direction.
        Curve angledCrv = new LineCurve(eP, sP);
        Curve angledCrvMirror = angledCrv.DuplicateCurve();
        angledCrvMirror.Transform(Transform.Mirror(Plane.WorldYZ));
        angledCrvMirror.Reverse();
        // The tip arc runs from the left tip corner through the top of the tip circle to the right
        // tip corner eP.
        Point3d joinArcP = new(-eP.X, eP.Y, eP.Z);
        Point3d joinArcC = new(0, r + offset, 0);

        // eP2 is the left base corner of the next tooth clockwise. The root arc starts at sP with
        // tangent sP × Z, which points clockwise, and ends at eP2, linking one tooth to the next.
        Point3d eP2 = sP;
        eP2.Transform(Transform.Mirror(Plane.WorldYZ));
        eP2.Transform(trans[1]);
        Curve boundaryCrvBase = new ArcCurve(new Arc(sP, Vector3d.CrossProduct(new Vector3d(sP), Vector3d.ZAxis), eP2));

        // Curves per tooth: two sides, plus a tip arc when the tip has width (eP.X > 0.001), plus
        // a root arc unless width is 2, where eP2 lands on sP. Example: eP.X = 1 and width = 1
        // give 4.
        int groupAmount = 3;
        if (eP.X > 0.001) groupAmount = 4;
        if (width >= 2) groupAmount--;

        // Always four control points per tooth, even in branches that use fewer curves, so the
        // list length is teeth·4.
        Point3d[] controlP = new Point3d[teeth * 4];
        for (int i = 0; i < teeth; ++i) {
          controlP[i * 4] = sP;
          controlP[i * 4 + 1] = eP;
          controlP[i * 4 + 2] = joinArcP;
          controlP[i * 4 + 3] = eP2;
        }
        Curve[] segments = new Curve[teeth * groupAmount];
        // Both branches fill segments tooth by tooth in outline order: left side, tip arc if any,
        // right side, root arc if any.
        if (eP.X > 0.001) {
          Curve joinerCrv = new ArcCurve(new Arc(joinArcP, joinArcC, eP));
          for (int i = 0; i < teeth; i++) {
            if (width >= 2) {
              segments[i * groupAmount] = angledCrvMirror.DuplicateCurve();
              segments[i * groupAmount + 1] = joinerCrv.DuplicateCurve();
              segments[i * groupAmount + 2] = angledCrv.DuplicateCurve();
              segments[i * groupAmount].Transform(trans[i]);
              segments[i * groupAmount + 1].Transform(trans[i]);
              segments[i * groupAmount + 2].Transform(trans[i]);
            } else {
              segments[i * groupAmount] = angledCrvMirror.DuplicateCurve();
              segments[i * groupAmount + 1] = joinerCrv.DuplicateCurve();
              segments[i * groupAmount + 2] = angledCrv.DuplicateCurve();
              segments[i * groupAmount + 3] = boundaryCrvBase.DuplicateCurve();
              segments[i * groupAmount].Transform(trans[i]);
              segments[i * groupAmount + 1].Transform(trans[i]);
              segments[i * groupAmount + 2].Transform(trans[i]);
              segments[i * groupAmount + 3].Transform(trans[i]);
            }
            // Point3d is a value type, so transforming the array element changes only that tooth's
            // stored copy.
            controlP[i * 4].Transform(trans[i]);
            controlP[i * 4 + 1].Transform(trans[i]);
            controlP[i * 4 + 2].Transform(trans[i]);
            controlP[i * 4 + 3].Transform(trans[i]);
          }
        } else {
          for (int i = 0; i < teeth; i++) {
            if (width >= 2) {
              segments[i * groupAmount] = angledCrvMirror.DuplicateCurve();
              segments[i * groupAmount + 1] = angledCrv.DuplicateCurve();
              segments[i * groupAmount].Transform(trans[i]);
              segments[i * groupAmount + 1].Transform(trans[i]);
            } else {
              segments[i * groupAmount] = angledCrvMirror.DuplicateCurve();
              segments[i * groupAmount + 1] = angledCrv.DuplicateCurve();
              segments[i * groupAmount + 2] = boundaryCrvBase.DuplicateCurve();
              segments[i * groupAmount].Transform(trans[i]);
              segments[i * groupAmount + 1].Transform(trans[i]);
              segments[i * groupAmount + 2].Transform(trans[i]);
            }
            controlP[i * 4].Transform(trans[i]);
            controlP[i * 4 + 1].Transform(trans[i]);
            controlP[i * 4 + 2].Transform(trans[i]);
            controlP[i * 4 + 3].Transform(trans[i]);
          }
        }

        // Segments are appended in array order, which follows the outline, so each starts where
        // the previous one ended.
        PolyCurve centreLine = new PolyCurve();
        for (int i = 0; i < segments.Length; i++) {
          centreLine.AppendSegment(segments[i]);
        }
        DA.SetDataList(0, segments);
        DA.SetData(1, centreLine);
        DA.SetDataList(2, controlP);
      } else {//Flat sides
        // The flat style ignores angle and offset. Each tooth is an arc of the base circle from
        // the mirrored corner through (0, r) to sP, then a straight chord to the next tooth's
        // mirrored corner.
        Point3d pointMirror = new(-sP.X, sP.Y, sP.Z);
        Point3d pointMirror2 = pointMirror;
        pointMirror2.Transform(trans[1]);
        Point3d arcCen = new(0, r, 0);
        Curve boundaryCrvBase = new ArcCurve(new Arc(pointMirror, arcCen, sP));
        Curve boundaryCrvBase2 = new LineCurve(sP, pointMirror2);

        // arcCen is kept as the fourth control point; it is the arc's middle point on the base
        // circle, not its centre.
        Point3d[] controlP = new Point3d[teeth * 4];
        for (int i = 0; i < teeth; ++i) {
          controlP[i * 4] = sP;
          controlP[i * 4 + 1] = pointMirror;
          controlP[i * 4 + 2] = pointMirror2;
          controlP[i * 4 + 3] = arcCen;
        }
        Curve[] segments = new Curve[teeth * 2];
        for (int i = 0; i < teeth; ++i) {
          segments[i * 2] = boundaryCrvBase.DuplicateCurve();
          segments[i * 2 + 1] = boundaryCrvBase2.DuplicateCurve();
          segments[i * 2].Transform(trans[i]);
          segments[i * 2 + 1].Transform(trans[i]);
          controlP[i * 4].Transform(trans[i]);
          controlP[i * 4 + 1].Transform(trans[i]);
          controlP[i * 4 + 2].Transform(trans[i]);
          controlP[i * 4 + 3].Transform(trans[i]);
        }
        PolyCurve centreLine = new PolyCurve();
        for (int i = 0; i < segments.Length; i++) {
          centreLine.AppendSegment(segments[i]);
        }
        DA.SetDataList(0, segments);
        DA.SetData(1, centreLine);
        DA.SetDataList(2, controlP);
      }
      // Fixed text sent to Notes on every solve, whatever the inputs or style.
      string notes = "'angle' and 'extend' work as ratios, not as specific values (e.g. 0-1.0 basis)\r\n" +
                    "The 'angle' determines the different varients: \r\n" +
                    "if 'angle' < -1, there are no teeth, just flat sides\r\n" +
                    "if 'angle' > 1, the teeth sides are parallel to each other\r\n" +
                    "if 'angle' == 0, the teeth sides are perpendicular to the circle\r\n" +
                    "if 'angle' is between -1 and 1, the teeth sides are angled\r\n\r\n" +
                    "Also, 'extend' increases/decreases the gap size";
      DA.SetData(3, notes);
    }

    protected override System.Drawing.Bitmap Icon => ID_Tools.Properties.Resources.Cog;

    public override Guid ComponentGuid => new("33B66A3D-D5F8-4C25-A369-F2BB86D4B710");
  }
}
