/*
 * Draws a pill or race-track outline in the XY plane from overall X and Y sizes. The smaller size
 * sets the end radius and the difference sets the straight length. SolveInstance uses two half
 * circles when the straight length is zero. Otherwise it builds sharp arcs and lines, or one of
 * three smoothed spline versions chosen by the ratio of straight length to radius. Every builder
 * lays the shape along X, centred on the origin, and one transform chosen from Orient then places
 * both the curves and the two pivot points.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Windows.Forms;
using ID_Tools_Library;

namespace ID_Tools;
public class Pill : GH_Component
{
    private bool smooth = false;
    private bool p_width = false;

    public Pill()
        : base("Pill", "Pill", "Create a Pill or Race-track shape", "Design", "2D Shapes")
    {
    }

    protected override string HelpDescription => @"<html><body><h1>Pill Help</h1><p>Creates a Pill or Race-track shape based on X and Y dimensions.</p><p><b>Inputs:</b></p><ul><li><b>X / Y:</b> The primary dimensions of the pill.</li><li><b>Orient:</b> Rotates the pill to different positions (0–5).</li></ul><p><b>Options:</b></p><ul><li><b>Smooth:</b> Toggles between sharp geometric corners and smooth, continuous curves.</li><li><b>Pivot Width:</b> Adjusts the length of the straight section relative to the dimensions.</li></ul></body></html>";

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("X", "x", "The X dimension", GH_ParamAccess.item, 8.5);
        pManager.AddNumberParameter("Y", "y", "The Y dimension", GH_ParamAccess.item, 2.5);
        // This input has no default, so an unconnected Orient makes GetData fail and SolveInstance
        // picks a value from the proportions.
        pManager.AddIntegerParameter("Orient", "o", "The orientation of the Pill", GH_ParamAccess.item);

        //Makes the input optional
        for (int i = 0; i < pManager.ParamCount; i++)
        {
            pManager[i].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Curves", "curves", "Individual curves", GH_ParamAccess.list);
        pManager.AddGenericParameter("Joined", "joined", "Joined curves", GH_ParamAccess.item);
        pManager.AddGenericParameter("Pivots", "pivots", "Pivot Points at the centres of the arcs", GH_ParamAccess.list);

        pManager.HideParameter(1);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        Menu_AppendItem(menu, "Smooth", (s, e) => { RecordUndoEvent("Smooth Toggle"); smooth = !smooth; ExpireSolution(true); }, true, smooth);
        Menu_AppendItem(menu, "Pivot Width", (s, e) => { RecordUndoEvent("P_width Toggle"); p_width = !p_width; ExpireSolution(true); }, true, p_width);
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetBoolean("smooth", smooth);
        writer.SetBoolean("p_width", p_width);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        reader.TryGetBoolean("smooth", ref smooth);
        reader.TryGetBoolean("p_width", ref p_width);
        return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        double X = 8.5;
        double Y = 2.5;
        int orient = 0;

        DA.GetData(0, ref X);
        DA.GetData(1, ref Y);

        // With the defaults X 8.5 and Y 2.5, radius is 1.25 and rect is 6, so the total length
        // rect + 2 × radius is 8.5.
        bool rotate = (Y > X) ? true : false;
        double radius = rotate ? X * 0.5 : Y * 0.5;
        double rect = rotate ? Y - X : X - Y;

        // Pivot Width makes the straight section the whole larger size, so the default outline
        // grows to 8.5 + 2.5 = 11 long.
        if (p_width) rect = rotate ? Y : X;

        // Without an Orient input, tall shapes get orient 1, the quarter turn that stands the
        // X-built shape upright. A value that is supplied is used as given.
        if (!DA.GetData(2, ref orient)) orient = rotate ? 1 : 0;

        // Negative values keep their sign, match no case below and leave the identity move.
        orient %= 6;

        Curve[] joinedCurves = new Curve[4];
        PolyCurve joined = new PolyCurve();

        Transform move = Transform.Translation(0, 0, 0);
        // Shifts right by half the straight length, so the left pivot lands on the origin.
        Transform movePivotWidth = Transform.Translation(rect * 0.5, 0, 0);

        // In each product the right-hand translation applies first. Orients 3 to 5 slide the left
        // pivot to the origin, then swing the shape about it by 270°, 180° or 90°. Orient 2 only
        // slides, and orient 1 turns the centred shape.
        if (orient == 1) move = Transform.Rotation(Math.PI * 0.5, Point3d.Origin);
        else if (orient == 2) move = movePivotWidth;
        else if (orient == 3) move = (Transform.Rotation(Math.PI * 1.5, Point3d.Origin) * movePivotWidth);
        else if (orient == 4) move = (Transform.Rotation(Math.PI * 1, Point3d.Origin) * movePivotWidth);
        else if (orient == 5) move = (Transform.Rotation(Math.PI * 0.5, Point3d.Origin) * movePivotWidth);


        // The pivots are the end-arc centres at ±rect/2 on X. They are output before the circle
        // branch, so they exist in every case.
        Point3d[] orientPts = { new Point3d(-rect * 0.5, 0, 0), new Point3d(rect * 0.5, 0, 0) };

        ID_Tools_Class.TransformGeos(orientPts, move);
        DA.SetDataList(2, orientPts);

        Curve[] crvs;
        // If the shape is a circle
        if (rect == 0)
        {

            // Reached only when rect is exactly 0, for example X equal to Y with Pivot Width off.
            // The move is skipped because with rect 0 every orient is a rotation about the origin,
            // the circle's centre.
            crvs = circle(radius, out Point3d[] cnlPts);

            joined.AppendSegment(crvs[0]);
            joined.AppendSegment(crvs[1]);

            DA.SetDataList(0, crvs);
            DA.SetData(1, joined);

            return;
        }

        else if (smooth)
        {
            // Below 1.2 uses the tiny builder, below 1.4 the small one, and anything higher the
            // general one. The defaults give 6 / 1.25 = 4.8.
            double proportion = rect / radius;
            if (proportion < 1.2) joinedCurves = tiny_smooth_pill(rect, radius, out Point3d[] _);
            else if (proportion < 1.4) joinedCurves = small_smooth_pill(rect, radius, out Point3d[] _);
            else joinedCurves = smooth_pill(rect, radius, out Point3d[] _);
        }
        else
        {
            joinedCurves = pill(rect, radius, out Point3d[] _);
        }

        // The orient transform is applied once after building, so the builders only work in the
        // centred, X-aligned frame.
        ID_Tools_Class.TransformGeos(joinedCurves, move);

        for (int i = 0, l = joinedCurves.Length; i < l; i++) joined.AppendSegment(joinedCurves[i]);

        DA.SetDataList(0, joinedCurves);
        DA.SetData(1, joined);
    }

    private Curve[] pill(double rect, double radius, out Point3d[] points)
    {
        // From here rect is half the straight length, so the corners sit at (±rect, ±radius).
        rect *= 0.5;
        Point3d[] pts = {
            new(-rect, -radius, 0),
            new(-rect, radius, 0),
            new(rect, radius, 0),
            new(rect, -radius, 0)
        };
        points = pts;
        // Each Arc takes a start point, start tangent and end point. The left arc leaves
        // bottom-left heading -X and bulges left, and the right arc leaves top-right heading +X.
        return new Curve[] {
            new ArcCurve(new Arc(pts[0], -Vector3d.XAxis, pts[1])),
            new LineCurve(pts[1], pts[2]),
            new ArcCurve(new Arc(pts[2], Vector3d.XAxis, pts[3])),
            new LineCurve(pts[3],pts[0])
        };
    }

    private Curve[] tiny_smooth_pill(double rect, double radius, out Point3d[] points)
    {
        rect *= 0.5;

        // Left-end profile in unit-radius coordinates. It is scaled by radius, then shifted by
        // -(rect - 0.2 × radius).
        double start = 0.0;
        double first = -0.35;
        double second = -0.8;
        double last = -1.6;

        Point3d[] pts = {

                new ( first, -1, 0),  // 1
                new ( second, -1, 0),  // 2
                new ( last, 0, 0),  //3
                new ( second, 1, 0),
                new ( first, 1, 0),
        };
        Transform s = Transform.Scale(Point3d.Origin, radius);
        Transform t = Transform.Translation(-(rect + radius * -0.2), 0, 0);

        ID_Tools_Class.TransformGeos(pts, s);
        ID_Tools_Class.TransformGeos(pts, t);

        // The thirteen points are the bottom centre, five left-end points, the top centre, the
        // same five turned 180° for the right end, and the bottom centre again. This closes the
        // loop and makes it point-symmetric about the origin.
        Point3d[] ctr_pts = new Point3d[13];
        for (int i = 0; i < 5; i++)
        {
            ctr_pts[i + 1] = pts[i];
            ctr_pts[i + 7] = pts[i];
            ctr_pts[i + 7].Transform(Transform.Rotation(Math.PI, Point3d.Origin));
        }
        ctr_pts[0] = new Point3d(start, -radius, 0);
        ctr_pts[6] = new Point3d(start, radius, 0);
        ctr_pts[12] = ctr_pts[0];

        Curve crv = Curve.CreateControlPointCurve(ctr_pts, 6);
        BoundingBox bbox = crv.GetBoundingBox(true);

        //Scale the length of the curve to fit the rectangle width
        double s_length = ((rect + radius) * 2) / (bbox.Max.X - bbox.Min.X);
        // Scaling about the origin along X only sets the width to the full length 2 × (rect +
        // radius). For example, a straight length of 1 with radius 1 gives a target width of 3.
        crv.Transform(Transform.Scale(Plane.WorldXY, s_length, 1, 1));


        // The seam moves to the curve point nearest (0, -1, 0) before the closed curve is split at
        // its parameter midpoint.
        crv.ClosestPoint(new Point3d(0, -1, 0), out double close);

        crv.ChangeClosedCurveSeam(close);

        crv.Split(crv.Domain.Mid);

        Curve[] splitCrvs = crv.Split(crv.Domain.Mid);

        points = new[] {
            new Point3d(-rect, -radius, 0),
            new Point3d(-rect, radius, 0),
            new Point3d(rect, radius, 0),
            new Point3d(rect, -radius, 0)
        };

        return splitCrvs;
    }

    private Curve[] small_smooth_pill(double rect, double radius, out Point3d[] points)
    {
        rect *= 0.5;

        points = new[] {
            new Point3d(-rect, -radius, 0),
            new Point3d(-rect, radius, 0),
            new Point3d(rect, radius, 0),
            new Point3d(rect, -radius, 0)
        };

        // Seven profile points, including the centre-line points at start, shifted by -(rect - 0.4
        // × radius). No width fitting follows.
        double start = -0.1;
        double first = -0.55;
        double second = -1.0;
        double last = -1.81;

        Point3d[] pts = {
                new ( start, -1, 0),
                new ( first, -1, 0),  // 1
                new ( second, -1, 0),  // 2
                new ( last, 0, 0),  //3
                new ( second, 1, 0),
                new ( first, 1, 0),
                new ( start, 1, 0)
        };

        Transform s = Transform.Scale(Point3d.Origin, radius);
        Transform t = Transform.Translation(-(rect + radius * -0.4), 0, 0);

        ID_Tools_Class.TransformGeos(pts, s);
        ID_Tools_Class.TransformGeos(pts, t);

        // Resizing keeps the first seven points. Slots 7 to 13 take their 180° turned copies, and
        // slot 14 repeats the first point to close the loop.
        Array.Resize(ref pts, 15);
        for (int i = 0; i < 7; i++)
        {
            pts[i + 7] = pts[i];
            pts[i + 7].Transform(Transform.Rotation(Math.PI, Point3d.Origin));
        }
        pts[14] = pts[0];

        Curve crv = Curve.CreateControlPointCurve(pts, 6);

        crv.ClosestPoint(new Point3d(0, -1, 0), out double close);

        crv.ChangeClosedCurveSeam(close);

        crv.Split(crv.Domain.Mid);

        return crv.Split(crv.Domain.Mid);
    }

    private Curve[] smooth_pill(double rect, double radius, out Point3d[] points)
    {
        rect *= 0.5;

        // The math here is specific to this smoothed shape
        double start = 1.4;
        double first = 0.34;
        // second and third sit 1/1.4 and 1/2.8 of the start-to-first span past first: about 1.097
        // and 0.719.
        double second = (start - first) / 1.4 + first;
        double third = (start - first) / 2.8 + first;
        double last = -0.74;

        Point3d[] pnts = {

                new ( start, -1, 0),
                new ( second, -1, 0),
                new ( third, -1, 0),
                new ( first, -1, 0),
                new ( last, 0, 0),
                new ( first, 1, 0),
                new ( third, 1, 0),
                new ( second, 1, 0),
                new ( start, 1, 0)
        };

        // An open left-end curve from (1.4, -1) round the bulge toward -0.74 to (1.4, 1). The
        // straight sides are added later as lines.
        Curve crv = Curve.CreateControlPointCurve(pnts, 6);

        // Moves the curve so it, Starts at X = 0
        double first_move = -crv.GetBoundingBox(true).Min.X;
        // Moving the leftmost point to x = 0 before scaling about the origin keeps it at 0, so the
        // next translation puts it at -(rect + radius).
        crv.Transform(Transform.Translation(first_move, 0, 0));

        crv.Transform(Transform.Scale(Point3d.Origin, radius));

        crv.Transform(Transform.Translation(-(rect + radius), 0, 0));

        Curve[] crvs = new Curve[4];
        crvs[0] = crv;
        crvs[2] = crv.DuplicateCurve();
        // The right end is the left end turned 180°. The two lines join the end of one to the
        // start of the other, so the four curves close in the order returned.
        crvs[2].Transform(Transform.Rotation(Math.PI, Point3d.Origin));
        crvs[1] = new LineCurve(crvs[0].PointAtEnd, crvs[2].PointAtStart);
        crvs[3] = new LineCurve(crvs[2].PointAtEnd, crvs[0].PointAtStart);

        points = new[] {
            new Point3d(-rect, -radius, 0),
            new Point3d(-rect, radius, 0),
            new Point3d(rect, radius, 0),
            new Point3d(rect, -radius, 0)
        };

        return crvs;
    }

    private Curve[] circle(double radius, out Point3d[] points)
    {
        Point3d[] pts = {
            new Point3d(0, -radius, 0),
            new Point3d(0, radius, 0)
        };
        points = pts;

        // The first half circle leaves bottom heading -X and bulges left, and the second returns
        // on the right.
        return new Curve[] {
                new ArcCurve(new Arc(pts[0], -Vector3d.XAxis, pts[1])),
                new ArcCurve(new Arc(pts[1], Vector3d.XAxis, pts[0])),
        };
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.Pill;
    public override Guid ComponentGuid => new Guid("9B36CBA4-AC1D-44A2-8A6B-FB76984230EA");
}
