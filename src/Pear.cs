/*
 * Builds a closed pear outline in the XY plane from two circles on the Y axis, circle A above the
 * origin and circle B below, joined by their outer tangent lines. SolveInstance finds the tangent
 * points from the radius difference and the centre distance, and builds two arcs and two lines. It
 * then shifts and rotates them about the origin according to Orient. When one circle lies inside
 * the other, it outputs the two circles instead.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Windows.Forms;
using ID_Tools_Library;

namespace ID_Tools;
public class Pear : GH_Component
{
    private int position = 1;
    private readonly string[] labels = { "Left", "Centre", "Right" };

    public Pear()
        : base("Pear", "Pear", "Description",
            "Design", "2D Shapes")
    {
    }

    protected override string HelpDescription => @"<html><body><h1>Pear Help</h1><p></p></body> </html>";

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Radius A", "radius_A", "Description", GH_ParamAccess.item, 1);
        pManager.AddNumberParameter("Radius B", "radius_B", "Description", GH_ParamAccess.item, 2.5);
        pManager.AddNumberParameter("Gap", "gap", "Description", GH_ParamAccess.item, 4);
        pManager.AddIntegerParameter("Orient", "orient", "Description", GH_ParamAccess.item, 0);

        //Makes the input optional
        for (int i = 0; i < pManager.ParamCount; i++)
        {
            pManager[i].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddCurveParameter("Curves", "curves", "Description", GH_ParamAccess.list);
        pManager.AddCurveParameter("Joined", "joined", "Description", GH_ParamAccess.item);
        pManager.AddPointParameter("Centres", "centres", "Description", GH_ParamAccess.list);
        pManager.AddPointParameter("Gap Points", "gap_pts", "Description", GH_ParamAccess.list);

        pManager.HideParameter(1);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        for (int i = 0; i < labels.Length; i++)
        {
            // The copy gives each handler its own index. The for-loop variable is shared, so
            // without it every lambda would see its final value of 3.
            int idx = i;
            Menu_AppendItem(menu, labels[idx], (s, e) =>
            {
                // Re-selecting the current label returns early, so no undo step or recompute
                // happens.
                if (position == idx) return;
                RecordUndoEvent("Change Shape Type");
                position = idx;
                ExpireSolution(true);
            }, true, position == idx);
        }
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetInt32("position", position);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        reader.TryGetInt32("position", ref position);
        return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // The locals start at the input defaults because GetData leaves them unchanged when it
        // fails.
        double radius_A = 1;
        double radius_B = 2.5;
        double gap = 4;
        int orient = 0;

        DA.GetData(0, ref radius_A);
        DA.GetData(1, ref radius_B);
        DA.GetData(2, ref gap);
        DA.GetData(3, ref orient);

        // When |rA - rB| >= gap, one circle contains or touches the other from inside, so no outer
        // tangent exists and Asin would get a value outside -1..1. For example, rA 1, rB 2.5 and
        // gap 1.5 take this branch.
        if (Math.Abs(radius_A - radius_B) >= gap)
        {
            gap *= 0.5;
            // The upper centre is set on output 2 and the lower centre on output 3, each as a
            // single item.
            DA.SetData(2, new Point3d(0, gap, 0));
            DA.SetData(3, new Point3d(0, -gap, 0));


            Curve[] circles = new ArcCurve[]
            {
            new ArcCurve(new Circle(new Point3d(0, gap, 0), radius_A)),
            new ArcCurve(new Circle(new Point3d(0, -gap, 0), radius_B))
            };


            DA.SetDataList(0, circles);
            return;
        }

        // Keeps non-negative Orient values in 0 to 7. A negative value keeps its sign, matches no
        // case below and leaves the shape untransformed.
        orient %= 8;

        double hyp = gap;

        // Angle between the X axis and the radius to each tangent point. The defaults give
        // Asin(1.5 / 4) ≈ 0.384 rad, so cos ≈ 0.927 and sin = 0.375.
        double angle = Math.Asin((radius_B - radius_A) / hyp);

        double A_S_X = Math.Cos(angle) * radius_A;
        double A_S_y = Math.Sin(angle) * radius_A;
        double B_S_X = Math.Cos(angle) * radius_B;
        double B_S_y = Math.Sin(angle) * radius_B;

        // From here gap holds half the centre distance, so A is centred at (0, gap) and B at (0,
        // -gap).
        gap *= 0.5;

        // Both circles use the same normal direction, which gives the outer tangents. With the
        // defaults the points are pt_1 (-0.927, 2.375), pt_3 (0.927, 2.375), pt_2 (-2.318,
        // -1.0625) and pt_4 (2.318, -1.0625).
        Point3d pt_1 = new Point3d(-A_S_X, gap + A_S_y, 0);
        Point3d pt_2 = new Point3d(-B_S_X, -(gap - B_S_y), 0);
        Point3d pt_3 = new Point3d(A_S_X, gap + A_S_y, 0);
        Point3d pt_4 = new Point3d(B_S_X, -gap + B_S_y, 0);

        // The top of A and the bottom of B are the middle points of the three-point arcs, so each
        // arc takes the outer side.
        Point3d ctr_arc_1 = new Point3d(0, radius_A + gap, 0);
        Point3d ctr_arc_2 = new Point3d(0, -radius_B - gap, 0);

        // Each segment starts where the previous one ends, which lets them be appended to one
        // PolyCurve below.
        Curve[] crvs = new Curve[]
        {
            new Arc(pt_1, ctr_arc_1, pt_3).ToNurbsCurve(),
            new Line(pt_3, pt_4).ToNurbsCurve(),
            new Arc(pt_4, ctr_arc_2, pt_2).ToNurbsCurve(),
            new Line(pt_2, pt_1).ToNurbsCurve()
        };

        Transform move = Transform.Translation(0, gap, 0);
        Transform rotate = Transform.Rotation(0, Point3d.Origin);

        // Orient 0 leaves the shape as built and 1 only shifts it. Orient 2 turns it a quarter
        // turn. Orients 3 to 7 shift it up by half the gap, then rotate it by (7 - orient) quarter
        // turns; 7 instead gets its own shift and no turn.
        if (orient < 3)
        { move = Transform.Translation(0, 0, 0); }
        if (orient == 1)
        { move = Transform.Translation(0, gap * 0.5 - radius_B, 0); }
        if (orient == 2)
        { rotate = Transform.Rotation(Math.PI * 0.5, Point3d.Origin); }
        else if (orient > 1)
        { rotate = Transform.Rotation(Math.PI * (7 - orient) * 0.5, Point3d.Origin); }
        if (orient == 7)
        { move = Transform.Translation(0, gap - radius_B, 0); }

        Point3d[] cnlPts = {
            new Point3d(0, gap, 0),
            new Point3d(0, -gap, 0),
            new Point3d(0, gap - radius_A, 0),
            new Point3d(0, -gap + radius_B, 0)
        };


        for (int i = 0; i < 4; i++)
        {
            // Translation comes before rotation, so the shape turns about the origin from its
            // shifted place. With the defaults and orient 5, the upper centre goes from (0, 2) to
            // (0, 4) to (0, -4).
            cnlPts[i].Transform(move);
            cnlPts[i].Transform(rotate);

            crvs[i].Transform(move);
            crvs[i].Transform(rotate);
        }

        PolyCurve joined = new PolyCurve();

        // Appending in build order keeps the joined curve continuous and closed.
        for (int i = 0; i < 4; i++) { joined.AppendSegment(crvs[i]); }

        Point3d[] cnl_points = { cnlPts[0], cnlPts[1] };
        Point3d[] gap_points = { cnlPts[2], cnlPts[3] };

        DA.SetDataList(0, crvs);
        DA.SetData(1, joined);
        DA.SetDataList(2, cnl_points);
        DA.SetDataList(3, gap_points);
    }


    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.Pear;


    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("5F9169B7-E804-4082-86DC-8D6DE0EB5E73");
}
