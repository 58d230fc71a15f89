/*
 * Xunit tests for the curve and text components of the library: corner filleting, splitting by
 * planes, rectangles built from sizes or from existing lines, text outlines and line outlines with
 * hatches. Each test fills component inputs by index (or wires them to another solved component),
 * solves or clicks a menu item, and checks lengths, end points, labels drawn in the preview, and
 * menu switches after RoundTrip. Most expected values are sums of straight sides and
 * quarter-circle or chamfer lengths worked out from the input sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    public class FilletCurvesTests
    {
        /// <summary>
        /// Four lines running round a square of side s, each starting where the last one ended.
        /// </summary>
        static Curve[] Square(double s) => new Curve[]
        {
            new LineCurve(new Point3d(0, 0, 0), new Point3d(s, 0, 0)), new LineCurve(new Point3d(s, 0, 0), new Point3d(s, s, 0)),
            new LineCurve(new Point3d(s, s, 0), new Point3d(0, s, 0)), new LineCurve(new Point3d(0, s, 0), new Point3d(0, 0, 0)),
        };

        /// <summary>
        /// An L of two lines: 10 along x, then up to the given height.
        /// </summary>
        static Curve[] Open(double up) => new Curve[]
        {
            new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new LineCurve(new Point3d(10, 0, 0), new Point3d(10, up, 0)),
        };

        /// <summary>
        /// Passes when the points are within 1e-6 of each other and reports both points otherwise.
        /// </summary>
        static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-6, $"{actual} is not {expected}");

        [Fact]
        public void FilletCutsEachCornerOfASquareByTheRadius()
        {
            // Radius 1 with blend 0 cuts each corner with a chamfer: every side loses 1 at both
            // ends (10 - 2 = 8) and each cut is sqrt 2 long.
            var c = new Fillet_Curves().Set(0, Square(10)).Set(1, 1.0).Set(2, 0.0).Solved();
            var pieces = c.Outs<Curve>(0);
            Assert.Equal(8, pieces.Count);
            Assert.All(pieces.Where((p, i) => i % 2 == 0), p => Assert.Equal(8, p.GetLength(), 6));
            Assert.All(pieces.Where((p, i) => i % 2 == 1), p => Assert.Equal(Math.Sqrt(2), p.GetLength(), 6));
            var joined = c.Out<Curve>(1);
            Assert.True(joined.IsClosed);
            Assert.Equal(32 + 4 * Math.Sqrt(2), joined.GetLength(), 6);
            var preview = c.Preview();
            // Corners are labelled 0 to 3 in order, one point per corner.
            Assert.Equal(new[] { "0", "1", "2", "3" }, preview.Where(d => d.Kind == "text").Select(d => ((Text3d)d.Item).Text));
            Assert.Equal(4, preview.Count(d => d.Kind == "point"));
        }

        [Fact]
        public void FilletBlendSignChoosesArcOrLineAndOpenEndsStayWhole()
        {
            // Blend -1 makes each corner a quarter circle of radius 1, pi / 2 long, so the loop is
            // 32 + 2 pi.
            var arcs = new Fillet_Curves().Set(0, Square(10)).Set(1, 1.0).Set(2, -1.0).Solved();
            Assert.All(arcs.Outs<Curve>(0).Where((p, i) => i % 2 == 1), p => Assert.Equal(Math.PI / 2, p.GetLength(), 6));
            Assert.Equal(32 + 2 * Math.PI, arcs.Out<Curve>(1).GetLength(), 6);

            // On the open L only the middle corner is cut, by 2 each way: the pieces run
            // (0,0)-(8,0), (8,0)-(10,2) and (10,2)-(10,10).
            var open = new Fillet_Curves().Set(0, Open(10)).Set(1, 2.0).Set(2, 0.0).Solved().Outs<Curve>(0);
            var ends = new[] { new Point3d(0, 0, 0), new Point3d(8, 0, 0), new Point3d(10, 2, 0), new Point3d(10, 10, 0) };
            Assert.Equal(3, open.Count);
            for (int i = 0; i < 3; i++)
            {
                Near(ends[i], open[i].PointAtStart);
                Near(ends[i + 1], open[i].PointAtEnd);
            }

            // Radius 0 leaves the four sides whole, 40 in all.
            var sharp = new Fillet_Curves().Set(0, Square(10)).Set(1, 0.0).Solved();
            Assert.All(sharp.Outs<Curve>(0), p => Assert.Equal(10, p.GetLength(), 9));
            Assert.Equal(40, sharp.Out<Curve>(1).GetLength(), 9);
        }

        [Fact]
        public void FilletTrimsEachCornerByItsOwnRadiusOnBothSidesTheSeamAndAnOpenFirstCornerIncluded()
        {
            // A 6-8-10 right triangle with its seam at the origin.
            var triangle = new Curve[]
            {
                new LineCurve(new Point3d(0, 0, 0), new Point3d(8, 0, 0)), new LineCurve(new Point3d(8, 0, 0), new Point3d(8, 6, 0)),
                new LineCurve(new Point3d(8, 6, 0), new Point3d(0, 0, 0)),
            };
            // Radii 1 and 2: the corner at (8,0) is cut by 1, and those at (8,6) and at the seam
            // (0,0) by 2, along each adjacent side. On the hypotenuse, 2 is 1.6 in x and 1.2 in y.
            var pieces = new Fillet_Curves().Set(0, triangle).Set(1, 1.0, 2.0).Set(2, 0.0).Solved().Outs<Curve>(0);
            var ends = new[] { new Point3d(2, 0, 0), new Point3d(7, 0, 0), new Point3d(8, 1, 0), new Point3d(8, 4, 0), new Point3d(6.4, 4.8, 0), new Point3d(1.6, 1.2, 0) };
            Assert.Equal(6, pieces.Count);
            for (int i = 0; i < 6; i++)
                Near(ends[i], pieces[i].PointAtStart);

            // The open L's single corner at (10,0) takes the first radius of 1.
            var open = new Fillet_Curves().Set(0, Open(10)).Set(1, 1.0, 3.0).Set(2, 0.0).Solved().Outs<Curve>(0);
            Near(new Point3d(9, 0, 0), open[0].PointAtEnd);
            Near(new Point3d(10, 1, 0), open[2].PointAtStart);
        }

        [Fact]
        public void FilletBullyDropsASegmentTooShortForItsTrimsAndIsSaved()
        {
            // Radius 5 on a leg only 3 long: the joined curve still ends at the leg's end, (10,3).
            var clamped = new Fillet_Curves().Set(0, Open(3)).Set(1, 5.0).Solved();
            Near(new Point3d(10, 3, 0), clamped.Out<Curve>(1).PointAtEnd);

            // With bully on, the leg too short for its trim is dropped, leaving one piece up to 10
            // - 5 = 5.
            var c = new Fillet_Curves().Set(0, Open(3)).Set(1, 5.0).Click("bully");
            var piece = Assert.Single(c.Out(0));
            Near(new Point3d(5, 0, 0), ((Curve)piece).PointAtEnd);
            Assert.False(c.Out<Curve>(1).IsClosed);
            Assert.True(c.RoundTrip().IsChecked("bully"));

            // The second segment is only 1 long, too short for two trims of 2.
            var zigzag = new Curve[]
            {
                new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new LineCurve(new Point3d(10, 0, 0), new Point3d(10, 1, 0)),
                new LineCurve(new Point3d(10, 1, 0), new Point3d(11, 1, 0)), new LineCurve(new Point3d(11, 1, 0), new Point3d(11, 11, 0)),
            };
            // Bully drops the short segment; the middle piece of the three ends 2 up the last
            // segment, at (11,3).
            var two = new Fillet_Curves().Set(0, zigzag).Set(1, 2.0).Set(2, 0.0).Click("bully").Outs<Curve>(0);
            Assert.Equal(3, two.Count);
            Near(new Point3d(11, 3, 0), two[1].PointAtEnd);
        }

        [Fact]
        public void FilletTakesACurveWithNoCorners()
        {
            // A half circle of radius 5 has no corners and comes back as a single piece 5 pi long.
            var arc = new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(5, 5, 0), new Point3d(10, 0, 0)));
            Assert.Equal(5 * Math.PI, Assert.Single(new Fillet_Curves().Set(0, arc).Solved().Outs<Curve>(0)).GetLength(), 6);
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            Assert.Equal(10, Assert.Single(new Fillet_Curves().Set(0, line).Solved().Outs<Curve>(0)).GetLength(), 6);

            // A full circle of radius 5 keeps its 10 pi length when joined.
            var circle = new Fillet_Curves().Set(0, new ArcCurve(new Circle(5))).Set(2, -1.0).Solved();
            Assert.Equal(10 * Math.PI, circle.Out<Curve>(1).GetLength(), 6);
        }
    }

    public class SplitCurvesTests
    {
        /// <summary>
        /// Reads every branch of an output's data tree as a list of curves, so that tests can check
        /// how pieces are grouped per plane.
        /// </summary>
        static List<List<Curve>> Branches(GH_Component c, int output)
        {
            var data = c.Params.Output[output].VolatileData;
            return data.Branches.Select(b => b.Select(g => (Curve)g.ScriptVariable()).ToList()).ToList();
        }

        /// <summary>
        /// A closed rectangle in the XZ plane, 10 wide, from z0 to z1.
        /// </summary>
        static Curve Box(double z0, double z1) =>
            new PolylineCurve(new[] { new Point3d(0, 0, z0), new Point3d(10, 0, z0), new Point3d(10, 0, z1), new Point3d(0, 0, z1), new Point3d(0, 0, z0) });

        [Fact]
        public void SplitCurvesCutsALineByAPlaneAndLeavesTheInputWhereItWas()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            // The plane at x = 4 splits the 10-long line into pieces of 4 and 6 in separate
            // branches; output 2 holds the cut points.
            var c = new Split_curves().Set(0, line).Set(1, new Plane(new Point3d(4, 0, 0), Vector3d.XAxis)).Solved();
            var branches = Branches(c, 0);
            Assert.Equal(4, Assert.Single(branches[0]).GetLength(), 6);
            Assert.Equal(6, Assert.Single(branches[1]).GetLength(), 6);
            Assert.All(c.Outs<Point3d>(2), p => Assert.Equal(4, p.X, 6));
            // The input line still starts at the origin, so the split worked on a copy.
            Assert.Equal(new Point3d(0, 0, 0), line.PointAtStart);
        }

        [Fact]
        public void SplitCurvesClosesOpeningsUnlessCloseIsOffAndGapsShortenThePieces()
        {
            // A point as input 1 cuts at z 0, the XY plane through that point. Each half is an
            // open U of 10 + 5 + 5 = 20; closing adds the 10 cut line, giving 30.
            var c = new Split_curves().Set(0, Box(-5, 5)).Set(1, new Point3d(0, 0, 0)).Solved();
            Assert.All(Branches(c, 1), b => { Assert.True(Assert.Single(b).IsClosed); Assert.Equal(30, b[0].GetLength(), 6); });

            // A gap of 2 shortens the longest piece of each half from 20 to 18.
            var gap = new Split_curves().Set(0, Box(-5, 5)).Set(1, new Point3d(0, 0, 0)).Set(4, 2.0).Solved();
            Assert.All(Branches(gap, 0), b => Assert.Equal(18, b.Max(p => p.GetLength()), 6));

            var open = new Split_curves().Set(0, Box(-5, 5)).Set(1, new Point3d(0, 0, 0)).Click("close");
            Assert.All(Branches(open, 0), b => Assert.Equal(20, Assert.Single(b).GetLength(), 6));
            Assert.False(open.RoundTrip().IsChecked("close"));
        }

        [Fact]
        public void SplitCurvesSortsThePlanesAndKeepsACurveStartingOnTheLowestOne()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 10));
            // Planes given at 7, 2 and 5 are sorted, so the pieces run 0-2, 2-5, 5-7 and 7-10.
            var c = new Split_curves().Set(0, line).Set(1, new Point3d(0, 0, 7), new Point3d(0, 0, 2), new Point3d(0, 0, 5)).Solved();
            Assert.Equal(new[] { 2.0, 3, 2, 3 }, Branches(c, 0).Select(b => Math.Round(Assert.Single(b).GetLength(), 6)));

            // A line starting on the only plane leaves the first branch empty and the whole 6-long
            // line in the second.
            var onPlane = new Split_curves().Set(0, new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 6))).Set(1, new Point3d(0, 0, 0)).Solved();
            var branches = Branches(onPlane, 0);
            Assert.Empty(branches[0]);
            Assert.Equal(6, Assert.Single(branches[1]).GetLength(), 6);
        }
    }

    public class RectangleTests
    {
        /// <summary>
        /// Collects the text of every label drawn in the preview, in drawing order.
        /// </summary>
        static List<string> Labels(GH_Component c) => c.Preview().Where(d => d.Kind == "text").Select(d => ((Text3d)d.Item).Text).ToList();

        [Fact]
        public void RectangleOfTwentyByTenHasFourSidesAndCornerPoints()
        {
            // A 20 x 10 rectangle centred on the origin; sides are listed from the short left side
            // clockwise, and corners from (-10, -5).
            var c = new Rectangle().Set(0, 20.0).Set(1, 10.0).Solved();
            Assert.Equal(new[] { 10.0, 20, 10, 20 }, c.Outs<Curve>(0).Select(s => Math.Round(s.GetLength(), 9)));
            Assert.Equal(60, c.Out<Curve>(1).GetLength(), 9);
            Assert.Equal(new[] { new Point3d(-10, -5, 0), new Point3d(-10, 5, 0), new Point3d(10, 5, 0), new Point3d(10, -5, 0) }, c.Outs<Point3d>(2));
            Assert.Equal(new[] { "0", "0", "0", "0" }, Labels(c));
        }

        [Fact]
        public void RectangleCornerMenuChoosesArcsOrChamfersAndClampsTheRadii()
        {
            var arcs = new Rectangle().Set(0, 20.0).Set(1, 10.0).Set(2, 2.0).Click("Arc Corners");
            // Radius 2 makes four quarter arcs of pi and leaves sides of 20 - 4 = 16 and 10 - 4 =
            // 6.
            Assert.Equal(4, arcs.Outs<Curve>(0).Count(s => Math.Abs(s.GetLength() - Math.PI) < 1e-6));
            Assert.Equal(2 * 6 + 2 * 16 + 4 * Math.PI, arcs.Out<Curve>(1).GetLength(), 6);

            var chamfers = new Rectangle().Set(0, 20.0).Set(1, 10.0).Set(2, 2.0).Click("Chamfered Corners");
            // Chamfers of 2 cut 2 sqrt 2 each and leave 44 of straight sides.
            Assert.Equal(44 + 8 * Math.Sqrt(2), chamfers.Out<Curve>(1).GetLength(), 6);
            Assert.True(chamfers.RoundTrip().IsChecked("Chamfered Corners"));

            // Radii 1 to 4 give arcs totalling (pi / 2)(1 + 2 + 3 + 4) = 5 pi and take 2 x 10 = 20
            // off the 60 of straight sides.
            var each = new Rectangle().Set(0, 20.0).Set(1, 10.0).Set(2, 1.0, 2.0, 3.0, 4.0).Click("Arc Corners");
            Assert.Equal(40 + 5 * Math.PI, each.Out<Curve>(1).GetLength(), 6);
            Assert.Equal(new[] { "1", "2", "3", "4" }, Labels(each));

            // Radius 8 is clamped to 5, half the short side: two long sides of 10 and four arcs of
            // radius 5, totalling 20 + 10 pi.
            var big = new Rectangle().Set(0, 20.0).Set(1, 10.0).Set(2, 8.0).Click("Arc Corners");
            Assert.Equal(20 + 10 * Math.PI, big.Out<Curve>(1).GetLength(), 6);
            Assert.Equal(new[] { "5", "5", "5", "5" }, Labels(big));
        }

        [Fact]
        public void RectangleC2ArcLabelsShowTheGivenRadiusAndAZeroSideClearsThem()
        {
            // With only the radius set, C2 arcs give a single closed curve, and the labels still
            // read 5.
            var c = new Rectangle().Set(2, 5.0).Click("C2 Arc Corners");
            Assert.True(Assert.Single(c.Outs<Curve>(0)).IsClosed);
            Assert.Equal(new[] { "5", "5", "5", "5" }, Labels(c));

            // A width of 0 gives no curve, and the four labels are drawn empty.
            c.Set(0, 0.0).Solved();
            Assert.Empty(c.Out(0));
            Assert.Equal(new[] { "", "", "", "" }, Labels(c));
        }
    }

    public class ReRectangleTests
    {
        /// <summary>
        /// Four lines round an x by y box, starting at the origin.
        /// </summary>
        static Curve[] Box(double x, double y) => new Curve[]
        {
            new LineCurve(new Point3d(0, 0, 0), new Point3d(x, 0, 0)), new LineCurve(new Point3d(x, 0, 0), new Point3d(x, y, 0)),
            new LineCurve(new Point3d(x, y, 0), new Point3d(0, y, 0)), new LineCurve(new Point3d(0, y, 0), new Point3d(0, 0, 0)),
        };

        [Fact]
        public void ReRectangleMeasuresTheLinesOfABox()
        {
            // Output 4 reads back the sizes as text: 20, 10 and four corner sizes of 0.
            var c = new Re_rectangle().Set(0, Box(20, 10)).Solved();
            var joined = c.Out<Curve>(2);
            Assert.True(joined.IsClosed);
            Assert.Equal(60, joined.GetLength(), 6);
            Assert.Equal(new[] { "20", "10", "0", "0", "0", "0" }, c.Outs<string>(4));
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(0, 10, 0), new Point3d(20, 10, 0), new Point3d(20, 0, 0) }, c.Outs<Point3d>(3));
        }

        [Fact]
        public void ReRectangleOffsetsGrowTheCornerRadiiAndTheMenuIsSaved()
        {
            // Offsets 1 and 2 plus the unoffset outline give three joined curves; output 1 holds
            // two paths.
            var c = new Re_rectangle().Set(0, Box(20, 10)).Set(1, 1.0, 2.0).Set(2, 2.0).Click("Arc Corners");
            // Each offset keeps the sides 16 and 6 long and grows the corner arcs to radius 2 + offset.
            var lengths = c.Outs<Curve>(2).Select(j => j.GetLength()).ToList();
            Assert.Equal(3, lengths.Count);
            for (int i = 0; i < 3; i++)
                Assert.Equal(44 + 2 * Math.PI * (2 + i), lengths[i], 6);
            Assert.Equal(2, c.Params.Output[1].VolatileData.Paths.Count);
            Assert.True(c.RoundTrip().IsChecked("Arc Corners"));
        }

        [Fact]
        public void ReRectangleTakesCornerSizesFromAWiredRectangleByKeepsOrMatch()
        {
            // A rectangle with corner arcs of 1 to 4, whose sides are wired in as input.
            var rect = new Rectangle().Set(0, 20.0).Set(1, 10.0).Set(2, 1.0, 2.0, 3.0, 4.0).Click("Arc Corners");
            var c = new Re_rectangle().Wire(0, rect, 0).Solved();
            // Corner sizes are read back from the wired rectangle's arcs.
            Assert.Equal(new[] { "20", "10", "1", "2", "3", "4" }, c.Outs<string>(4));

            // Input 5 = 3 takes corner 3's size, 4, for all four chamfers, each 4 sqrt 2 long.
            var matched = new Re_rectangle().Wire(0, rect, 0).Set(5, 3).Click("Chamfered Corners");
            Assert.Equal(4, matched.Outs<Curve>(0).Count(s => Math.Abs(s.GetLength() - 4 * Math.Sqrt(2)) < 1e-6));

            // Keeps of true then false: the first corner keeps its radius of 1 and the others take
            // the new 0.5.
            var kept = new Re_rectangle().Wire(0, rect, 0).Set(4, true, false).Set(2, 0.5).Click("Arc Corners");
            var corners = kept.Outs<Curve>(0).Where(s => s is ArcCurve).Select(s => Math.Round(((ArcCurve)s).Radius, 9));
            Assert.Equal(new[] { 1.0, 0.5, 0.5, 0.5 }, corners);
            // With no radius set, only the kept corner gets an arc.
            var bare = new Re_rectangle().Wire(0, rect, 0).Set(4, true, false).Click("Arc Corners");
            Assert.Equal(new[] { 1.0 }, bare.Outs<Curve>(0).Where(s => s is ArcCurve).Select(s => Math.Round(((ArcCurve)s).Radius, 9)));
        }

        [Fact]
        public void ReRectangleWithoutGeometryDrawsNoCornerNumbers()
        {
            // A plain box draws four previews; with input 0 cleared, nothing is drawn.
            var c = new Re_rectangle().Set(0, Box(20, 10)).Solved();
            Assert.Equal(4, c.Preview().Count);
            c.Set(0).Solved();
            Assert.Empty(c.Preview());
        }
    }

    public class TextTests
    {
        /// <summary>
        /// Solves a style from font, case, height and horizontal and vertical alignment, so it can
        /// be wired into Text's input 2.
        /// </summary>
        static Text_style Style(int textCase, double height, int h, int v) =>
            new Text_style().Set(0, "Arial").Set(1, textCase).Set(2, height).Set(3, h).Set(4, v).Solved();

        [Fact]
        public void TextFromAStyleGivesClosedOutlinesHatchesAndBounds()
        {
            // Case 1 gives two closed outlines and two hatches for "Hi"; with height 8 the bounds
            // run from y 0 to 8, centred on x 0.
            var c = new Text().Set(0, "Hi").Wire(2, Style(1, 8, 1, 0), 0).Solved();
            var curves = c.Outs<Curve>(0);
            Assert.Equal(2, curves.Count);
            Assert.All(curves, o => Assert.True(o.IsClosed));
            Assert.Equal(2, c.Out(1).OfType<Hatch>().Count());
            var bounds = c.Out<Rectangle3d>(2);
            Assert.Equal(0, bounds.BoundingBox.Min.Y, 3);
            Assert.Equal(8, bounds.BoundingBox.Max.Y, 3);
            Assert.Equal(0, bounds.Center.X, 6);

            // Outlines for letters with descenders are moved so their lowest point is at y 0, and
            // the bounds start there too.
            var stems = new Text().Set(0, "jpg").Wire(2, Style(0, 5, 0, 0), 0).Solved();
            Assert.Equal(0, stems.Outs<Curve>(0).Min(o => o.GetBoundingBox(true).Min.Y), 3);
            Assert.Equal(0, stems.Out<Rectangle3d>(2).BoundingBox.Min.Y, 3);
        }

        [Fact]
        public void TextKeepsCaseAndLineOrderAndCentresOnATurnedPlane()
        {
            // Case 0 gives three outlines for "Hi".
            Assert.Equal(3, new Text().Set(0, "Hi").Wire(2, Style(0, 8, 1, 0), 0).Solved().Out(0).Count);

            // "AB" has five outlines (A with one hole, B with two) and "CD" three: AB is the top line.
            var lines = new Text().Set(0, "AB\nCD").Wire(2, Style(0, 5, 0, 0), 0).Solved();
            double middle = lines.Out<Rectangle3d>(2).Center.Y;
            Assert.Equal(5, lines.Outs<Curve>(0).Count(o => o.GetBoundingBox(true).Center.Y > middle));

            // With three lines the bottom of the bounds meets the lowest outline.
            var three = new Text().Set(0, "AB\nEF\nHI").Wire(2, Style(0, 5, 0, 0), 0).Solved();
            Assert.Equal(three.Outs<Curve>(0).Min(o => o.GetBoundingBox(true).Min.Y), three.Out<Rectangle3d>(2).BoundingBox.Min.Y, 3);

            // A plane at (3,4) turned a quarter turn: the text is still centred on its origin.
            var turned = new Plane(new Point3d(3, 4, 0), Vector3d.YAxis, -Vector3d.XAxis);
            var c = new Text().Set(0, "AB").Set(1, turned).Solved();
            Point3d centre = c.Out<Rectangle3d>(2).Center;
            Assert.Equal(3, centre.X, 6);
            Assert.Equal(4, centre.Y, 6);
        }
    }
    public class SausageTests
    {
        [Fact]
        public void SausageOutlinesALineAsOneClosedShapeWithAHatch()
        {
            // A 10-long line outlined with width 2 gives one closed outline, a closed output 1 and
            // one hatch.
            var c = new Sausage().Set(0, new Line(0, 0, 0, 10, 0, 0)).Set(1, 2.0).Solved();
            var outline = Assert.Single(c.Outs<Curve>(0));
            Assert.True(outline.IsClosed);
            // The round cap is the square cap with its corners filleted by the half width.
            Assert.Equal(2 * Math.PI, outline.GetLength(), 3);
            Assert.True(c.Out<Curve>(1).IsClosed);
            Assert.Single(c.Outs<Hatch>(2));
        }

        [Fact]
        public void SausageCircleCapsAndBarEnds()
        {
            // Caps of type 3 at both ends give a closed outline 2 pi long.
            var circle = new Sausage().Set(0, new Line(0, 0, 0, 10, 0, 0)).Set(1, 2.0).Set(4, 3).Set(5, 3).Solved();
            Assert.Equal(2 * Math.PI, Assert.Single(circle.Outs<Curve>(0)).GetLength(), 3);
            // Bar ends build no cap, so nothing closed is left to outline and the solve fails.
            var bars = new Sausage().Set(0, new Line(0, 0, 0, 10, 0, 0)).Set(4, 5).Set(5, 5).Solved();
            Assert.NotEmpty(bars.RuntimeMessages);
        }

        [Fact]
        public void SausageGivesItsOutputsWhenARegionHasTooFewOffsets()
        {
            // Three outlines make one region whose inward offsets all fail, which leaves it as it is.
            var line = new Line(0, 0, 0, 10, 0, 0);
            // Three copies of one line, width 2 and caps of type 3, still give a closed output 1
            // and one hatch.
            var c = new Sausage().Set(0, line, line, line).Set(1, 2.0).Set(4, 3).Set(5, 3).Solved();
            Assert.True(c.Out<Curve>(1).IsClosed);
            Assert.Single(c.Outs<Hatch>(2));
        }
    }
}
