/*
 * Builds a revolved cylinder or cone solid with smooth, arced or chamfered edges at its two ends.
 * SolveInstance reads the radii, height, section count, fillet and blend lists and fills in
 * defaults. It then clamps the fillet sizes to fit and draws a side profile of up to three curves
 * in the YZ plane at positive Y. Each profile curve is revolved about the Z axis once per section,
 * planar caps are added, and all pieces are joined into one Brep. The corner type, capping and
 * centring are fields set from the context menu and saved with the document.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using ID_Tools_Library;
using System.Windows.Forms;

namespace ID_Tools
{
    public class Cylinder : GH_Component
    {

        /// <summary>
        /// Corner type index into labels: 0 is a blend, 1 an arc, 2 a chamfer, and 3 a blend with a
        /// fixed factor and enlarged fillets. SolveInstance reduces it modulo 4 before use.
        /// </summary>
        int shape;
        /// <summary>
        /// When set, the profile, circles and caps are shifted down by half the height, so the
        /// solid straddles the XY plane.
        /// </summary>
        bool centre;
        List<Point3d> pt_list = new List<Point3d>();
        readonly string[] labels = new[]
        {
          "C2 Corners",
          "Arc Corners",
          "Chamfered Corners",
          "C2 Arc Corners",
        };
        /// <summary>
        /// Whether planar end caps are added; toggled from the menu and saved under CapEnds.
        /// </summary>
        bool cap = true;

        public Cylinder() : base("Cylinder", "Cylinder", "Create an advanced cylinder", "Design", "3D Shapes") { }

        protected override string HelpDescription
        {
            get
            {
                return "<html><body><h1>Cylinder Help</h1><p>Creates a complex cylinder with customizable corner profiles. It supports various geometry styles including:</p>" +
                    "<ul><li><b>Corner Types:</b> Choose between smooth Blends (C2), Arcs, or Chamfers.</li>" +
                    "<li><b>Multi-Sections:</b> Create multi-arc profiles by adjusting the section count.  Useful for situations where a single, periodic surface causes problems.</li>" +
                    "<li><b>End Caps & Fillets:</b> Control top and bottom capping as well as specific fillet sizes for the ends.</li>" +
                    "<li><b>Centering:</b> Options to center the geometry along its axis or leave it at the origin.</li></ul></body></html>";
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Top and Bottom Radius", "radii", "Top and Bottom Radius (add 2 values to make a cone)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Height", "height", "Height of the cylinder", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Sections", "sections", "Number of sections", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Fillets", "fillets", "Fillets at the bottom and top", GH_ParamAccess.list);
            pManager.AddNumberParameter("Blends", "blends", "Blends at the bottom and top", GH_ParamAccess.list);
            // Every input is optional; SolveInstance supplies a default for any list it fails to
            // read.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "brep", "Resulting joined cylinder parts", GH_ParamAccess.item);
            pManager.AddCurveParameter("Profile", "profile", "Side Profile", GH_ParamAccess.list);
            pManager.AddCircleParameter("Circles", "circles", "Top and Bottom Circles", GH_ParamAccess.list);
            pManager.AddCurveParameter("Arcs", "arcs", "Base arcs for each section", GH_ParamAccess.list);
            // Hides the circles output from the viewport preview.
            pManager.HideParameter(2);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            for (int i = 0; i < labels.Length; i++)
            {
                // Copied on each pass because a for-loop variable is shared by all closures;
                // without the copy every menu handler would see the final value of i.
                int Idx = i;
                Menu_AppendItem(menu, labels[Idx], (s, e) =>
                {
                    // Picking the type that is already checked does nothing, so no undo step or
                    // recompute happens.
                    if (shape == Idx) return;
                    RecordUndoEvent("Corner Type Change");
                    shape = Idx;
                    ExpireSolution(true);
                }, true, shape == Idx);
            }

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "cap ends", (s, e) =>
            {
                RecordUndoEvent("Cap Change");
                cap = !cap;
                ExpireSolution(true);
                
            }, true, cap);
            Menu_AppendItem(menu, "centre", (s, e) =>
            {
                RecordUndoEvent("Centre Change");
                centre = !centre; 
                ExpireSolution(true); 
            }, true, centre);

        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones Read looks up.
            writer.SetInt32("s", shape);
            writer.SetBoolean("CapEnds", cap);
            writer.SetBoolean("Centre", centre);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A missing shape key leaves the current shape unchanged.
            reader.TryGetInt32("s", ref shape);
            cap = reader.GetBoolean("CapEnds");
            centre = reader.GetBoolean("Centre");
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = "Split Cylinder";

            var Fillets = new List<double>();
            var H = 10.0;
            var Sections = 1;
            var Radii = new List<double>();
            var Blends = new List<double>();

            // A failed list read is replaced by a two-value default below; height and sections
            // keep their initial values when unset.
            bool rFailed = !DA.GetDataList(0, Radii);
            DA.GetData(1, ref H);
            DA.GetData(2, ref Sections);
            bool fFailed = !DA.GetDataList(3, Fillets);
            bool bFailed = !DA.GetDataList(4, Blends); 
            

            if (rFailed) Radii = new List<double>() { 5.0, 5.0 };
            if (fFailed) Fillets = new List<double>() { 0, 0 };
            if (bFailed) Blends = new List<double>() { 0.72, 0.72 };

            // Fewer than one section is raised to one, so 0 or -3 both give a single full
            // revolution.
            Sections = Sections < 1 ? 1 : Sections;

            // A single value serves both ends. Index 0 is the top and index 1 the bottom for
            // radii, fillets and blends.
            if (Radii.Count == 1)
                Radii.Add(Radii[0]);

            if (Fillets.Count == 1)
                Fillets.Add(Fillets[0]);

            if (Blends.Count == 1)
                Blends.Add(Blends[0]);            

            // Keeps a restored shape within the four labels, e.g. 5 becomes 1.
            shape %= 4;

            // Type 3 goes through the blend branch below with a blend factor of 0.72 and fillets
            // scaled by 1.5, e.g. a fillet of 2 becomes 3.
            if (shape == 3)
            {
                //compensate for rounding error
                Fillets[0] *= 1.5;
                Blends[0] = 0.72;
                Fillets[1] *= 1.5;
                Blends[1] = 0.72;
            }

            var TopFillet = Fillets[0];
            var BottomFillet = Fillets[1];
            var TopBlend = Blends[0];
            var BottomBlend = Blends[1];

            // Negative sweep per section; with 4 sections each piece spans -π/2, so the pieces
            // tile a full turn.
            double rotAngle = -2.0 * Math.PI / Sections;

            var Ptop = new Point3d(0, Radii[0], H);
            var Pbot = new Point3d(0, Radii[1], 0);
            // Length of the slanted side; with the default radii of 5 and height 10, d is 10.
            var d = Ptop.DistanceTo(Pbot);

            // Each fillet is limited to the side length and to its own end's radius, so a corner
            // cannot run past the axis or the far end.
            TopFillet = (d < TopFillet) ? d : TopFillet;
            BottomFillet = (d < BottomFillet) ? d : BottomFillet;

            TopFillet = (Radii[0] < TopFillet) ? Radii[0] : TopFillet;
            BottomFillet = (Radii[1] < BottomFillet) ? Radii[1] : BottomFillet;
            // If the fillets together use the whole side, the straight side is dropped and both
            // fillets shift by the same amount to meet. Example: d 10 with fillets 6 and 6 gives
            // shorten = -(10-12)*0.5 = 1, so each becomes 5.
            bool noStraightSide = d <= (TopFillet + BottomFillet);

            if (noStraightSide)
            {
                double shorten = -(d - (TopFillet + BottomFillet)) * 0.5;
                TopFillet -= shorten;
                BottomFillet -= shorten;
            }

            Curve SideCurve = new LineCurve(Pbot, Ptop);
            // TopFaceCurve runs inward along the top face and BottomFaceCurve runs outward along
            // the bottom face, each twice the fillet long before trimming.
            Curve TopFaceCurve = new LineCurve(Ptop, new Point3d(0, Ptop.Y - TopFillet * 2, H));
            Curve BottomFaceCurve = new LineCurve(new Point3d(0, Pbot.Y - BottomFillet * 2, 0), Pbot);
            // Unit vector pointing down the side, from top to bottom.
            var SideMidVec = Pbot - Ptop;
            SideMidVec.Unitize();
            var firstSmol = SideCurve.DuplicateCurve();
            var secondSmol = SideCurve.DuplicateCurve();
            // Copies of the side slid along their own direction. firstSmol's end lands TopFillet
            // below the top edge and secondSmol's start lands BottomFillet above the bottom edge,
            // giving tangent-aligned ends for the corners to meet.
            firstSmol.Transform(Transform.Translation(SideMidVec * TopFillet));
            secondSmol.Transform(Transform.Translation(- SideMidVec * BottomFillet));

            // Called on the side and on both face curves with each fillet size and an end flag.
            // The corners below use the face curves' end points and tangents, and the side is
            // added to the profile only when a straight part remains.
            ID_Tools_Class.shorten_curve(ref SideCurve, TopFillet, true);
            ID_Tools_Class.shorten_curve(ref SideCurve, BottomFillet, false);
            ID_Tools_Class.shorten_curve(ref TopFaceCurve, TopFillet, false);
            ID_Tools_Class.shorten_curve(ref BottomFaceCurve, BottomFillet, true);

            // Holds the bottom corner, the straight side and the top corner, in that order. n
            // counts how many were made, and the array is trimmed to n afterwards.
            var A = new Curve[3];
            var n = 0;

            // A zero fillet adds no corner, so the profile can be the side alone.
            if (BottomFillet != 0)
            {
                if (shape == 2)
                {
                    A[n++] = new LineCurve(BottomFaceCurve.PointAtEnd, secondSmol.PointAtStart);
                }
                else if (shape == 1)
                {
                    // Arcs start along the piece they leave, so they lie in the profile plane.
                    A[n++] = new ArcCurve(new Arc(BottomFaceCurve.PointAtEnd, BottomFaceCurve.TangentAtEnd, secondSmol.PointAtStart));
                }
                else
                {
                    // Blends from the bottom face into the side with curvature continuity, using
                    // the same blend factor at both ends.
                    A[n++] = Curve.CreateBlendCurve(BottomFaceCurve, secondSmol, BlendContinuity.Curvature, BottomBlend, BottomBlend);
                }
            }

            if (!noStraightSide) A[n++] = SideCurve;

            if (TopFillet != 0)
            {
                if (shape == 2)
                {
                    A[n++] = new LineCurve(firstSmol.PointAtEnd, TopFaceCurve.PointAtStart);
                }
                else if (shape == 1)
                {
                    A[n++] = new ArcCurve(new Arc(firstSmol.PointAtEnd, firstSmol.TangentAtEnd, TopFaceCurve.PointAtStart));
                }
                else
                {
                    A[n++] = Curve.CreateBlendCurve(firstSmol, TopFaceCurve, BlendContinuity.Curvature, TopBlend, TopBlend);
                }
            }

            Array.Resize(ref A, n);

            // Only the profile is moved here; the circles and caps use cen below so they match.
            if (centre)
            {
                ID_Tools_Class.TransformGeos(A, Transform.Translation(0, 0, - H * 0.5));
            }

            // A cap is skipped when its fillet reaches the full radius, because the flat face
            // shrinks to a point. A cap also requires the cap option to be on.
            bool cap1 = BottomFillet < Radii[1] && cap;
            bool cap2 = TopFillet < Radii[0] && cap;

            // Holds one Brep per profile curve per section plus each cap, e.g. 3 curves, 4
            // sections and both caps give 14.
            var l = new Brep[n * Sections + (cap1 ? 1 : 0) + (cap2 ? 1 : 0)];
            var axis = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 1));
            var nn = 0;

            for (int i = 0; i < n; i++)
            {
                // Revolves from rotAngle to 0 about Z. Each later section rotates this same Brep
                // by another rotAngle and stores a copy.
                var rev = RevSurface.Create(A[i], axis, rotAngle, 0).ToBrep();
                l[nn++] = rev.DuplicateBrep();

                for (int j = 1; j < Sections; j++)
                {
                    rev.Rotate(rotAngle, Vector3d.ZAxis, Point3d.Origin);
                    l[nn++] = rev.DuplicateBrep();
                }
            }

            double cen = (centre) ? - H * 0.5 : 0;

            var Circles = new Circle[] { new Circle(new Point3d(0, 0, cen), Radii[1]), new Circle(new Point3d(0, 0, cen + H), Radii[0]) };
            var ArcGroup = new Curve[Sections];
            // Arc on the bottom circle spanning one section, turned a quarter turn so it starts on
            // +Y where the profile lies. Its copies are rotated the same way as the surfaces.
            var ArcCurv = new ArcCurve(new Arc(Circles[0], rotAngle));
            ArcCurv.Transform(Transform.Rotation((Math.PI * 0.5), Vector3d.ZAxis, Point3d.Origin));
            ArcGroup[0] = ArcCurv.DuplicateCurve();
            for (int i = 1; i < Sections; i++)
            {
                ArcCurv.Rotate(rotAngle, Vector3d.ZAxis, Point3d.Origin);
                ArcGroup[i] = ArcCurv.DuplicateCurve();
            }

            // Cap discs have the radius minus the fillet, e.g. a radius of 5 with a fillet of 2
            // gives a disc of radius 3 at the bottom height.
            if (cap1)
                l[nn++] = Brep.CreatePlanarBreps(new ArcCurve(new Circle(new Point3d(0, 0, cen), Radii[1] - BottomFillet)), 0.01)[0];
            if (cap2)
                l[nn++] = Brep.CreatePlanarBreps(new ArcCurve(new Circle(new Point3d(0, 0, cen + H), Radii[0] - TopFillet)), 0.01)[0];

            // Takes the first result of the join, made at a 0.01 tolerance.
            var brep = Brep.JoinBreps(l, 0.01, 0.1)[0];



            DA.SetData(0, brep);
            // The profile output is the curve array after any centring shift.
            DA.SetDataList(1, A);
            DA.SetDataList(2, Circles);
            DA.SetDataList(3, ArcGroup);

        }



        protected override System.Drawing.Bitmap Icon => Properties.Resources.Cylinder;

        public override Guid ComponentGuid => new Guid("D22532C9-6017-4B21-8698-5AA2D68D8710");
    }
}
