/*
 * Xunit tests that drive the solid and surface components of the library (size selection, brep
 * cleanup, surface extension, cylinder, groove, blend, split and locate) through their inputs and
 * menu items and check the geometry they output. Each test creates a component, fills inputs by
 * index or wires them to another solved component, then solves it or clicks a menu item and reads
 * outputs by index. Menu state is checked after RoundTrip so that saved switches are covered as
 * well as the live result. Most geometry checks compare tight bounding boxes to four decimals
 * through the small helpers at the top.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    public class BrepToolsTests
    {
        /// <summary>
        /// Builds a closed six-faced box brep from two opposite corners, so that tests can state
        /// sizes directly in coordinates.
        /// </summary>
        static Brep BoxBrep(double x0, double y0, double z0, double x1, double y1, double z1) =>
            Brep.CreateFromBox(new BoundingBox(x0, y0, z0, x1, y1, z1));

        /// <summary>
        /// Takes an untyped output item, casts it to GeometryBase and returns its tight bounding
        /// box; it throws if the item is not geometry.
        /// </summary>
        static BoundingBox Box(object geometry) => ((GeometryBase)geometry).GetBoundingBox(true);

        /// <summary>
        /// Asserts that the item's bounding box matches the expected one corner by corner to four
        /// decimal places, which is looser than Near's default of six and allows for the tolerance
        /// of solid operations.
        /// </summary>
        static void SameBox(BoundingBox expected, object geometry)
        {
            var box = Box(geometry);
            Near(expected.Min, box.Min, 4);
            Near(expected.Max, box.Max, 4);
        }

        /// <summary>
        /// Compares two points coordinate by coordinate, each to the given number of decimal
        /// places.
        /// </summary>
        static void Near(Point3d expected, Point3d actual, int digits = 6)
        {
            Assert.Equal(expected.X, actual.X, digits);
            Assert.Equal(expected.Y, actual.Y, digits);
            Assert.Equal(expected.Z, actual.Z, digits);
        }

        // ---- Size Select

        [Fact]
        public void SizeSelectPicksTheBiggestBoxVolumeAndPassesOnTheRest()
        {
            // Volumes are a = 6, b = 8 and plate = 3.6, so under the default Biggest and volume
            // settings b wins and the other two keep their input order on output 1.
            Brep a = BoxBrep(0, 0, 0, 1, 2, 3), b = BoxBrep(0, 0, 0, 2, 2, 2), plate = BoxBrep(0, 0, 0, 6, 6, 0.1);
            var c = new Size_Select().Set(0, a, b, plate).Solved();
            Assert.Equal(Box(b), Box(c.Out(0)[0]));
            Assert.Equal(new[] { Box(a), Box(plate) }, c.Out(1).Select(Box));
            Assert.Equal("Select Biggest", c.Message);
            // A null item is passed over.
            Assert.Equal(new[] { Box(a), Box(plate) }, new Size_Select().Set(0, a, null, b, plate).Solved().Out(1).Select(Box));
        }

        /// <summary>
        /// The first Click leaves Biggest on, so each of the first three checks ranks by a new
        /// measure; the fifth switches to Smallest, which a later Click keeps.
        /// </summary>
        [Fact]
        public void SizeSelectMeasuresAndSidesFromTheMenuAndKeepsThem()
        {
            Brep a = BoxBrep(0, 0, 0, 1, 2, 3), b = BoxBrep(0, 0, 0, 2, 2, 2), plate = BoxBrep(0, 0, 0, 6, 6, 0.1);
            BoundingBox Piece(Size_Select s) => Box(s.Out(0)[0]);
            var c = new Size_Select().Set(0, a, b, plate);
            Assert.Equal(Box(plate), Piece(c.Click("Actual Area")));   // 74.4 against 22 and 24
            Assert.Equal(Box(plate), Piece(c.Click("XY Area (Fast)"))); // 36 against 2 and 4
            Assert.Equal(Box(b), Piece(c.Click("Actual Volume")));      // 8 against 6 and 3.6
            Assert.Equal(Box(plate), Piece(c.Click("Smallest")));
            Assert.Equal("Select Smallest", c.Message);
            // Smallest by actual area picks a, with 22 against 24 for b and 74.4 for plate.
            Assert.Equal(Box(a), Piece(c.Click("Actual Area")));
            // The copy must keep both the measure and the direction that were clicked, and Biggest
            // must no longer be checked.
            var copy = c.RoundTrip();
            Assert.True(copy.IsChecked("Actual Area") && copy.IsChecked("Smallest") && !copy.IsChecked("Biggest"));
        }

        [Fact]
        public void SizeSelectTiesAndGeometryThatIsNotABrep()
        {
            // DuplicateBrep gives an equal but distinct object, so Assert.Same can tell which of
            // the two tied items was picked.
            Brep first = BoxBrep(0, 0, 0, 1, 1, 1), second = first.DuplicateBrep();
            // Biggest keeps the first of equals, Smallest takes the last.
            Assert.Same(first, new Size_Select().Set(0, first, second).Solved().Out(0)[0]);
            Assert.Same(second, new Size_Select().Set(0, first, second).Click("Smallest").Out(0)[0]);
            // Flat curves still rank by their inflated box volume.
            var small = new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
            var large = new LineCurve(new Point3d(0, 0, 0), new Point3d(3, 3, 0));
            Assert.Same(large, new Size_Select().Set(0, small, large).Solved().Out(0)[0]);
            // Other geometry falls back to its box: a line 4 x 2 x 1 beats the unit box in volume and area.
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 2, 1));
            Assert.Same(line, new Size_Select().Set(0, first, line).Click("Actual Volume").Out(0)[0]);
            Assert.Same(line, new Size_Select().Set(0, first, line).Click("Actual Area").Out(0)[0]);
        }

        // ---- Optimize

        [Fact]
        public void OptimizeGivesACleanCopyOfTheBrep()
        {
            // The cube has side 4, so a correct copy must have volume 64 as well as the 6 faces
            // and 12 edges of a box.
            var cube = new Cube().Set(0, 4.0).Solved();
            var c = new Optimize().Wire(0, cube, 0).Solved();
            var brep = c.Out<Brep>(0);
            Assert.Equal(6, brep.Faces.Count);
            Assert.Equal(12, brep.Edges.Count);
            Assert.True(brep.IsSolid);
            Assert.Equal(64, brep.GetVolume(0.001, 0.001), 6);
            // The output must be a new object and not the brep coming from the wired cube.
            Assert.NotSame(cube.Out<Brep>(0), brep);
        }

        [Fact]
        public void OptimizeMergesCoplanarFacesOfACopyAndKeepsItsSwitches()
        {
            // Two unit quads side by side in the plane z = 0, sharing the edge between vertices 1
            // and 4, give a two-faced flat brep of area 2.
            var mesh = new Mesh();
            foreach (var (x, y) in new[] { (0, 0), (1, 0), (2, 0), (0, 1), (1, 1), (2, 1) }) mesh.Vertices.Add(x, y, 0);
            mesh.Faces.AddFace(0, 1, 4, 3);
            mesh.Faces.AddFace(1, 2, 5, 4);
            var input = Brep.CreateFromMesh(mesh, false);
            var c = new Optimize().Set(0, input).Click("Merge Faces");
            var brep = c.Out<Brep>(0);
            Assert.Equal(1, brep.Faces.Count);
            Assert.Equal(2, brep.GetArea(0.001, 0.001), 6);
            // The input brep still has two faces, so the merge was applied to a copy.
            Assert.Equal(2, input.Faces.Count);
            // The copy must carry the three clicked switches and leave the two unclicked ones off.
            c.Click("Merge Edges").Click("Compact");
            var copy = c.RoundTrip();
            Assert.True(copy.IsChecked("Merge Faces") && copy.IsChecked("Merge Edges") && copy.IsChecked("Compact"));
            Assert.False(copy.IsChecked("Shrink Face") || copy.IsChecked("Solid Orient"));
        }

        // ---- Extend Surface

        static Extend_Surface Extend(params (int input, object value)[] inputs)
        {
            // The base surface is a 10 x 5 rectangle in the world XY plane; it is set on input 0
            // before the caller's inputs are applied.
            var c = new Extend_Surface().Set(0, new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 5)));
            // An int[] value is spread into one item per index so that input 2 can take several
            // edges; any other value is set as a single item.
            foreach (var (i, v) in inputs) c.Set(i, v is int[] list ? list.Cast<object>().ToArray() : new[] { v });
            return c;
        }

        [Fact]
        public void ExtendSurfaceExtendsEverySideByTheLengthAndLabelsTheEdges()
        {
            // With no length set the surface grows by 5 on all four sides, from 0..10 x 0..5 to
            // -5..15 x -5..10.
            var c = Extend().Solved();
            SameBox(new BoundingBox(-5, -5, 0, 15, 10, 0), c.Out(0)[0]);
            Assert.Equal("Distance", c.Message);
            var drawn = c.Preview();
            // Edges south, east, north, west carry the numbers of the Edge input: West 0, South 1, East 2, North 3.
            Assert.Equal(new[] { "1", "2", "3", "0" }, drawn.Where(d => d.Kind == "text").Select(d => d.Item.ToString()));
            // One point and one curve are drawn per edge, next to the four labels.
            Assert.Equal(4, drawn.Count(d => d.Kind == "point"));
            Assert.Equal(4, drawn.Count(d => d.Kind == "curve"));
        }

        [Fact]
        public void ExtendSurfaceChosenEdgesWrapRepeatAndFollowTheNotesInDomainMode()
        {
            // Length 3 on edge 2 (East) moves only the maximum x, from 10 to 13.
            SameBox(new BoundingBox(0, 0, 0, 13, 5, 0), Extend((1, 3.0), (2, new[] { 2 })).Solved().Out(0)[0]);
            // Edge 5 wraps to 1 (South), because 5 mod 4 = 1, so the minimum y moves from 0 to -3.
            SameBox(new BoundingBox(0, -3, 0, 10, 5, 0), Extend((1, 3.0), (2, new[] { 5 })).Solved().Out(0)[0]);
            // Edge 0 given twice extends West twice: 0 - 3 - 3 = -6.
            SameBox(new BoundingBox(-6, 0, 0, 10, 5, 0), Extend((1, 3.0), (2, new[] { 0, 0 })).Solved().Out(0)[0]);
            // A length of 0 leaves the surface at its original 10 x 5 size.
            SameBox(new BoundingBox(0, 0, 0, 10, 5, 0), Extend((1, 0.0)).Solved().Out(0)[0]);

            var c = Extend((1, 3.0), (2, new[] { 1 })).Click("Use Simple Domain Extension");
            Assert.Equal("Domain", c.Message);
            Assert.True(c.RoundTrip().IsChecked("Use Simple Domain Extension"));
            Assert.Contains("1 = Start of V", c.Out<string>(1));
            SameBox(new BoundingBox(0, -3, 0, 10, 5, 0), c.Out(0)[0]);
            // Setting input 2 to nothing extends every side by 3, giving -3..13 by -3..8.
            SameBox(new BoundingBox(-3, -3, 0, 13, 8, 0), c.Set(2).Solved().Out(0)[0]);
        }

        [Fact]
        public void ExtendSurfaceLeavesTheSeamOfAClosedSurface()
        {
            // A line at radius 2 from z 0 to 5, revolved a full turn, makes a closed cylinder
            // surface; extending by 1 should lengthen only its open ends, to z -1..6, and leave
            // its radius of 2 unchanged.
            var c = new Extend_Surface().Set(0, RevSurface.Create(new LineCurve(new Point3d(2, 0, 0), new Point3d(2, 0, 5)), new Line(0, 0, 0, 0, 0, 1), 0, 2 * Math.PI)).Set(1, 1.0).Solved();
            SameBox(new BoundingBox(-2, -2, -1, 2, 2, 6), c.Out(0)[0]);
        }

        // ---- Cylinder

        [Fact]
        public void CylinderHasItsRadiusAndHeight()
        {
            // Radius 2 and height 5 give a volume of pi x 2² x 5 = 20 pi.
            var c = new Cylinder().Set(0, 2.0).Set(1, 5.0).Solved();
            var brep = c.Out<Brep>(0);
            SameBox(new BoundingBox(-2, -2, 0, 2, 2, 5), brep);
            Assert.Equal(3, brep.Faces.Count);
            Assert.True(brep.IsSolid);
            Assert.Equal(Math.PI * 4 * 5, brep.GetVolume(0.001, 0.001), 3);
            // Output 1 is expected to hold one curve, as long as the height, and output 2 two
            // circles of the radius.
            Assert.Equal(5, Assert.Single(c.Outs<Curve>(1)).GetLength(), 9);
            Assert.Equal(new[] { 2.0, 2.0 }, c.Outs<Circle>(2).Select(ci => ci.Radius));
        }

        [Fact]
        public void CylinderSectionsCornersCapsAndCentre()
        {
            // Four sections split the side into four faces; with the two caps that makes 6. Each
            // output 3 arc is a quarter of the 4 pi circumference, pi long.
            var c = new Cylinder().Set(0, 2.0).Set(1, 5.0).Set(2, 4).Solved();
            Assert.Equal(6, c.Out<Brep>(0).Faces.Count);
            Assert.All(c.Outs<Curve>(3), a => Assert.Equal(Math.PI, a.GetLength(), 6));

            // With one section and a 0.5 chamfer, the profile is a 0.5 x 0.5 chamfer (sqrt 0.5
            // long), a side of 5 - 2 x 0.5 = 4, and a second chamfer.
            c.Set(2, 1).Set(3, 0.5).Click("Chamfered Corners");
            Assert.Equal(new[] { Math.Sqrt(0.5), 4, Math.Sqrt(0.5) }.Select(x => Math.Round(x, 9)), c.Outs<Curve>(1).Select(p => Math.Round(p.GetLength(), 9)));
            // The smallest face is a cap disc, shrunk by the corner size from radius 2 to 1.5.
            Assert.Equal(Math.PI * 1.5 * 1.5, c.Out<Brep>(0).Faces.Min(f => f.DuplicateFace(false).GetArea(0.001, 0.001)), 3);

            // Arc corners are quarter circles of the fillet radius in the profile plane x = 0.
            var arcs = c.Click("Arc Corners").Outs<Curve>(1);
            // A quarter circle of radius 0.5 is 0.5 x pi / 2 = pi / 4 long.
            Assert.Equal(Math.PI / 4, arcs[0].GetLength(), 6);
            Assert.Equal(Math.PI / 4, arcs[2].GetLength(), 6);
            Assert.Equal(0, Box(arcs[0]).Max.X - Box(arcs[0]).Min.X, 9);
            // The arc centre is at y = 2 - 0.5 and z = 0.5, so its midpoint lies at 45 degrees
            // from it, offset by 0.5 x sqrt 0.5 in y and z.
            Near(new Point3d(0, 2 - 0.5 + 0.5 * Math.Sqrt(0.5), 0.5 - 0.5 * Math.Sqrt(0.5)), arcs[0].PointAt(arcs[0].Domain.Mid));

            // A fillet as big as the radius leaves no disc to cap; cap ends off leaves the ends open.
            Assert.Equal(3, c.Set(3, 2.0).Solved().Out<Brep>(0).Faces.Count);
            // With the corner size back at 0, cap ends turned off and centre on, the side is an
            // open tube from z -2.5 to 2.5, centred on the origin.
            var open = c.Set(3, 0.0).Click("cap ends").Click("centre").Out<Brep>(0);
            Assert.False(open.IsSolid);
            SameBox(new BoundingBox(-2, -2, -2.5, 2, 2, 2.5), open);
            // The saved switches must match the last clicks: Arc Corners and centre on, cap ends
            // off.
            var copy = c.RoundTrip();
            Assert.True(copy.IsChecked("Arc Corners") && copy.IsChecked("centre") && !copy.IsChecked("cap ends"));
        }

        // ---- Groove

        [Fact]
        public void GrooveIsAPillShapedDishOfTheGivenSize()
        {
            // Inputs are length 10, half-width 3, depth 1 and fillet 0; the outline reaches 10 / 2
            // + 3 = 8 along x and 3 along y.
            var c = new Groove().Set(0, 10.0).Set(1, 3.0).Set(2, 1.0).Set(3, 0.0).Solved();
            var brep = c.Out<Brep>(0);
            SameBox(new BoundingBox(-8, -3, -1, 8, 3, 0), brep);
            // The profile is an arc of radius 5 (3² + 4² = 5²): swept 10 along both sides, a spherical cap at the ends.
            double arc = 5 * Math.Asin(0.6);
            // Output 2 holds a single curve whose length is half the profile arc, 5 x asin(0.6).
            Assert.Equal(arc, Assert.Single(c.Outs<Curve>(2)).GetLength(), 6);
            Assert.Equal(2 * arc * 10 + 2 * Math.PI * 5 * 1, brep.GetArea(0.001, 0.001), 3);
            // The outline is two straight sides of 10 and two half circles of radius 3: 20 + 6 pi.
            Assert.Equal(20 + 6 * Math.PI, c.Outs<Curve>(1).Sum(o => o.GetLength()), 6);
        }

        [Fact]
        public void GrooveFilletWidensTheOutlineAndNegativeDepthOrNoLengthChangeTheShape()
        {
            // A fillet of 1 gives 8 faces, two profile curves on output 2, and an outline of
            // radius 3 + 1 = 4, so 20 + 8 pi.
            var c = new Groove().Set(0, 10.0).Set(1, 3.0).Set(2, 1.0).Set(3, 1.0).Solved();
            Assert.Equal(8, c.Out<Brep>(0).Faces.Count);
            Assert.Equal(2, c.Out(2).Count);
            Assert.Equal(20 + 8 * Math.PI, c.Outs<Curve>(1).Sum(o => o.GetLength()), 6);
            // A depth of -1 puts the shape above the plane, z 0..1, with the filleted outline
            // reaching 9 by 4.
            SameBox(new BoundingBox(-9, -4, 0, 9, 4, 1), c.Set(2, -1.0).Solved().Out(0)[0]);
            // Length 0 leaves two outline curves of 4 pi each and a box of 8 x 8 in plan.
            var round = c.Set(0, 0.0).Solved();
            Assert.Equal(2, round.Out(1).Count);
            Assert.All(round.Outs<Curve>(1), h => Assert.Equal(4 * Math.PI, h.GetLength(), 6));
            SameBox(new BoundingBox(-4, -4, 0, 4, 4, 1), round.Out(0)[0]);
        }

        // ---- Blend Surface

        static Blend_surface Blend() => new Blend_surface()
            .Set(0, Brep.CreateFromSurface(new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10))))
            .Set(1, Brep.CreateFromSurface(new PlaneSurface(new Plane(new Point3d(0, 0, 5), Vector3d.ZAxis), new Interval(15, 25), new Interval(0, 10))));

        [Fact]
        public void BlendSurfaceSpansTheGapBetweenTheChosenEdges()
        {
            // Edge 1 of the first brep and edge 3 of the second brep face each other across the
            // gap x 10..15, and the second brep is 5 higher.
            var c = Blend().Set(2, 1).Set(3, 3).Solved();
            var srf = c.Out<Surface>(0);
            SameBox(new BoundingBox(10, 0, 0, 15, 10, 5), srf);
            // The blend must pass through points on both chosen edges and through the midpoint
            // between them, which lies on the straight ramp from z 0 at x 10 to z 5 at x 15.
            foreach (var p in new[] { new Point3d(10, 3, 0), new Point3d(15, 7, 5), new Point3d(12.5, 5, 2.5) })
            {
                srf.ClosestPoint(p, out double u, out double v);
                Assert.True(srf.PointAt(u, v).DistanceTo(p) < 1e-3);
            }
            var drawn = c.Preview();
            // Each brep's four edges get one label and one curve, giving 8 of each; only the two
            // chosen labels are drawn in white.
            Assert.Equal(8, drawn.Count(d => d.Kind == "text"));
            Assert.Equal(8, drawn.Count(d => d.Kind == "curve"));
            Assert.Equal(new[] { "1", "3" }, drawn.Where(d => d.Kind == "text" && d.Color.ToArgb() == System.Drawing.Color.White.ToArgb()).Select(d => d.Item.ToString()));
        }

        [Fact]
        public void BlendSurfaceWrapsEdgeIndicesAndNeedsBothBreps()
        {
            // Indices 5 and 7 wrap to 1 and 3 on four-edged breps, so the result matches the
            // unwrapped case.
            var wrapped = Blend().Set(2, 5).Set(3, 7).Solved().Out<Surface>(0);
            SameBox(new BoundingBox(10, 0, 0, 15, 10, 5), wrapped);
            // With only one brep set, the component gives no surface and draws nothing.
            var c = new Blend_surface().Set(0, BoxBrep(0, 0, 0, 1, 1, 1).Faces[0].DuplicateFace(false)).Solved();
            Assert.Empty(c.Out(0));
            Assert.Empty(c.Preview());
        }

        // ---- Split Brep

        [Fact]
        public void SplitBrepKeepsThePieceAboveThePlaneAndCapsIt()
        {
            var input = BoxBrep(0, 0, 0, 10, 10, 10);
            // The plane at z = 4 cuts the 10-sided box; the kept piece is the part on the side of
            // the plane normal.
            var c = new Split_Brep().Set(0, input).Set(1, new Plane(new Point3d(0, 0, 4), Vector3d.ZAxis)).Solved();
            var piece = Assert.Single(c.Outs<Brep>(0));
            SameBox(new BoundingBox(0, 0, 4, 10, 10, 10), piece);
            Assert.Equal(6, piece.Faces.Count);
            Assert.True(piece.IsSolid);
            var cut = c.Outs<Curve>(1);
            // The cut edges form the 10 x 10 square at z = 4, 40 long in total.
            Assert.Equal(40, cut.Sum(e => e.GetLength()), 6);
            Assert.All(cut, e => Assert.Equal(4, e.PointAtStart.Z, 9));
            Assert.Equal(12, c.Preview().Count);
            // The input brep keeps its full box, so it was not cut in place.
            SameBox(new BoundingBox(0, 0, 0, 10, 10, 10), input);
        }

        [Fact]
        public void SplitBrepFlipCapMissedPlaneAndFillet()
        {
            var plane = new Plane(new Point3d(0, 0, 4), Vector3d.ZAxis);
            // Input 4 set to true flips the side kept, to the piece below the plane.
            var c = new Split_Brep().Set(0, BoxBrep(0, 0, 0, 10, 10, 10)).Set(1, plane).Set(4, true).Solved();
            SameBox(new BoundingBox(0, 0, 0, 10, 10, 4), c.Out(0)[0]);
            // Turning cap off leaves the cut open: the lower piece has five faces and is not
            // solid.
            var open = c.Click("cap").Out<Brep>(0);
            Assert.Equal(5, open.Faces.Count);
            Assert.False(open.IsSolid);
            // The cap switch is saved in its unchecked state.
            Assert.False(c.RoundTrip().IsChecked("cap"));

            // A plane that misses the brep gives it back whole.
            SameBox(new BoundingBox(0, 0, 0, 10, 10, 10), c.Set(1, new Plane(new Point3d(0, 0, 11), Vector3d.ZAxis)).Solved().Out(0)[0]);

            // A fillet raises the cut by its radius and rounds it into a cap inset by as much.
            var filleted = new Split_Brep().Set(0, BoxBrep(0, 0, 0, 10, 10, 10)).Set(1, plane).Set(2, 1.0).Solved();
            var brep = filleted.Out<Brep>(0);
            // The filleted piece must still be solid, with 10 faces; the cut curves stay at z = 4
            // even though the cut is raised.
            Assert.Equal(10, brep.Faces.Count);
            Assert.True(brep.IsSolid);
            Assert.All(filleted.Outs<Curve>(1), e => Assert.Equal(4, e.PointAtStart.Z, 9));
            // The cap is the only face whose top lies at z = 4; it is inset by 1 on each side of
            // the 10 x 10 box, to 1..9.
            var cap = brep.Faces.Select(f => f.DuplicateFace(false)).Single(f => Box(f).Max.Z < 4 + 1e-6);
            SameBox(new BoundingBox(1, 1, 4, 9, 9, 4), cap);
        }

        // ---- Locate

        [Fact]
        public void LocatePutsAPlaneOnTheChosenFace()
        {
            // Cube side 10, so its faces lie at ±5; face 0 is the one facing -Y.
            var cube = new Cube().Set(0, 10.0).Solved();
            var c = new Locate().Wire(0, cube, 0).Solved();
            var plane = c.Out<Plane>(0);
            Near(new Point3d(0, -5, 0), plane.Origin);
            Near(new Point3d(0, -1, 0), new Point3d(plane.ZAxis));
            // Output 1 holds the chosen face, output 2 its four edges and output 3 the remaining
            // five faces.
            Assert.Equal(1, c.Out<Brep>(1).Faces.Count);
            Assert.Equal(4, c.Out(2).Count);
            Assert.Equal(5, c.Out<Brep>(3).Faces.Count);
            var kinds = c.Preview().GroupBy(d => d.Kind).ToDictionary(g => g.Key, g => g.Count());
            // The counts of preview drawings are checked by kind, in the order the array lists
            // them.
            Assert.Equal(new[] { 1, 7, 6, 6, 12 }, new[] { "brep", "arrow", "point", "text", "curve" }.Select(k => kinds[k]));
        }

        [Fact]
        public void LocateGridPositionsInsetsOffsetAndCorners()
        {
            // Sets the object and face 5 (the +Z face on these boxes), applies the extra inputs
            // and returns the origin of the resulting plane.
            Point3d At(Brep brep, params (int input, object value)[] inputs)
            {
                var c = new Locate().Set(0, brep).Set(1, 5);
                foreach (var (i, v) in inputs) c.Set(i, v);
                return c.Solved().Out<Plane>(0).Origin;
            }
            var cube = BoxBrep(-5, -5, -5, 5, 5, 5);
            // Grid positions 0 and 8 land on opposite corners of the top face, from (-5, -5) to
            // (5, 5).
            Near(new Point3d(-5, -5, 5), At(cube, (2, 0)));
            Near(new Point3d(5, 5, 5), At(cube, (2, 8)));
            // Input 3 insets x by 1 and input 4 insets y by 2, moving the corners to (-4, -3) and
            // (4, 3).
            Near(new Point3d(-4, -3, 5), At(cube, (2, 0), (3, 1.0), (4, 2.0)));
            Near(new Point3d(4, 3, 5), At(cube, (2, 8), (3, 1.0), (4, 2.0)));
            // Input 5 lifts the plane along the face normal by 0.5, from z 5 to 5.5.
            Near(new Point3d(0, 0, 5.5), At(cube, (5, 0.5)));
            var flat = BoxBrep(-5, -2, -1, 5, 2, 1);
            // On a 10 x 4 top face, positions 9 and 10 sit on the centre line, 2 in from each x
            // end.
            Near(new Point3d(-3, 0, 1), At(flat, (2, 9)));
            Near(new Point3d(3, 0, 1), At(flat, (2, 10)));
            // Face indices wrap both ways.
            Assert.Equal(At(cube), At(cube, (1, -1)));
        }

        [Fact]
        public void LocateBoxesSeveralObjectsAndCapsOpenBreps()
        {
            // Two boxes are located together through their shared bounding box, x 0..4, y 0..2, z
            // 0..2; face 0 gives the centre (2, 0, 1) of its -Y side.
            var c = new Locate().Set(0, BoxBrep(0, 0, 0, 1, 1, 1), BoxBrep(3, 0, 0, 4, 2, 2)).Solved();
            Near(new Point3d(2, 0, 1), c.Out<Plane>(0).Origin);
            // Solving a second time must give the same origin.
            Near(new Point3d(2, 0, 1), c.Solved().Out<Plane>(0).Origin);
            Assert.False(c.IsChecked("Box"));
            // Turning on Box moves the origin to (2, 1, 2), the centre of the top of that shared
            // box.
            Near(new Point3d(2, 1, 2), c.Click("Box").Out<Plane>(0).Origin);
            Assert.True(c.RoundTrip().IsChecked("Box"));

            var cube = BoxBrep(-5, -5, -5, 5, 5, 5);
            // Faces 0 to 4 of the cube leave an open brep that lacks face 5.
            var open = cube.DuplicateSubBrep(Enumerable.Range(0, 5).ToArray());
            var capped = new Locate().Set(0, open).Set(1, 5).Solved();
            // The preview still draws six points, as for a closed box, while output 3 still holds
            // five faces.
            Assert.Equal(6, capped.Preview().Count(d => d.Kind == "point"));
            Assert.Equal(5, capped.Out<Brep>(3).Faces.Count);

            // Points in a plane have a flat box: its face is their rectangle, edged once round.
            var flat = new Locate().Set(0, new Point3d(0, 0, 0), new Point3d(4, 2, 0)).Solved();
            Assert.Equal(12, flat.Outs<Curve>(2).Sum(e => e.GetLength()), 6);
        }

        [Fact]
        public void LocatePlaneFacesOutOfATiltedFace()
        {
            var cube = BoxBrep(-5, -5, -5, 5, 5, 5);
            // The cube is turned 20 degrees about X, so the +Z face normal becomes (0, -sin 20°,
            // cos 20°).
            cube.Rotate(20 * Math.PI / 180, Vector3d.XAxis, Point3d.Origin);
            var plane = new Locate().Set(0, cube).Set(1, 5).Solved().Out<Plane>(0);
            var up = new Vector3d(0, -Math.Sin(20 * Math.PI / 180), Math.Cos(20 * Math.PI / 180));
            // The plane lies at the centre of that face, 5 along the turned normal, and its Z axis
            // follows the normal.
            Near(new Point3d(up * 5), plane.Origin);
            Near(new Point3d(up), new Point3d(plane.ZAxis));
        }
    }
}
