/*
 * Builds a regular polygon in world XY centred on the origin, with sharp vertices or with each
 * corner replaced by a blend, arc or chamfer chosen from the menu and saved with the document. The
 * solve builds one corner curve and one straight side at the top vertex, and can scale them so the
 * corner meets the construction circle. It then rotates copies about the origin to fill every
 * corner and side. A zero fillet gives plain lines; a trim of half a side or more gives the
 * circle.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;

namespace ID_Tools
{
  public class Polygon : GH_Component
  {
    /// <summary>
    /// Corner type, indexing labels: 0 curvature blend, 1 circular arc, 2 chamfer, 3 curvature
    /// blend with a side-count-scaled trim and blend factor 0.64.
    /// </summary>
    int shape = 0;
    private readonly string[] labels = { "C2 Corners", "Arc Corners", "Chamfered Corners", "C2 Arc Corners" };
    public Polygon() : base(
      "Polygon", 
      "Polygon", 
      "Create a polygon with sharp, rounded or chamfered corners",
      "Design", 
      "2D Shapes")
    { }

    protected override string HelpDescription { get {
        return @"<html><body><h1>Polygon Help</h1><p>Creates a regular polygon based on a radius and number of sides, with customizable corner treatments.</p>" +
               "<ul><li><b>Fillets & Blends:</b> Create smooth, rounded corners with adjustable size and curvature.</li>" +
               "<li><b>Arcs:</b> Create perfectly circular corner joints.</li>" +
               "<li><b>Chamfers:</b> Create flat, angled corners.</li>" +
               "<li><b>C2 Corners:</b> Provide smooth, high-continuity transitions for organic shapes.</li></ul>" +
               "<p>Outputs include the construction circle, joined curves, individual segments, fillet centers, and vertex points.</p></body></html>";
      } }
    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("Radius", "radius", "Radius of the construction circle", GH_ParamAccess.item, 5.0);
      pManager.AddIntegerParameter("Sides", "sides", "Number of sides", GH_ParamAccess.item, 5);
      pManager.AddNumberParameter("Fillet", "fillet", "Corner fillets", GH_ParamAccess.item, 0.0);
      pManager.AddNumberParameter("Blend", "blend", "Corner fillet blends", GH_ParamAccess.item, 0.72);
      pManager.AddBooleanParameter("Match", "match", "Match the dimensions of the construction circle", GH_ParamAccess.item, false);


      for (int i = 0; i < pManager.ParamCount; i++)
      {
        pManager[i].Optional = true;
      }

    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddCurveParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
      pManager.AddCurveParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
      pManager.AddCircleParameter("Circle", "circle", "The construction circle", GH_ParamAccess.item);
      pManager.AddPointParameter("Centres", "centres", "The centres of the fillets", GH_ParamAccess.list);
      pManager.AddPointParameter("Points", "points", "Description", GH_ParamAccess.list);

      pManager.HideParameter(1);
    }
    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);
      for (int i = 0; i < labels.Length; i++)
      {
        int idx = i;
        Menu_AppendItem(menu, labels[idx], (s, e) => 
        {

          if (shape == idx) return;
          RecordUndoEvent("Corner Type Change");
          shape = idx;
          ExpireSolution(true);

        }, true, shape == idx);
      }
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetInt32("s", shape);
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      reader.TryGetInt32("s", ref shape);
      return base.Read(reader);
    }

    /// <summary>
    /// Logistic curve L / (1 + e^(-k(x - x0))); with the defaults, 3 sides give about 1.08, 5 sides
    /// about 1.52, and large counts approach 2.
    /// </summary>
    public static double Logistic(double x, double L = 2, double k = 0.5, double x0 = 2.7) { return L / (1 + Math.Exp(-k * (x - x0))); }
    protected override void SolveInstance(IGH_DataAccess DA)
    {

      double rad = 0;
      double fillet = 0.0;
      double blend = 0.0;
      int sides = 5;
      bool match = false;


      DA.GetData(0, ref rad);
      DA.GetData(1, ref sides);
      DA.GetData(2, ref fillet);
      DA.GetData(3, ref blend);
      DA.GetData(4, ref match);

      if (sides < 2) { sides = 2; }

      double rotation_angle = (Math.PI * 2) / sides;

      // The fillet is taken as a corner radius and turned into the cut-back along each side from
      // the vertex: radius times tan of half the turning angle. For 6 sides a radius of 1 becomes
      // about 0.577; for 4 sides it is unchanged.
      if (fillet > 0) { fillet = Math.Tan(rotation_angle * 0.5) * fillet; }

      Circle cir = new Circle(rad);
      DA.SetData(2, cir);

      Point3d[] pts = new Point3d[sides];

      // Vertices start at (0, rad) and advance clockwise because X uses sine. With 4 sides this
      // gives a diamond, which is later rotated by 45° into an axis-aligned square.
      for (int i = 0; i < sides; i++)
      {
        double angle = rotation_angle * i;
        pts[i].X = Math.Sin(angle) * rad;
        pts[i].Y = Math.Cos(angle) * rad;
        pts[i].Z = 0;
      }

      Vector3d uvec = (pts[0] - pts[1]);
      // seg is the side length, 2·rad·sin(π/sides). For radius 5 and 5 sides it is about 5.88, so
      // cuts of about 2.94 or more return the circle.
      double seg = uvec.Length;


      //the initial simple result

      Curve[] crvs;
      PolyCurve pcrv;

      if (fillet == 0) 
      { crvs = simple_poly(pts, out pcrv);
        DA.SetDataList(0, crvs);
        DA.SetData(1, pcrv);
        DA.SetDataList(4, pts);
        return; 
      }

      // Each side is trimmed at both ends, so from half a side on no straight part is left, and
      // the circle is returned in place of the polygon.
      if (fillet >= seg * 0.5) 
      { 
        DA.SetDataList(0, new Circle[] { cir });
        DA.SetData(1, cir);
        DA.SetDataList(4, pts);
        return; 
      }


      Vector3d rvec = pts[1] - pts[0];
      rvec.Unitize();
      Point3d tan = new Point3d(pts[0].X + rvec.X * fillet, pts[0].Y + rvec.Y * fillet, pts[0].Z + rvec.Z * fillet);
      // pts[0] lies on the Y axis and the polygon is symmetric about it, so negating X gives the
      // matching cut point on the side towards the last vertex.
      Point3d xtan = new Point3d(-tan.X, tan.Y, tan.Z);
      Point3d ltan = new Point3d(pts[1].X - rvec.X * fillet, pts[1].Y - rvec.Y * fillet, pts[1].Z - rvec.Z * fillet);

      if (sides == 4)
      {
        Transform xrot = Transform.Rotation(Math.PI * 0.25, Point3d.Origin);
        tan.Transform(xrot);
        xtan.Transform(xrot);
        ltan.Transform(xrot);

        for (int i = 0; i < 4; i++) { pts[i].Transform(xrot); }
      }


      // The arc leaves xtan heading towards the vertex and ends at tan, so it is tangent to both
      // sides and its centre is the fillet centre.
      Arc arch_fillet = new Arc(xtan, xtan - pts[pts.Length - 1], tan);
      Point3d fcen = arch_fillet.Center;
      Curve lnxt = new LineCurve(xtan, pts[pts.Length - 1]);
      // lnlt is the straight remainder of side 0–1, running from near vertex 1 to tan, so it ends
      // where the corner curve starts.
      Curve lnlt = new LineCurve(ltan, tan);


      Curve flt = new LineCurve(tan, xtan);

      // The blend joins the end of lnlt to the start of lnxt, giving a corner curve from tan to
      // xtan that matches curvature with both sides. Shape 2 keeps the chamfer line.
      if (shape == 0) { flt = Curve.CreateBlendCurve(lnlt, lnxt, BlendContinuity.Curvature, blend, blend); }
      else if (shape == 1) { flt = new ArcCurve(new Arc(tan, pts[0] - tan, xtan)); }
      else if (shape == 3) { fillet *= Logistic(sides, 2, 0.5, 2.7); if(fillet > seg * 0.5) { fillet = seg * 0.5; }; blend = 0.64;

        // For shape 3 the cut has been scaled by Logistic(sides) and capped at half a side, so the
        // cut points, centre and side lines are rebuilt from it.
        rvec = pts[1] - pts[0];
        rvec.Unitize();
        tan = new Point3d(pts[0].X + rvec.X * fillet, pts[0].Y + rvec.Y * fillet, pts[0].Z + rvec.Z * fillet);
        var xvec = pts[pts.Length - 1] - pts[0]; xvec.Unitize(); xtan = pts[0] + xvec * fillet;
        fcen = new Arc(xtan, xtan - pts[pts.Length - 1], tan).Center;
        ltan = new Point3d(pts[1].X - rvec.X * fillet, pts[1].Y - rvec.Y * fillet, pts[1].Z - rvec.Z * fillet);

        lnxt = new LineCurve(xtan, pts[pts.Length - 1]);
        lnlt = new LineCurve(ltan, tan);




        flt = Curve.CreateBlendCurve(lnlt, lnxt, BlendContinuity.Curvature, blend, blend);

      }


      // The distance of the middle of the corner curve from the centre. Match scales by rad
      // divided by this value so the corner reaches the construction circle.
      double cir_rad = flt.PointAt(flt.Domain.Mid).DistanceTo(Point3d.Origin);

      if(shape == 2) { cir_rad = tan.DistanceTo(Point3d.Origin); }
      // For a chamfer, tan lies on a side inside the circle, so cir_rad is below rad and Match
      // scales outward by more than 1.
      double scale_factor = rad / cir_rad;
      if (match) 
      {
        // Only the pieces copied below are scaled; pts and the circle keep their size.
        Transform scale = Transform.Scale(Point3d.Origin, scale_factor);
        flt.Transform(scale);
        lnlt.Transform(scale);
        fcen.Transform(scale);
      }

      Curve[] crvd = new Curve[sides * 2];
      Point3d[] fcens = new Point3d[sides];


      Transform xform = Transform.Rotation(rotation_angle, Point3d.Origin);
      for (int i = 0; i < sides; i++)
      {
        crvd[i * 2] = flt.DuplicateCurve();
        // Corner i goes to slot 2i and side i to slot 2i - 1, which wraps to the last slot for i =
        // 0. Each counterclockwise rotation moves the pieces to the previous vertex, so every
        // piece ends where the next begins. For 5 sides, corners fill slots 0, 2, 4, 6 and 8, and
        // sides fill 9, 1, 3, 5 and 7.
        crvd[(i * 2 + sides * 2 - 1) % (sides * 2)] = lnlt.DuplicateCurve();
        fcens[i] = fcen;
        flt.Transform(xform);
        lnlt.Transform(xform);
        fcen.Transform(xform);
      }

      PolyCurve pc = new PolyCurve();
      for (int i = 0; i < sides * 2; i++)
      {
        pc.AppendSegment(crvd[i]);
      }

      DA.SetDataList(0, crvd);
      DA.SetData(1, pc);
      DA.SetData(2, cir);
      DA.SetDataList(3, fcens);
      DA.SetDataList(4, pts);


    }

    /// <summary>
    /// Joins each point to the next, wrapping the last back to the first, and returns those lines
    /// plus one polycurve made of them.
    /// </summary>
    Curve[] simple_poly(Point3d[] pts, out PolyCurve pc)
    {
      PolyCurve pc_ = new PolyCurve();
      int c = pts.Length;
      Curve[] crvs = new Curve[c];
      for (int i = 0; i < c; i++)
      {
        crvs[i] = new LineCurve(pts[i], pts[(i + 1) % c]);
        pc_.AppendSegment(crvs[i]);
      }
      pc = pc_;
      return crvs;
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.Polygon;

    public override Guid ComponentGuid => new Guid("D33A122C-9494-4AB6-8CD3-AFA71802572A");
  }
}
