/*
 * Exercises the selection, placement and shape components. Each one is built with the Host
 * helpers, solved or driven through its context menu, and its outputs are checked against
 * hand-worked boxes, points and lengths. The selection components send matching geometry to output
 * 0, the rest to output 1 and the chosen indices to output 2. Those tests switch between whole
 * geometry, faces and edges, and between overlapping and strict containment. Nested classes group
 * the tests by component and share the outer class's static helpers; several tests also confirm
 * that input geometry is left unchanged.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    public class SelectAndPlaceTests
    {
        /// <summary>
        /// Box is a struct, not a GeometryBase, so its box is read directly. Anything else must be
        /// GeometryBase or the cast throws.
        /// </summary>
        static BoundingBox Bounds(object g) => g is Box b ? b.BoundingBox : ((GeometryBase)g).GetBoundingBox(true);

        static Box Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
            new Box(new BoundingBox(x0, y0, z0, x1, y1, z1));

        /// <summary>
        /// Rounds to 4 decimals so points from arcs and rotations compare exactly despite floating
        /// noise.
        /// </summary>
        static Point3d Round(Point3d p, int digits = 4) =>
            new Point3d(Math.Round(p.X, digits), Math.Round(p.Y, digits), Math.Round(p.Z, digits));

        public class BoundingCurveTests
        {
            [Fact]
            public void RectangleLiesOnThePlaneNormalToTheThinnestSide()
            {
                // A 10 × 4 × 1 box is thinnest in Z, so the rectangle lies on XY at mid-height z
                // 0.5 around the centre (5, 2).
                var c = new Bounding_curve().Set(0, Box(0, 0, 0, 10, 4, 1)).Solved();
                var lines = c.Outs<Curve>(0);
                Assert.Equal("XY Plane", c.Message);
                // The side lengths come in the order 4, 10, 4, 10, and the first side runs up the
                // Y edge from (0, 0) to (0, 4).
                Assert.Equal(new[] { 4.0, 10, 4, 10 }, lines.Select(l => Math.Round(l.GetLength(), 9)));
                Assert.Equal(new Point3d(0, 0, 0.5), lines[0].PointAtStart);
                Assert.Equal(new Point3d(0, 4, 0.5), lines[0].PointAtEnd);
                Assert.Equal(new Point3d(5, 2, 0.5), c.Out<Plane>(1).Origin);
            }

            [Fact]
            public void PillAndCircleFromTheMenuAndKeptWhenSaved()
            {
                var pill = new Bounding_curve().Set(0, Box(0, 0, 0, 10, 4, 1)).Click("Pill");
                var crvs = pill.Outs<Curve>(0);
                // The pill's ends are half circles of radius 2, half the 4 width, so each is pi ×
                // 2 long; its straight sides are 10 - 4 = 6. The first curve starts at (2, 0),
                // where the left half circle meets the bottom side.
                Assert.Equal(new[] { 2 * Math.PI, 6, 2 * Math.PI, 6 }, crvs.Select(k => Math.Round(k.GetLength(), 9)), new Tol(1e-6));
                Assert.Equal(new Point3d(2, 0, 0.5), Round(crvs[0].PointAtStart));
                Assert.True(pill.RoundTrip().IsChecked("Pill"));

                // The circle's diameter follows the longer side, 10, so its length is 10 pi.
                var circle = new Bounding_curve().Set(0, Box(0, 0, 0, 10, 6, 1)).Click("Circle");
                var whole = Assert.Single(circle.Outs<Curve>(0));
                Assert.True(whole.IsClosed);
                Assert.Equal(10 * Math.PI, whole.GetLength(), 6);
            }

            [Fact]
            public void AutoPlaneFollowsTheThinnestSideAndThePlaneNumberWraps()
            {
                // The 2 × 1 × 6 box is thinnest in Y, giving ZX. Input 1 of 1 grows each side by
                // 2, so 6 and 2 become 8 and 4.
                var zx = new Bounding_curve().Set(0, Box(0, 0, 0, 2, 1, 6)).Set(1, 1.0).Solved();
                Assert.Equal("ZX Plane", zx.Message);
                Assert.Equal(new[] { 8.0, 4, 8, 4 }, zx.Outs<Curve>(0).Select(l => Math.Round(l.GetLength(), 9)));

                // A pill taller than wide in ZY is built along X and turned back a quarter.
                var zy = new Bounding_curve().Set(0, Box(0, 0, 0, 1, 3, 8), new Point3d(5, 5, 5)).Click("Pill");
                // With the point (5, 5, 5) the combined box is 5 × 5 × 8. Its half circles have
                // radius 2.5 (length 2.5 pi), and the straight run is 8 - 5 = 3.
                Assert.Equal("ZY Plane", zy.Message);
                var crvs = zy.Outs<Curve>(0);
                Assert.Equal(new Point3d(2.5, 5, 2.5), Round(crvs[0].PointAtStart));
                Assert.Equal(2.5 * Math.PI, crvs[0].GetLength(), 6);
                Assert.Equal(3, crvs[1].GetLength(), 6);

                // Input 2 of 4 picks XY even though X is this box's thinnest side.
                Assert.Equal("XY Plane", new Bounding_curve().Set(0, Box(0, 0, 0, 1, 3, 8)).Set(2, 4).Solved().Message);
            }
        }

        public class BoxSelectTests
        {
            [Fact]
            public void GeometryInsideAnyBoxIsSelected()
            {
                // The geometry at 1..2 lies within the first box, 0..3, and the far box plays no
                // part. The default mode is Overlapping with whole geometry.
                var c = new Box_Select().Set(0, Box(1, 1, 1, 2, 2, 2)).Set(1, Box(0, 0, 0, 3, 3, 3), Box(10, 10, 10, 11, 11, 11)).Solved();
                Assert.Equal(new BoundingBox(1, 1, 1, 2, 2, 2), Bounds(Assert.Single(c.Out(0))));
                Assert.Empty(c.Out(1));
                Assert.Equal(new[] { 0 }, c.Outs<int>(2));
                Assert.Equal("Overlapping\nGeometry Select", c.Message);
            }

            [Fact]
            public void WithoutBoxesTheGeometryGoesOut()
            {
                // With no boxes nothing is selected: the geometry goes to output 1 and the message
                // drops its mode line.
                var c = new Box_Select().Set(0, Box(0, 0, 0, 1, 1, 1)).Solved();
                Assert.Empty(c.Out(0));
                Assert.Single(c.Out(1));
                Assert.Empty(c.Out(2));
                Assert.Equal("Box Select", c.Message);
            }

            [Fact]
            public void FacesAndEdgesModesSplitTheBrepAndAreKeptWhenSaved()
            {
                // The z -1..2 box overlaps the cube's bottom and four sides, faces 0 to 4. The top
                // face at z 4 goes to output 1.
                var faces = new Box_Select().Set(0, Box(0, 0, 0, 4, 4, 4)).Set(1, Box(-1, -1, -1, 5, 5, 2)).Click("Faces");
                Assert.Equal(5, faces.Out<Brep>(0).Faces.Count);
                var top = faces.Out<Brep>(1);
                Assert.Equal(1, top.Faces.Count);
                Assert.Equal(4, Bounds(top).Min.Z);
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, faces.Outs<int>(2));

                // Strictly Inside keeps only the four bottom edges at z 0; the other 8 reach z 4
                // and go out.
                var edges = new Box_Select().Set(0, Box(0, 0, 0, 4, 4, 4)).Set(1, Box(-1, -1, -1, 5, 5, 2)).Click("Edges").Click("Strictly Inside");
                var inside = edges.Outs<Curve>(0);
                Assert.Equal(4, inside.Count);
                Assert.All(inside, e => Assert.Equal(0, Bounds(e).Max.Z));
                Assert.Equal(8, edges.Out(1).Count);
                Assert.Equal("Strictly Inside\nEdges Select", edges.Message);
                var copy = edges.RoundTrip();
                Assert.True(copy.IsChecked("Edges") && copy.IsChecked("Strictly Inside"));

                // A point has no faces: the selection falls back to whole geometry.
                var point = new Box_Select().Set(0, new Point3d(1, 1, 1)).Set(1, Box(0, 0, 0, 3, 3, 3)).Click("Faces");
                Assert.Equal("Overlapping\nGeometry Select", point.Message);
                Assert.Equal(new[] { 0 }, point.Outs<int>(2));
            }

            [Fact]
            public void UnionTreatsAllBoxesAsOneAndTwoDimensionsIgnoreZ()
            {
                // Neither far box holds the middle box, so strict selection finds nothing. Taken
                // as one union they span 0..10 and hold it.
                var far = new object[] { Box(0, 0, 0, 1, 1, 1), Box(9, 9, 0, 10, 10, 1) };
                var between = Box(4, 4, 0, 6, 6, 1);
                Assert.Empty(new Box_Select().Set(0, between).Set(1, far).Click("Strictly Inside").Out(2));
                var union = new Box_Select().Set(0, between).Set(1, far).Click("Strictly Inside").Click("Union - Treat boxes input as 1 object");
                Assert.Equal(new[] { 0 }, union.Outs<int>(2));
                Assert.True(union.RoundTrip().IsChecked("Union - Treat boxes input as 1 object"));
                // Moving the geometry to 20..21, outside the union, empties the selection while
                // Union stays on.
                Assert.Empty(union.Set(0, Box(20, 20, 0, 21, 21, 1)).Solved().Out(2));

                // The tall box reaches z 9, beyond the 0..3 box. 2D checks ignore Z, so the box is
                // then selected.
                var tall = new Box_Select().Set(0, Box(1, 1, 1, 2, 2, 9)).Set(1, Box(0, 0, 0, 3, 3, 3)).Click("Strictly Inside");
                Assert.Empty(tall.Out(2));
                Assert.Equal(new[] { 0 }, tall.Click("2D only check X and Y").Outs<int>(2));
            }
        }

        public class CentreTests
        {
            [Fact]
            public void CentreMovesTheBoxCentreToTheOrigin()
            {
                // The centre (4, 6, 1) goes to the origin, a move of (-4, -6, -1).
                var box = Box(2, 4, 0, 6, 8, 2);
                var c = new Centre().Set(0, box).Solved();
                Assert.Equal(new BoundingBox(-2, -2, -1, 2, 2, 1), Bounds(c.Out(0)[0]));
                Assert.Equal(new Vector3d(-4, -6, -1), c.Out<Vector3d>(1));
                Assert.Equal("Union", c.Message);
            }

            [Fact]
            public void LocationPicksAKeyPointAndWrapsRound()
            {
                // Location 0 puts the min corner at the origin and -1 puts the max corner there.
                Assert.Equal(new BoundingBox(0, 0, 0, 4, 4, 2), Bounds(new Centre().Set(0, Box(2, 4, 0, 6, 8, 2)).Set(1, 0).Solved().Out(0)[0]));
                Assert.Equal(new BoundingBox(-4, -4, -2, 0, 0, 0), Bounds(new Centre().Set(0, Box(2, 4, 0, 6, 8, 2)).Set(1, -1).Solved().Out(0)[0]));
                // 29 wraps to 2: the max corner in X, the min corner in Y and Z.
                Assert.Equal(new Vector3d(-6, -4, 0), new Centre().Set(0, Box(2, 4, 0, 6, 8, 2)).Set(1, 29).Solved().Out<Vector3d>(1));
            }

            [Fact]
            public void UnionMovesTheGroupAndIndividualMovesEachItem()
            {
                var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(2, 0, 0));
                // In Union the box and point share one box, 0..4 × 0..2 × 0..2, centred at (2, 1,
                // 1). That gives one move, and the point lands at (2, -1, -1).
                var union = new Centre().Set(0, Box(0, 0, 0, 2, 2, 2), new Point3d(4, 0, 0)).Solved();
                Assert.Single(union.Out(1));
                Assert.Equal(new Point3d(2, -1, -1), (Point3d)union.Out(0)[1]);

                // In Individual each item is centred on its own, giving three moves. The line's
                // centre (1, 0, 0) moves, so its start reaches -1, while the input line stays at
                // the origin.
                var each = new Centre().Set(0, Box(0, 0, 0, 2, 2, 2), new Point3d(4, 0, 0), line).Click("Individual");
                Assert.Equal(new BoundingBox(-1, -1, -1, 1, 1, 1), Bounds(each.Out(0)[0]));
                Assert.Equal(Point3d.Origin, (Point3d)each.Out(0)[1]);
                Assert.Equal(new Point3d(-1, 0, 0), ((Curve)each.Out(0)[2]).PointAtStart);
                Assert.Equal(3, each.Out(1).Count);
                Assert.Equal(new Point3d(0, 0, 0), line.PointAtStart);
                Assert.Equal("Individual", each.Message);
                Assert.True(each.RoundTrip().IsChecked("Individual"));
            }
        }

        public class CentrePointTests
        {
            [Fact]
            public void CentrePointOfACubeMovedOntoTheOrigin()
            {
                // Location 0 moves the default cube's min corner to the origin, so its centre at
                // (5, 5, 5) shows a side of 10.
                var cube = new Cube().Solved();
                var moved = new Centre().Wire(0, cube, 0).Set(1, 0).Solved();
                Assert.Equal(new Point3d(5, 5, 5), new Centre_Point().Wire(0, moved, 0).Solved().Out<Point3d>(0));
            }

            [Fact]
            public void UnionGivesOneCentreAndIndividualOneEach()
            {
                // Union gives the midpoint (1, 2, 3) of the two points, and after Individual each
                // point is its own centre. No input gives no output.
                var c = new Centre_Point().Set(0, new Point3d(0, 0, 0), new Point3d(2, 4, 6)).Solved();
                Assert.Equal(new Point3d(1, 2, 3), c.Out<Point3d>(0));
                c.Click("Individual");
                Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(2, 4, 6) }, c.Outs<Point3d>(0));
                Assert.True(c.RoundTrip().IsChecked("Individual"));
                Assert.Empty(new Centre_Point().Solved().Out(0));
            }
        }

        public class PearTests
        {
            [Fact]
            public void PearJoinsTwoArcsByTheirOuterTangents()
            {
                // The closed join's length of 19.565 is the sum of the four curves, 2.3728 +
                // 3.7081 + 9.776 + 3.7081. Output 2 holds the centres (0, 2) and (0, -2).
                var c = new Pear().Solved();
                var crvs = c.Outs<Curve>(0);
                Assert.Equal(new[] { new Point3d(-0.927, 2.375, 0), new Point3d(0.927, 2.375, 0), new Point3d(2.3176, -1.0625, 0), new Point3d(-2.3176, -1.0625, 0) },
                    crvs.Select(k => Round(k.PointAtStart)));
                Assert.Equal(new[] { 2.3728, 3.7081, 9.776, 3.7081 }, crvs.Select(k => Math.Round(k.GetLength(), 4)));
                var joined = c.Out<Curve>(1);
                Assert.True(joined.IsClosed);
                Assert.Equal(19.565, joined.GetLength(), 3);
                Assert.Equal(new[] { new Point3d(0, 2, 0), new Point3d(0, -2, 0) }, c.Outs<Point3d>(2));
                Assert.Equal(new[] { new Point3d(0, 1, 0), new Point3d(0, 0.5, 0) }, c.Outs<Point3d>(3));
            }

            [Fact]
            public void OrientTurnsOrShiftsAndATooSmallGapGivesTwoCircles()
            {
                // Orient 2 turns the centres onto the X axis, and orient 7 shifts both down by
                // 0.5.
                Assert.Equal(new[] { new Point3d(-2, 0, 0), new Point3d(2, 0, 0) }, new Pear().Set(3, 2).Solved().Outs<Point3d>(2).Select(p => Round(p)));
                Assert.Equal(new[] { new Point3d(0, 1.5, 0), new Point3d(0, -2.5, 0) }, new Pear().Set(3, 7).Solved().Outs<Point3d>(2));

                // A gap of 1.5 gives two closed circles of lengths 2 pi and 5 pi (radii 1 and 2.5)
                // and no joined curve.
                var circles = new Pear().Set(2, 1.5).Solved();
                Assert.Equal(new[] { 2 * Math.PI, 5 * Math.PI }, circles.Outs<Curve>(0).Select(k => k.GetLength()), new Tol(1e-6));
                Assert.All(circles.Outs<Curve>(0), k => Assert.True(k.IsClosed));
                Assert.Empty(circles.Out(1));
            }
        }

        public class PlaceTests
        {
            [Fact]
            public void PlaceMovesFromWorldXYOntoThePlane()
            {
                // With the point (0, 0, 5) as target the move is a pure translation of 5 in Z.
                var c = new Place().Set(0, new Point3d(1, 0, 0)).Set(1, new Point3d(0, 0, 5)).Solved();
                Assert.Equal(new Point3d(1, 0, 5), c.Out<Point3d>(0));
                Assert.Equal(Transform.Translation(0, 0, 5), c.Out<Transform>(1));
            }

            [Fact]
            public void PlaceTurnsOntoATiltedPlaneAndLeavesTheInputAlone()
            {
                var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
                // The target plane has its X along world Y and its Y along world Z, so the unit
                // line on X maps from (3, 3, 3) to (3, 4, 3). The input line stays put, and with
                // no plane there is no output.
                var c = new Place().Set(0, line).Set(1, new Plane(new Point3d(3, 3, 3), Vector3d.YAxis, Vector3d.ZAxis)).Solved();
                var placed = c.Out<Curve>(0);
                Assert.Equal(new Point3d(3, 3, 3), placed.PointAtStart);
                Assert.Equal(new Point3d(3, 4, 3), Round(placed.PointAtEnd));
                Assert.Equal(new Point3d(1, 0, 0), line.PointAtEnd);
                Assert.Empty(new Place().Set(0, new Point3d(1, 0, 0)).Solved().Out(0));
            }
        }

        public class PlaneSelectTests
        {
            /// <summary>
            /// The box is a 0..2 square from z -1 to 1, straddling z 0.
            /// </summary>
            static Plane_Select Select(Plane plane) => new Plane_Select().Set(0, Box(0, 0, -1, 2, 2, 1)).Set(1, plane);

            [Fact]
            public void GeometryReachingAboveThePlaneIsInside()
            {
                // When overlapping, the box reaches above XY and is selected; strict selection
                // needs it wholly above, so it finds nothing.
                var c = Select(Plane.WorldXY).Solved();
                Assert.Single(c.Out(0));
                Assert.Equal(new[] { 0 }, c.Outs<int>(2));
                Assert.Equal("Overlapping\nGeometry Select", c.Message);
                var strict = Select(Plane.WorldXY).Click("Strictly Inside");
                Assert.Empty(strict.Out(0));
                Assert.Empty(strict.Out(2));
                // Turned over, the plane's upper side is world -Z: the box is strictly inside below z = 2.
                var flipped = new Plane(new Point3d(0, 0, 2), Vector3d.XAxis, -Vector3d.YAxis);
                Assert.Equal(new[] { 0 }, Select(flipped).Click("Strictly Inside").Outs<int>(2));
            }

            [Fact]
            public void FacesAndEdgesAreSortedBySideAndKeptWhenSaved()
            {
                // Every face except the bottom, face 4 at z -1, reaches z 0 or above, so face 4
                // alone goes out.
                var faces = Select(Plane.WorldXY).Click("Faces");
                Assert.Equal(5, faces.Out<Brep>(0).Faces.Count);
                Assert.Equal(new[] { 0, 1, 2, 3, 5 }, faces.Outs<int>(2));
                Assert.Equal(-1, Bounds(faces.Out<Brep>(1)).Max.Z);

                var edges = Select(Plane.WorldXY).Click("Edges").Click("Strictly Inside");
                // Strict edges are only the top ones, 4 to 7 at z 1, and the other 8 go to output
                // 1.
                Assert.Equal(new[] { 4, 5, 6, 7 }, edges.Outs<int>(2));
                Assert.All(edges.Outs<Curve>(0), e => Assert.Equal(1, Bounds(e).Min.Z));
                Assert.Equal(8, edges.Out(1).Count);
                Assert.True(edges.RoundTrip().IsChecked("Edges"));
            }
        }

        public class QuadrilateralTests
        {
            static Point3d[] Corners(Quadrilateral q) => q.Outs<Point3d>(2).Select(p => Round(p)).ToArray();

            static Point3d[] Pts(params double[] xy) =>
                Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)).ToArray();

            [Fact]
            public void ParallelogramLeansByTheAngle()
            {
                // The default is a square of ±5. Input 3 of 45 shifts the top corners right and
                // the bottom corners left by 5, which is tan 45 × 5.
                Assert.Equal(Pts(-5, -5, -5, 5, 5, 5, 5, -5), Corners(new Quadrilateral().Solved()));
                var c = new Quadrilateral().Set(3, 45.0).Solved();
                Assert.Equal(Pts(-10, -5, 0, 5, 10, 5, 0, -5), Corners(c));
                Assert.True(c.Out<Curve>(1).IsClosed);
                Assert.Equal(4, c.Out(0).Count);
            }

            [Fact]
            public void MenuShapesUseTheInsetsAndAreKeptWhenSaved()
            {
                // Trapezium with inset 2 pulls the top corners in from ±5 to ±3. Kite with inset 4
                // moves its top point down to y 3.
                Assert.Equal(Pts(-5, -5, -3, 5, 3, 5, 5, -5), Corners(new Quadrilateral().Set(2, 2.0).Click("Trapezium")));
                Assert.Equal(Pts(-8, -4, -2, 4, 8, 4, 2, -4), Corners(new Quadrilateral().Set(2, 3.0).Click("Rhombus")));
                var kite = new Quadrilateral().Set(2, 4.0).Click("Kite");
                Assert.Equal(Pts(0, -5, -5, 0, 0, 3, 5, 0), Corners(kite));
                Assert.Equal("Kite", kite.Message);
                Assert.True(kite.RoundTrip().IsChecked("Kite"));
            }
        }

        public class ResizeTests
        {
            [Fact]
            public void ResizeScalesOneAxisAboutTheCentre()
            {
                // Input 2 of 10 sets the X size about the box centre x 2, giving -3..7, a scale of
                // 10 / 4 = 2.5. This mode draws no preview.
                var c = new Resize().Set(0, Box(0, 0, 0, 4, 4, 4)).Set(2, 10.0).Solved();
                Assert.Equal(new BoundingBox(-3, 0, 0, 7, 4, 4), Bounds(c.Out(0)[0]));
                Assert.Equal(new Vector3d(2.5, 1, 1), c.Out<Vector3d>(2));
                Assert.Empty(c.Preview());
            }

            [Fact]
            public void ResizeAllAndReferenceMatchingWithAlignment()
            {
                // Resize All scales every axis by 2.5 about the centre (2, 2, 2).
                var all = new Resize().Set(0, Box(0, 0, 0, 4, 4, 4)).Set(2, 10.0).Click("Resize All");
                Assert.Equal(new BoundingBox(-3, -3, -3, 7, 7, 7), Bounds(all.Out(0)[0]));

                // True on inputs 2 and 3 matches X and Y to the 10 × 20 reference while Z keeps 4.
                // Alignment puts the box's min corner on the reference's, and the preview draws 12
                // lines.
                var match = new Resize().Set(0, Box(0, 0, 0, 4, 4, 4)).Set(1, Box(0, 0, 0, 10, 20, 30)).Set(2, true).Set(3, true).Click("Align to Reference");
                Assert.Equal(new BoundingBox(0, 0, 0, 10, 20, 4), Bounds(match.Out(0)[0]));
                Assert.Equal(12, match.Preview().Count(d => d.Kind == "line"));
                Assert.Equal("Aligned", match.Message);

                // False keeps an axis's size but still aligns along it; a number wins over true.
                var locked = new Resize().Set(0, Box(0, 0, 0, 4, 2, 1)).Set(1, Box(0, 0, 0, 10, 20, 30)).Set(2, false).Set(3, 6.0).Set(4, true).Click("Align to Reference");
                // False keeps X at 4 (scale 1), and the number 6 takes Y from 2 to 6 (scale 3),
                // with Z also scaled 3. Each axis is then centred on the reference centre (5, 10,
                // 15): 3..7, 7..13, 13.5..16.5.
                Assert.Equal(new Vector3d(1, 3, 3), locked.Out<Vector3d>(2));
                Assert.Equal(new BoundingBox(3, 7, 13.5, 7, 13, 16.5), Bounds(locked.Out(0)[0]));
            }

            [Fact]
            public void GroupResizesAllItemsAsOneAndIsKeptWhenSaved()
            {
                var source = Box(0, 0, 0, 4, 4, 4).ToBrep();
                // As a group the items span 0..8, centred at 4. 12 / 8 = 1.5 in X maps 0 → -2, 4 →
                // 4, 6 → 7 and 8 → 10. One scale vector comes out and the source brep is
                // unchanged.
                var c = new Resize().Set(0, source, Box(6, 0, 0, 8, 2, 2)).Set(2, 12).Click("Treat as Group");
                Assert.Equal(new BoundingBox(-2, 0, 0, 4, 4, 4), Bounds(c.Out(0)[0]));
                Assert.Equal(new BoundingBox(7, 0, 0, 10, 2, 2), Bounds(c.Out(0)[1]));
                Assert.Equal(new Vector3d(1.5, 1, 1), Assert.Single(c.Outs<Vector3d>(2)));
                Assert.Equal(new BoundingBox(0, 0, 0, 4, 4, 4), Bounds(source));
                Assert.True(c.RoundTrip().IsChecked("Treat as Group"));
            }
        }

        public class RevolveTests
        {
            static readonly Line Profile = new Line(new Point3d(1, 0, 0), new Point3d(1, 0, 2));

            [Fact]
            public void RevolveTurnsTheProfileAFullCircleAboutZ()
            {
                // The line at x 1, from z 0 to 2, turned a full circle about Z gives one face of
                // radius 1.
                var c = new Revolve().Set(0, Profile).Solved();
                var brep = c.Out<Brep>(0);
                Assert.Equal(1, brep.Faces.Count);
                Assert.Equal(new BoundingBox(-1, -1, 0, 1, 1, 2), Bounds(brep));
                Assert.Equal(1, Assert.Single(c.Outs<Brep>(1)).Faces.Count);
            }

            [Fact]
            public void CapsAngleAndAxisAreHonoured()
            {
                // Both caps close the tube into a 3-face solid, and both checks survive saving. An
                // angle of 90 gives a quarter, 0..1 in X and Y.
                var capped = new Revolve().Set(0, Profile).Click("Start Cap").Click("End Cap");
                var solid = capped.Out<Brep>(0);
                Assert.Equal(3, solid.Faces.Count);
                Assert.True(solid.IsSolid);
                var copy = capped.RoundTrip();
                Assert.True(copy.IsChecked("Start Cap") && copy.IsChecked("End Cap"));

                Assert.Equal(new BoundingBox(0, 0, 0, 1, 1, 2), Bounds(new Revolve().Set(0, Profile).Set(1, 90.0).Solved().Out<Brep>(0)));
                // A line along X, one off the X axis, turned about that axis is a tube of radius 1.
                var along = new Line(new Point3d(0, 1, 0), new Point3d(2, 1, 0));
                var tube = new Revolve().Set(0, along).Set(2, new Grasshopper.Kernel.Types.GH_Vector(Vector3d.XAxis)).Solved();
                Assert.Equal(new BoundingBox(0, -1, -1, 2, 1, 1), Bounds(tube.Out<Brep>(0)));
            }
        }

        public class SurfaceTests
        {
            [Fact]
            public void SurfaceIsARectangleOnTheWorldXYPlane()
            {
                // The default surface is 1 × 1 centred on the origin, and inputs 1 and 2 set its X
                // and Y sizes.
                Assert.Equal(new BoundingBox(-0.5, -0.5, 0, 0.5, 0.5, 0), Bounds(new Plane_Surface().Solved().Out(0)[0]));
                Assert.Equal(new BoundingBox(-2, -1, 0, 2, 1, 0), Bounds(new Plane_Surface().Set(1, 4.0).Set(2, 2.0).Solved().Out(0)[0]));
            }

            [Fact]
            public void MenuPlaneOneSideAndBoundaryCurves()
            {
                // On the YZ plane the 4 runs along Y and the 2 along Z.
                var yz = new Plane_Surface().Set(1, 4.0).Set(2, 2.0).Click("Plane World YZ");
                Assert.Equal(new BoundingBox(0, -2, -1, 0, 2, 1), Bounds(yz.Out(0)[0]));
                Assert.True(yz.RoundTrip().IsChecked("Plane World YZ"));
                // A plane input wins over the menu; one side given makes a square.
                var square = new Plane_Surface().Set(0, new Point3d(0, 0, 3)).Set(2, 3.0).Click("Plane World ZX");
                Assert.Equal(new BoundingBox(-1.5, -1.5, 3, 1.5, 1.5, 3), Bounds(square.Out(0)[0]));

                // The circle input sets the boundary, so the 9 has no effect and the edges total 4
                // pi.
                var disc = new Plane_Surface().Set(1, 9.0).Set(3, new Circle(2)).Solved().Out<Brep>(0);
                Assert.Equal(1, disc.Faces.Count);
                Assert.Equal(4 * Math.PI, disc.Edges.Sum(e => e.GetLength()), 6);
            }
        }

        public class PillTests
        {
            [Fact]
            public void PillHasHalfCircleEndsAndStraightSides()
            {
                // The default pill has half circles of radius 1.25 (pi × 1.25 ≈ 3.927) and
                // straight sides of 6, totalling 2 × 3.927 + 12 = 19.854, with centres at x ±3.
                var c = new Pill().Solved();
                var crvs = c.Outs<Curve>(0);
                Assert.Equal(new[] { 3.927, 6, 3.927, 6 }, crvs.Select(k => Math.Round(k.GetLength(), 3)));
                Assert.Equal(new Point3d(-3, 1.25, 0), crvs[1].PointAtStart);
                Assert.Equal(new Point3d(3, 1.25, 0), crvs[1].PointAtEnd);
                Assert.Equal(19.854, c.Out<Curve>(1).GetLength(), 3);
                Assert.Equal(new[] { new Point3d(-3, 0, 0), new Point3d(3, 0, 0) }, c.Outs<Point3d>(2));
            }

            [Fact]
            public void TallPillsStandUpAndOrientTurnsAboutAPivot()
            {
                // 2.5 by 8.5 stands along Y with centres (8.5 - 2.5) / 2 = 3 from the origin.
                // Orient 2 shifts the centres to 0 and 6.
                var tall = new Pill().Set(0, 2.5).Set(1, 8.5).Solved();
                Assert.Equal(new[] { new Point3d(0, -3, 0), new Point3d(0, 3, 0) }, tall.Outs<Point3d>(2).Select(p => Round(p)));
                Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(6, 0, 0) }, new Pill().Set(2, 2).Solved().Outs<Point3d>(2));
                // Pivot Width makes the whole length the straight run.
                var wide = new Pill().Set(0, 10.0).Set(1, 4.0).Click("Pivot Width");
                Assert.Equal(10, wide.Outs<Curve>(0)[1].GetLength(), 9);
                Assert.True(wide.RoundTrip().IsChecked("Pivot Width"));
            }

            [Fact]
            public void EqualSidesGiveACircleOfTwoHalves()
            {
                // Equal sides of 4 leave no straight run, only two half circles of radius 2.
                var c = new Pill().Set(0, 4.0).Set(1, 4.0).Solved();
                var halves = c.Outs<Curve>(0);
                Assert.Equal(2, halves.Count);
                Assert.All(halves, h => Assert.Equal(2 * Math.PI, h.GetLength(), 6));
                Assert.Equal(4 * Math.PI, c.Out<Curve>(1).GetLength(), 6);
            }

            [Fact]
            public void SmoothPillsAreClosedWithFourOrTwoCurves()
            {
                var smooth = new Pill().Click("Smooth");
                Assert.Equal(4, smooth.Out(0).Count);
                Assert.True(smooth.Out<Curve>(1).IsClosed);
                Assert.True(smooth.RoundTrip().IsChecked("Smooth"));
                // Short pills (straight run under 1.4 radii) are one smooth curve cut in two halves.
                foreach (var x in new[] { 3.0, 3.3 })
                {
                    // A length of 3 or 3.3 with a width of 2 gives radius 1 and a straight run of
                    // 1 or 1.3, both under 1.4.
                    var shortPill = new Pill().Set(0, x).Set(1, 2.0).Click("Smooth");
                    var halves = shortPill.Outs<Curve>(0);
                    Assert.Equal(2, halves.Count);
                    Assert.Equal(0, halves[0].PointAtEnd.DistanceTo(halves[1].PointAtStart), 9);
                    Assert.True(shortPill.Out<Curve>(1).IsClosed);
                }
            }
        }

        public class EdgesTests
        {
            static Brep PlaneWithPillHole()
            {
                // A trimmed plane bounded by the default pill, so its naked edges are the pill's
                // four curves.
                var pill = new Pill().Solved().Out<Curve>(1);
                return Brep.CreateTrimmedPlane(Plane.WorldXY, pill);
            }

            [Fact]
            public void NakedEdgesOfAnOpenBrepAreFoundAndHighlighted()
            {
                // Naked mode, the default, finds edges 0 to 3, whose lengths sum to the pill's
                // 19.854, and the preview draws each one.
                var c = new Edges().Set(0, PlaneWithPillHole()).Solved();
                Assert.Equal(new[] { 0, 1, 2, 3 }, c.Outs<int>(1));
                Assert.Equal(19.854, c.Outs<Curve>(0).Sum(e => e.GetLength()), 3);
                Assert.Equal(4, c.Preview().Count(d => d.Kind == "curve"));
            }

            [Fact]
            public void LoopChainsTangentEdgesAndHighlightCanBeTurnedOff()
            {
                // Loop returns the four edges together in a single path.
                var looped = new Edges().Set(0, PlaneWithPillHole()).Click("Loop");
                Assert.Equal(4, looped.Out(0).Count);
                Assert.Single(looped.Params.Output[0].VolatileData.Paths);
                Assert.True(looped.RoundTrip().IsChecked("Loop"));

                // The two rims of an open tube are not joined to anything, so Loop leaves them out.
                var tube = Brep.CreateFromRevSurface(RevSurface.Create(new Line(1, 0, 0, 1, 0, 2), new Line(0, 0, 0, 0, 0, 1)), false, false);
                var rims = new Edges().Set(0, tube).Solved();
                Assert.Equal(2, rims.Out(0).Count);
                Assert.Empty(rims.Click("Loop").Out(0));

                // Turning Highlight Naked Edges off keeps the output but draws nothing.
                var dark = new Edges().Set(0, PlaneWithPillHole()).Click("Highlight Naked Edges");
                Assert.Equal(4, dark.Out(0).Count);
                Assert.Empty(dark.Preview());
            }

            [Fact]
            public void AClosedBoxHasNoNakedEdgesButTwelveSharpOnes()
            {
                // A closed box has no naked edges. With Naked off, Sharp finds all 12 edges and
                // Smooth finds none.
                var box = Box(0, 0, 0, 1, 1, 1).ToBrep();
                Assert.Empty(new Edges().Set(0, box).Solved().Out(0));
                var sharp = new Edges().Set(0, box).Click("Naked").Click("Sharp");
                Assert.Equal(12, sharp.Out(0).Count);
                Assert.Empty(new Edges().Set(0, box).Click("Naked").Click("Smooth").Out(0));
                Assert.False(sharp.RoundTrip().IsChecked("Naked"));
            }
        }

        /// <summary>Compares doubles to a tolerance.</summary>
        class Tol(double tol) : System.Collections.Generic.IEqualityComparer<double>
        {
            /// <summary>
            /// Two doubles count as equal when they differ by at most the tolerance.
            /// </summary>
            public bool Equals(double a, double b) => Math.Abs(a - b) <= tol;
            /// <summary>
            /// Every double hashes to 0, so Equals alone decides; hashes can't be made to agree for
            /// values that are only near each other.
            /// </summary>
            public int GetHashCode(double d) => 0;
        }
    }
}
