/*
 * Static helpers for Rhino and Grasshopper geometry: unwrapping Grasshopper values into Rhino
 * objects, bounding-box unions and tests, choosing planes, chaining and ordering curves,
 * offsetting and tidying curve ends, splitting brep faces by ray shooting, and building network
 * surfaces. Many curve routines edit the passed arrays or curves in place and also return them, so
 * callers share those objects with the code. The offset path runs offset, then curves_plane, a
 * per-curve Offset, loop_crv and finally clean_offset, with rebuild_crv_pts, arc_test and
 * IsCloseVec used underneath. IsClose and IsCloseVec set what touching and parallel mean
 * throughout, through squared tolerances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Grasshopper.Kernel.Types;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;



namespace ID_Tools_Library
{
	/// <summary>
	/// Every member is static and the only field is the read-only axes table, so calls share no
	/// state beyond the arrays and curves the caller passes in.
	/// </summary>
	public class ID_Tools_Class
	{
		/// <summary>
		/// Six signed unit axes in the order +X, -X, +Y, -Y, +Z, -Z. Loops that snap a vector take
		/// the first axis that passes, so this order breaks ties; clean_offset tests only slots 0,
		/// 2 and 4 with the two-way test, which covers both signs at once.
		/// </summary>
		public static readonly Vector3d[] axes =
		{
			Vector3d.XAxis, -Vector3d.XAxis, Vector3d.YAxis, -Vector3d.YAxis, Vector3d.ZAxis, -Vector3d.ZAxis,
		};


		// unwrap geometries:
		public static GeometryBase[] unwrap_geometry(List<Object> gooList)
		{
			int count = gooList.Count;
			// One slot per input in the same order, so indexes still line up with the Grasshopper
			// list; a null or unrecognised item leaves a null slot.
			var geoms = new GeometryBase[count];

			for (int i = 0; i < count; i++)
			{
				Object? item = gooList[i];
				GeometryBase? temp = null;

				switch (item)
				{
					// Cases are tried top to bottom, and the bare GeometryBase case follows all
					// the wrappers, so raw Rhino geometry in the list passes through too.
					case GH_Brep goo: temp = goo.Value; break;
					case GH_Curve goo: temp = goo.Value; break;
					case GH_Surface goo: temp = goo.Value; break;
					case GH_Mesh goo: temp = goo.Value; break;
					// Struct values have no GeometryBase form of their own: a point becomes a
					// Point object, lines, arcs and circles become curve objects, a rectangle its
					// NURBS outline and a box a brep.
					case GH_Point goo: temp = new Point(goo.Value); break;
					case GH_Line goo: temp = new LineCurve(goo.Value); break;
					case GH_Arc goo: temp = new ArcCurve(goo.Value); break;
					case GH_Circle goo: temp = new ArcCurve(goo.Value); break;
					case GH_Rectangle goo: temp = goo.Value.ToNurbsCurve(); break;
					case GH_Box goo: temp = goo.Value.ToBrep(); break;
					case GH_SubD goo: temp = goo.Value; break;
					case GH_Extrusion goo: temp = goo.Value; break;
					case GeometryBase g: temp = g; break;
					default: temp = null; break;
				}

				// Each kept item is duplicated, including freshly built ones, so later in-place
				// edits on the result do not reach the geometry held by the incoming wrappers.
				if (temp is not null)
					geoms[i] = temp.Duplicate();
				else
					geoms[i] = null;
			}

			return geoms;
		}


		// for some "corner_crvs" functions
		// convert any (including empty) array to 4 values array
		public static double[] corner_vals(IList<double> vals)
		{
			// Null or empty input gives four zeros.
			if (vals == null || vals.Count == 0) return new double[4];

			// At most the first four values are used; each is repeated 4 / count times and the
			// last 4 % count values get one extra copy. For [a, b, c] that is subsCount 1 and
			// remainder 1, giving [a, b, c, c]; [a, b] gives [a, a, b, b] and [a] gives [a, a, a,
			// a].
			int count = vals.Count > 4 ? 4 : vals.Count;
			int subsCount = 4 / count;
			int remainder = 4 % count;

			var result = new double[4];
			int k = 0;

			for (int i = 0; i < count; i++)
			{
				// A value gets the extra copy when it is among the last remainder entries; with
				// count 3 and remainder 1 only i = 2 qualifies.
				int extra = i >= (count - remainder) ? 1 : 0;
				int repeats = subsCount + extra;

				double val = vals[i];

				for (int j = 0; j < repeats; j++) result[k++] = val;
			}

			return result;
		}


		// is point p1 similar to p2 with tolerance sqrt(tolSquared)
		public static bool IsClose(Point3d p1, Point3d p2, double tolSquared = 0.001)
		{
			// Squared distance avoids a square root. The default 0.001 matches points closer than
			// about 0.0316, and 0.0001 about 0.01; the test is strict, so a distance of exactly
			// the root does not match.
			double dx = p1.X - p2.X;
			double dy = p1.Y - p2.Y;
			double dz = p1.Z - p2.Z;
			return dx * dx + dy * dy + dz * dz < tolSquared;
		}
		
		
		// is vector v1 similar to v2 with degenerated unreliable tolerance for current usage dev(0.00015 rad = 0.025 deg)
		public static bool IsCloseVec(Vector3d v1, Vector3d v2, bool bidirectional = false, double tol = 0.00015)
		{
			// dot product of vectors:
			double dot = v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;

			// the cosine of the angle between vectors is negative for a unidirectional test:
			if (!bidirectional && dot <= 0) return false;

			// the angle test is satisfied if:
			// 1 - tol <= cos < 1
			// 1 - tol <= dot / sqrt(self.squarelength * other.squarelength) < 1
			// (1 - tol)^2 <= dot^2 / (self.squarelength * other.squarelength) < 1
			var dot2 = dot * dot;
			// Squaring both sides drops the sign of the cosine, which is why the one-way case
			// rejects non-positive dots first; with bidirectional true, opposite vectors pass as
			// well.
			var sqrLen = v1.SquareLength * v2.SquareLength;
			var base_tol_squared = (1 - tol) * (1 - tol);
			// The test reduces to an absolute cosine of at least 1 - tol, independent of vector
			// length. The default 0.00015 allows cosines down to 0.99985, an angle of about 0.0173
			// rad; tol 0.01 allows about 8.1 degrees and tol 0.2 about 36.9 degrees. A zero vector
			// fails the one-way test through the dot check but passes the two-way one, since 0 >=
			// 0.
			return dot2 >= base_tol_squared * sqrLen;
		}


		// project pt maximally close to brep with direction
		public static Point3d project_point(Point3d pt, Brep brep, Vector3d direction)
		{
			// The start is pulled back by the whole direction vector, so its length sets how far
			// behind pt the ray begins and a surface at pt lies ahead of the ray.
			pt = new Point3d(pt - direction);

			// At most one reflection is traced and the first point is returned; the ray is
			// expected to hit, as the first entry is read without a check.
			Point3d[] res = Intersection.RayShoot(new Ray3d(pt, direction), new Brep[] { brep }, 1);

			return res[0];

		}


		// union bounding box of geometries
		public static BoundingBox bb_union(GeometryBase[] geos)
		{
			// Starting from inverted extremes lets the first box set every bound; an empty array
			// leaves them as they are and gives a box whose minimum exceeds its maximum.
			double minx = double.MaxValue, maxx = double.MinValue;
			double miny = double.MaxValue, maxy = double.MinValue;
			double minz = double.MaxValue, maxz = double.MinValue;

			int len = geos.Length;

			for (int i = 0; i < len; i++)
			{
				// The tight box is requested for each entry, and every entry must be non-null.
				BoundingBox bb = geos[i].GetBoundingBox(true);


				Point3d bbMin = bb.Min;
				Point3d bbMax = bb.Max;

				double x0 = bbMin.X, y0 = bbMin.Y, z0 = bbMin.Z;
				double x1 = bbMax.X, y1 = bbMax.Y, z1 = bbMax.Z;

				if (x0 < minx) minx = x0;
				if (x1 > maxx) maxx = x1;
				if (y0 < miny) miny = y0;
				if (y1 > maxy) maxy = y1;
				if (z0 < minz) minz = z0;
				if (z1 > maxz) maxz = z1;
			}

			return new BoundingBox(minx, miny, minz, maxx, maxy, maxz);
		}
		/// <summary>
		/// Same union, then grown by inflate on every side. A call without the inflate argument
		/// binds to the overload above, since C# prefers the candidate that needs no default
		/// values.
		/// </summary>
		public static BoundingBox bb_union(GeometryBase[] geos, double inflate = 0)
		{
			double minx = double.MaxValue, maxx = double.MinValue;
			double miny = double.MaxValue, maxy = double.MinValue;
			double minz = double.MaxValue, maxz = double.MinValue;

			int len = geos.Length;

			for (int i = 0; i < len; i++)
			{
				BoundingBox bb = geos[i].GetBoundingBox(true);

				Point3d bbMin = bb.Min;
				Point3d bbMax = bb.Max;

				double x0 = bbMin.X, y0 = bbMin.Y, z0 = bbMin.Z;
				double x1 = bbMax.X, y1 = bbMax.Y, z1 = bbMax.Z;

				if (x0 < minx) minx = x0;
				if (x1 > maxx) maxx = x1;
				if (y0 < miny) miny = y0;
				if (y1 > maxy) maxy = y1;
				if (z0 < minz) minz = z0;
				if (z1 > maxz) maxz = z1;
			}

			// Inflate 1 on a union from (0,0,0) to (2,3,4) gives (-1,-1,-1) to (3,4,5); a negative
			// value shrinks the box.
			minx -= inflate;
			maxx += inflate;
			miny -= inflate;
			maxy += inflate;
			minz -= inflate;
			maxz += inflate;

			return new BoundingBox(minx, miny, minz, maxx, maxy, maxz);
		}

		// union bounding box of bounding boxes
		public static BoundingBox bb_union(BoundingBox[] bbs, double inflate = 0)
		{
			// Same min and max sweep over boxes already computed, so no geometry is queried and
			// each box is read as given.
			double minx = double.MaxValue, maxx = double.MinValue;
			double miny = double.MaxValue, maxy = double.MinValue;
			double minz = double.MaxValue, maxz = double.MinValue;

			int len = bbs.Length;

			for (int i = 0; i < len; i++)
			{
				Point3d bbMin = bbs[i].Min;
				Point3d bbMax = bbs[i].Max;

				double x0 = bbMin.X, y0 = bbMin.Y, z0 = bbMin.Z;
				double x1 = bbMax.X, y1 = bbMax.Y, z1 = bbMax.Z;

				if (x0 < minx) minx = x0;
				if (x1 > maxx) maxx = x1;
				if (y0 < miny) miny = y0;
				if (y1 > maxy) maxy = y1;
				if (z0 < minz) minz = z0;
				if (z1 > maxz) maxz = z1;
			}

			minx -= inflate;
			maxx += inflate;
			miny -= inflate;
			maxy += inflate;
			minz -= inflate;
			maxz += inflate;

			return new BoundingBox(minx, miny, minz, maxx, maxy, maxz);
		}


		// bounding boxes of each geometry
		public static BoundingBox[] bb_each<T>(IList<T> geos, double inflate = 0)
			where T : GeometryBase
		{
			int len = geos.Count;
			var bbs = new BoundingBox[len];

			// Zero skips Inflate. A null geometry is skipped and its slot keeps the default
			// BoundingBox value, so output indexes match input indexes.
			bool inflating = (inflate == 0) ? false : true;

			for (int i = 0; i < len; i++)
			{
				var geo = geos[i];
				if (geo is null) continue;

				BoundingBox bb = geo.GetBoundingBox(true);

				if (inflating) bb.Inflate(inflate);

				bbs[i] = bb;
			}

			return bbs;
		}
	
	
		// inflate bounding box
		public static void inflate(ref BoundingBox bb, double x, double y, double z)
		{
			// Per-axis amounts applied to both sides: x = 1 turns an X range of 0..10 into -1..11.
			// The box comes by ref, so the caller's variable changes.
			var min = bb.Min;
			var max = bb.Max;

			bb.Min = new Point3d(min.X - x, min.Y - y, min.Z - z);
			bb.Max = new Point3d(max.X + x, max.Y + y, max.Z + z);
		}


		// two bounding boxes collision test
		public static bool boxbox(BoundingBox a, BoundingBox b)
		{
			// Strict comparisons on all three axes, so boxes that only touch along a face, edge or
			// corner do not count as overlapping.
			return a.Max.X > b.Min.X && a.Min.X < b.Max.X &&
						a.Max.Y > b.Min.Y && a.Min.Y < b.Max.Y &&
						a.Max.Z > b.Min.Z && a.Min.Z < b.Max.Z;
		}


		// is a inside b
		public static bool boxboxinside(BoundingBox a, BoundingBox b)
		{
			// True when b's extent lies within a's on every axis, boundaries included: a = 0..10
			// with b = 2..8 gives true, and swapping them gives false.
			return a.Max.X >= b.Max.X && a.Min.X <= b.Min.X &&
						a.Max.Y >= b.Max.Y && a.Min.Y <= b.Min.Y &&
						a.Max.Z >= b.Max.Z && a.Min.Z <= b.Min.Z;
		}
		public static bool boxboxinside2D(BoundingBox a, BoundingBox b)
		{
			// With five arguments this binds to the x, y, z overload below, which needs no
			// defaults, so Z is ignored and only the XY footprint is tested.
			return boxboxinside(a, b, true, true, false);
		}
		public static bool boxboxinside(BoundingBox a, BoundingBox b, bool x = true, bool y = true, bool z = true)
		{
			return (!x || a.Max.X >= b.Max.X && a.Min.X <= b.Min.X) &&
						(!y || a.Max.Y >= b.Max.Y && a.Min.Y <= b.Min.Y) &&
						(!z || (a.Max.Z >= b.Max.Z && a.Min.Z <= b.Min.Z));
		}
		/// <summary>
		/// strict true runs the containment test above on the chosen axes, and strict false runs an
		/// overlap test like boxbox on them; an axis flagged false passes either way.
		/// </summary>
		public static bool boxboxinside(BoundingBox a, BoundingBox b, bool strict = true, bool x = true, bool y = true, bool z = true)
		{
			if (strict)
			{
				return (!x || a.Max.X >= b.Max.X && a.Min.X <= b.Min.X) &&
							(!y || a.Max.Y >= b.Max.Y && a.Min.Y <= b.Min.Y) &&
							(!z || (a.Max.Z >= b.Max.Z && a.Min.Z <= b.Min.Z));
			}
			else
			{
				return (!x || a.Max.X > b.Min.X && a.Min.X < b.Max.X) &&
							(!y || a.Max.Y > b.Min.Y && a.Min.Y < b.Max.Y) &&
							(!z || (a.Max.Z > b.Min.Z && a.Min.Z < b.Max.Z));
			}
		}



		//
		//
		// BASIC CURVE OPERATIONS
		//
		//


		// plane aligned on curves
		public static Plane curves_plane(Curve[] curves, double tol = 0.01)
		{
			// Binds to the union without inflate; the union box's centre becomes the plane origin
			// in every branch.
			BoundingBox bb = bb_union(curves);
			Point3d origin = bb.Center;

			double x_size = bb.Max.X - bb.Min.X;
			double y_size = bb.Max.Y - bb.Min.Y;
			double z_size = bb.Max.Z - bb.Min.Z;

			// Axis-flat sets skip fitting. Z is tested first, so a set flat in two axes, such as a
			// straight line along X, gets the XY plane.
			if (z_size < tol) return new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
			if (x_size < tol) return new Plane(origin, Vector3d.YAxis, Vector3d.ZAxis);
			if (y_size < tol) return new Plane(origin, Vector3d.XAxis, Vector3d.ZAxis);

			// Only the first joined piece is fitted, at 0.001; a non-planar piece gives the XY
			// plane at the centre.
			Curve[] joined = Curve.JoinCurves(curves, 0.01);

			if (joined[0].TryGetPlane(out Plane plane, 0.001))
			{
				plane.Origin = origin;
				// orient_plane rebuilds the axes from the fitted normal alone, so the fitted X
				// direction is not kept.
				return orient_plane(plane);
			}
			else
			{
				return new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
			}
		}


		// plane from geometries
		public static Plane geos_plane(GeometryBase[] geos, double tol = 0.01)
		{
			BoundingBox bb = bb_union(geos);
			Point3d origin = bb.Center;

			double x_size = bb.Max.X - bb.Min.X;
			double y_size = bb.Max.Y - bb.Min.Y;
			double z_size = bb.Max.Z - bb.Min.Z;

			// The plane faces the smallest extent, with ties going to Z and then X: sizes 10, 5, 5
			// give XY, 2, 5, 3 give YZ and 5, 2, 3 give XZ. An X extent under tol still picks YZ
			// even when Y is smaller.
			if (z_size < tol || (z_size <= x_size && z_size <= y_size)) return new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
			if (x_size < tol || (x_size < y_size && x_size < z_size)) return new Plane(origin, Vector3d.YAxis, Vector3d.ZAxis);

			return new Plane(origin, Vector3d.XAxis, Vector3d.ZAxis);
		}

		// plane from bounding box
		public static Plane bb_plane(BoundingBox bb, double tol = 0.01)
		{
			Point3d origin = bb.Center;

			double x_size = bb.Max.X - bb.Min.X;
			double y_size = bb.Max.Y - bb.Min.Y;
			double z_size = bb.Max.Z - bb.Min.Z;

			// Same choice as geos_plane, from a box already at hand.
			if (z_size < tol || (z_size <= x_size && z_size <= y_size)) return new Plane(origin, Vector3d.XAxis, Vector3d.YAxis);
			if (x_size < tol || (x_size < y_size && x_size < z_size)) return new Plane(origin, Vector3d.YAxis, Vector3d.ZAxis);

			return new Plane(origin, Vector3d.XAxis, Vector3d.ZAxis);
		}


		// items by int key
		public static T[] items_by_key<T>(T[] items, int[] keys, int val)
		{
			int len = items.Length;

			// Two passes: the first counts matches so the result has its exact size, the second
			// copies in original order. keys must be at least as long as items; items [a, b, c]
			// with keys [1, 0, 1] and val 1 give [a, c].
			int counter = 0;
			for (int i = 0; i < len; i++)
				if (keys[i] == val) counter++;

			T[] result = new T[counter];
			counter = 0;

			for (int i = 0; i < len; i++)
				if (keys[i] == val) result[counter++] = items[i];

			return result;
		}


		// sort two lists relative specified plane
		public static void sort_crvs_planar(Plane plane, Curve[] curvesA, Curve[] curvesB, bool sort_both = true)
		{
			// Scaling by zero along the plane normal flattens geometry onto the plane, so the
			// match below compares positions as seen along that normal.
			Transform T = Transform.Scale(plane, 1, 1, 0);

			// With sort_both, curvesA is chained first so its new first curve serves as the
			// reference.
			if (sort_both) sort_crvs(curvesA);

			// Flattening works on duplicates, so the caller's curves keep their shape.
			Curve firstA = curvesA[0].DuplicateCurve();
			firstA.Transform(T);

			int len = curvesB.Length;
			var projectedList = new Curve[len];

			for (int i = 0; i < len; i++)
			{
				projectedList[i] = curvesB[i].DuplicateCurve();
				projectedList[i].Transform(T);
			}
			// set_first_curve rotates the flattened copies and reports in keys which original
			// index now sits in each slot; a reversal it makes touches only the flattened copy.
			set_first_curve(firstA, ref projectedList, out var keys);

			// keys is applied through a temporary array, since writing into curvesB directly would
			// overwrite entries still to be read.
			var tempOrdered = new Curve[len];

			for (int i = 0; i < len; i++)
			{
				tempOrdered[i] = curvesB[keys[i]];
			}

			for (int i = 0; i < len; i++)
			{
				curvesB[i] = tempOrdered[i];
			}

			// Chaining then sets order and direction along each connected run, with the rotated
			// first curve as the first seed.
			sort_crvs(curvesB);
		}


		// match curveB sorting to curveA sorting
		public static void match_sort_crvs(Curve[] curvesA, Curve[] curvesB, bool sort_both = true)
		{
			if (sort_both) sort_crvs(curvesA);
			// Same match without flattening: curvesB is rotated in place and its first curve may
			// be reversed directly; keys is not used further.
			set_first_curve(curvesA[0], ref curvesB, out var keys);
			sort_crvs(curvesB);
		}


		// sort sequential curve list
		public static int[] sort_crvs(Curve[] curves)
		{
			// Cached endpoints are swapped alongside each reversal, so later matches see each
			// curve's current direction.
			int len = curves.Length;

			var starts = new Point3d[len];
			var ends = new Point3d[len];

			for (int i = 0; i < len; i++)
			{
				starts[i] = curves[i].PointAtStart;
				ends[i] = curves[i].PointAtEnd;
			}

			var keys = new int[len];
			var sortedStatus = new bool[len];
			var sortedCurves = new Curve[len];
			int sortedCount = 0;
			int components_count = 0;

			var forwardIndices = new int[len];
			var backwardIndices = new int[len];

			// Each unsorted curve seeds a chain, grown forward from its end and then backward from
			// its start, and each chain becomes one component. The seed is never reversed, so it
			// fixes the chain's direction.
			for (int i = 0; i < len; ++i)
			{
				if (sortedStatus[i]) continue;

				sortedStatus[i] = true;
				int countForward = 0;
				Point3d currentStart = ends[i];
				while (true)
				{
					int bestIdx = -1;

					// Greedy first match in array order, not nearest: any unsorted curve with an
					// end within about 0.0316 of the open end is taken, its start tested before
					// its end.
					for (int k = 0; k < len; ++k)
					{
						if (sortedStatus[k]) continue;
						if (IsClose(starts[k], currentStart, 0.001)) { bestIdx = k; break; }
						if (IsClose(ends[k], currentStart, 0.001)) { bestIdx = k; break; }
					}

					if (bestIdx == -1) break;

					// A curve met at its end is reversed in place so the chain runs start to end.
					if (!IsClose(starts[bestIdx], currentStart, 0.001))
					{
						curves[bestIdx].Reverse();
						Swap(ref starts[bestIdx], ref ends[bestIdx]);
					}

					forwardIndices[countForward++] = bestIdx;
					sortedStatus[bestIdx] = true;
					currentStart = ends[bestIdx];
				}

				int countBack = 0;
				Point3d currentEnd = starts[i];
				while (true)
				{
					int bestIdx = -1;

					for (int k = 0; k < len; ++k)
					{
						if (sortedStatus[k]) continue;
						if (IsClose(ends[k], currentEnd, 0.001)) { bestIdx = k; break; }
						if (IsClose(starts[k], currentEnd, 0.001)) { bestIdx = k; break; }
					}

					if (bestIdx == -1) break;

					if (!IsClose(ends[bestIdx], currentEnd, 0.001))
					{
						curves[bestIdx].Reverse();
						Swap(ref starts[bestIdx], ref ends[bestIdx]);
					}

					backwardIndices[countBack++] = bestIdx;
					sortedStatus[bestIdx] = true;
					currentEnd = starts[bestIdx];
				}


				// Each component is written as the backward chain reversed, then the seed, then
				// the forward chain. For A, B, C joined tip to tail and seeded at B, the backward
				// walk finds A and the forward walk C, giving A, B, C with keys 0, 0, 0.
				for (int k = countBack - 1; k >= 0; --k)
				{
					int idx = backwardIndices[k];
					sortedCurves[sortedCount] = curves[idx];
					keys[sortedCount] = components_count;
					sortedCount++;
				}

				sortedCurves[sortedCount] = curves[i];
				keys[sortedCount] = components_count;
				sortedCount++;

				for (int k = 0; k < countForward; ++k)
				{
					int idx = forwardIndices[k];
					sortedCurves[sortedCount] = curves[idx];
					keys[sortedCount] = components_count;
					sortedCount++;
				}
				components_count++;
			}


			// The caller's array is overwritten in chained order; the returned keys give each new
			// slot's component number, counted from 0 in seed order.
			for (int i = 0; i < len; i++) curves[i] = sortedCurves[i];

			return keys;
		}
		/// <summary>
		/// Same chaining with a tighter 0.0001 squared tolerance, about 0.01 in distance, plus
		/// per-component reports of closure, start point and end point.
		/// </summary>
		public static int[] sort_crvs(Curve[] curves, out bool[] closed, out Point3d[] starts, out Point3d[] ends)
		{
			int len = curves.Length;

			var pointsStart = new Point3d[len];
			var pointsEnd = new Point3d[len];

			for (int i = 0; i < len; i++)
			{
				pointsStart[i] = curves[i].PointAtStart;
				pointsEnd[i] = curves[i].PointAtEnd;
			}

			var keys = new int[len];
			var sortedStatus = new bool[len];
			var sortedCurves = new Curve[len];
			int sortedCount = 0;
			int components_count = 0;

			var forwardIndices = new int[len];
			var backwardIndices = new int[len];

			var closed_ = new bool[len];
			var starts_ = new Point3d[len];
			var ends_ = new Point3d[len];

			for (int i = 0; i < len; ++i)
			{
				if (sortedStatus[i]) continue;

				sortedStatus[i] = true;
				int countForward = 0;
				Point3d currentStart = pointsEnd[i];

				while (true)
				{
					int bestIdx = -1;

					for (int k = 0; k < len; ++k)
					{
						if (sortedStatus[k]) continue;
						if (IsClose(pointsStart[k], currentStart, 0.0001)) { bestIdx = k; break; }
						if (IsClose(pointsEnd[k], currentStart, 0.0001)) { bestIdx = k; break; }
					}

					if (bestIdx == -1) break;

					if (!IsClose(pointsStart[bestIdx], currentStart, 0.0001))
					{
						curves[bestIdx].Reverse();
						Swap(ref pointsStart[bestIdx], ref pointsEnd[bestIdx]);
					}

					forwardIndices[countForward++] = bestIdx;
					sortedStatus[bestIdx] = true;
					currentStart = pointsEnd[bestIdx];
				}

				int countBack = 0;
				Point3d currentEnd = pointsStart[i];

				while (true)
				{
					int bestIdx = -1;

					for (int k = 0; k < len; ++k)
					{
						if (sortedStatus[k]) continue;
						if (IsClose(pointsEnd[k], currentEnd, 0.0001)) { bestIdx = k; break; }
						if (IsClose(pointsStart[k], currentEnd, 0.0001)) { bestIdx = k; break; }
					}

					if (bestIdx == -1) break;

					if (!IsClose(pointsEnd[bestIdx], currentEnd, 0.0001))
					{
						curves[bestIdx].Reverse();
						Swap(ref pointsStart[bestIdx], ref pointsEnd[bestIdx]);
					}

					backwardIndices[countBack++] = bestIdx;
					sortedStatus[bestIdx] = true;
					currentEnd = pointsStart[bestIdx];
				}

				// After both walks currentEnd is the chain's start and currentStart its end; a
				// chain whose ends meet is reported closed, including a single curve that closes
				// on itself.
				bool isClose = IsClose(currentEnd, currentStart, 0.0001);
				closed_[components_count] = isClose;
				starts_[components_count] = currentEnd;
				ends_[components_count] = currentStart;


				for (int k = countBack - 1; k >= 0; --k)
				{
					int idx = backwardIndices[k];
					sortedCurves[sortedCount] = curves[idx];
					keys[sortedCount] = components_count;
					sortedCount++;
				}

				sortedCurves[sortedCount] = curves[i];
				keys[sortedCount] = components_count;
				sortedCount++;

				for (int k = 0; k < countForward; ++k)
				{
					int idx = forwardIndices[k];
					sortedCurves[sortedCount] = curves[idx];
					keys[sortedCount] = components_count;
					sortedCount++;
				}
				components_count++;
			}


			for (int i = 0; i < len; i++) curves[i] = sortedCurves[i];

			// Buffers sized per curve are cut down to the number of components found.
			closed = new bool[components_count];
			starts = new Point3d[components_count];
			ends = new Point3d[components_count];

			for (int i = 0; i < components_count; i++)
			{
				closed[i] = closed_[i];
				starts[i] = starts_[i];
				ends[i] = ends_[i];
			}
			return keys;
		}


		// set curve as reference, sort closest, return if reversed
		public static bool set_first_curve(Curve crv, ref Curve[] curve_list, out int[] reorderedKeys)
		{
			// Кэшируем параметры эталонной кривой
			var domA = crv.Domain;
			// Points at 30% and 70% of the domain stand in for each curve, keeping the comparison
			// off the endpoints; these are parameter fractions, not length fractions.
			double lenA = domA.Length;
			double param1A = domA.T0 + lenA * 0.3;
			double param2A = domA.T0 + lenA * 0.7;

			// Кэшируем псевдо-кончики эталонной кривой
			Point3d refP1 = crv.PointAt(param1A);
			Point3d refP2 = crv.PointAt(param2A);

			int len = curve_list.Length;
			double minSumDistance = double.MaxValue;
			int bestIdx = 0;

			// Ищем идеальное вхождение без похода по краям
			for (int k = 0; k < len; k++)
			{
				var c = curve_list[k];
				var domC = c.Domain;
				double lenC = domC.Length;
				double param1C = domC.T0 + lenC * 0.3;
				double param2C = domC.T0 + lenC * 0.7;

				Point3d pC1 = c.PointAt(param1C);
				Point3d pC2 = c.PointAt(param2C);

				// Проверяем 4 возможных комбинации (кинцем к кинцу под разными углами)
				double d11 = refP1.DistanceToSquared(pC1);
				double d12 = refP1.DistanceToSquared(pC2);
				double d21 = refP2.DistanceToSquared(pC1);
				double d22 = refP2.DistanceToSquared(pC2);

				// Берем лучшую стыковку
				double totalDist = Math.Min(d11, d12) + Math.Min(d21, d22);

				if (totalDist < minSumDistance)
				{
					minSumDistance = totalDist;
					bestIdx = k;
				}
			}


			int[] indices = new int[len];
			for (int i = 0; i < len; i++) indices[i] = i;

			// Тройной реверс для ротации
			if (bestIdx > 0)
			{
				// Three reversals rotate left by bestIdx in place: with len 5 and bestIdx 2, 0 1 2
				// 3 4 becomes 1 0 4 3 2 and then 2 3 4 0 1. indices gets the same moves, so
				// indices[k] is the original slot of the curve now at k.
				Array.Reverse(curve_list, 0, bestIdx);
				Array.Reverse(curve_list, bestIdx, len - bestIdx);
				Array.Reverse(curve_list, 0, len);

				Array.Reverse(indices, 0, bestIdx);
				Array.Reverse(indices, bestIdx, len - bestIdx);
				Array.Reverse(indices, 0, len);
			}
			reorderedKeys = indices;

			// Разворачиваем первую кривую целиком, если нужно
			Curve first = curve_list[0];
			var domF = first.Domain;
			double lenF = domF.Length;
			double param1F = domF.T0 + lenF * 0.3;
			double param2F = domF.T0 + lenF * 0.7;

			Point3d fP1 = first.PointAt(param1F);
			Point3d fP2 = first.PointAt(param2F);

			double d1 = refP1.DistanceToSquared(fP1);
			double d2 = refP1.DistanceToSquared(fP2);

			// The chosen curve is reversed in place when its 70% point is nearer the reference's
			// 30% point than its own 30% point is; the return value reports that.
			if (d1 > d2)
			{
				first.Reverse();
				return true;
			}

			return false;
		}


		// point at normalised curve length or segment t param
		public static Point3d normal_point_at(Curve curve, double factor)
		{
			var dom = curve.Domain;
			// factor is a fraction of the parameter domain, not of length: 0.5 on domain 2..6
			// evaluates t = 4, which sits at half the length only for evenly parametrised curves.
			double t = dom.T0 + dom.Length * factor;
			return curve.PointAt(t);
		}


		// merge linear segments in one
		public static void clean_lines (ref Curve[] curves, double tol = 0.01)
		{
			int len = curves.Length;

			var isLines = new bool[len];
			var tangents = new Vector3d[len];
			var startPts = new Point3d[len];
			var endPts = new Point3d[len];

			for (int i = 0; i < len; i++)
			{
				// Only curves straight within tol get cached ends and tangents; other slots keep
				// default values and are never merged.
				if (curves[i].IsLinear(tol))
				{
					isLines[i] = true;
					tangents[i] = curves[i].TangentAtStart;
					startPts[i] = curves[i].PointAtStart;
					endPts[i] = curves[i].PointAtEnd;
				}
			}

			var processed = new bool[len];

			for (int i = 0; i < len; i++)
			{
				if (processed[i]) continue;

				// Each slot is compared only with its successor, and the last wraps to the first.
				int next = i + 1;
				if (next == len) next = 0;

				// Tangents must point the same way, with a one-way test, before the endpoint cases
				// below are tried. A single line has no neighbour.
				if (next != i && isLines[i] && isLines[next] && IsCloseVec(tangents[i], tangents[next]))
				{
					// The four cases cover each way two lines can touch, and the merged line spans
					// the two far ends: (0,0) to (1,0) followed by (1,0) to (3,0) gives (0,0) to
					// (3,0).
					if (IsClose(endPts[i], startPts[next]))
					{
						// Merged lines replace slot i, and the absorbed neighbour is marked
						// processed so it is dropped below. The cached ends follow the merged
						// line, so the last curve wrapping onto the first takes all of it.
						curves[i] = new LineCurve(startPts[i], endPts[next]);
						processed[next] = true;
					}
					else if (IsClose(endPts[i], endPts[next]))
					{
						curves[i] = new LineCurve(startPts[i], startPts[next]);
						processed[next] = true;
					}
					else if (IsClose(startPts[i], endPts[next]))
					{
						curves[i] = new LineCurve(endPts[i], startPts[next]);
						processed[next] = true;
					}
					else if (IsClose(startPts[i], startPts[next]))
					{
						curves[i] = new LineCurve(endPts[i], endPts[next]);
						processed[next] = true;
					}
					// The cache follows the merged line. Merging is pairwise: once i absorbs i +
					// 1, that slot is skipped, so i + 2 is next compared with i + 3, not with i.
					startPts[i] = curves[i].PointAtStart;
					endPts[i] = curves[i].PointAtEnd;
				}
			}

			// Absorbed curves are dropped, survivors keep their order, and the ref array is
			// replaced by a new, shorter one.
			int count = 0;
			for (int i = 0; i < len; i++) if (!processed[i]) count++;

			var result = new Curve[count];

			int j = 0;
			for (int i = 0; i < len; i++)
			{
				if (!processed[i]) result[j++] = curves[i];
			}

			curves = result;
		}


		//
		//
		// CURVES OPERAIONS
		//
		//


		// explode array
		public static Curve[] explodes(Curve[] curves)
		{
			int length = curves.Length;
			Curve[][] buffers = new Curve[length][];
			int totalCount = 0;

			for (int i = 0; i < length; i++)
			{
				// Each curve is exploded into its own buffer first, so the total is known before
				// one exact-size result is filled.
				Curve[] buffer = explode(curves[i]);
				buffers[i] = buffer;
				totalCount += buffer.Length;
			}

			var result = new Curve[totalCount];
			int offset = 0;
			for (int i = 0; i < length; i++)
			{
				Curve[] buffer = buffers[i];
				int len = buffer.Length;
				Array.Copy(buffer, 0, result, offset, len);
				offset += len;
			}

			return result;
		}

		// explode polycurves
		public static Curve[] explode(Curve curve)
		{
			const double linearTolerance = 0.01;
			const Continuity divideAndArcContinuity = Continuity.Gsmooth_continuous;

			// Быстрая проверка на простые примитивы
			Curve[] rawSegments = curve.DuplicateSegments();
			// Fewer than two segments leaves nothing to split, and they are returned unexamined.
			if (rawSegments.Length < 2)
				return rawSegments;

			// Сырой буфер вывода (стратегия выделения с запасом)
			int segmentsCount = rawSegments.Length;
			// Double capacity up front and doubling on overflow keep resizing rare when segments
			// split further.
			int currentAllocated = segmentsCount * 2; // Стартовый запас
			Curve[] finalBuffer = new Curve[currentAllocated];
			int resultsCount = 0;

			for (int i = 0; i < segmentsCount; i++)
			{
				Curve segment = rawSegments[i];

				// Путь 1: Линия или Дуга — не режем, кладем как есть
				if (segment.IsLinear(linearTolerance) || arc_test(segment, linearTolerance))
				{
					if (resultsCount >= currentAllocated)
					{
						currentAllocated *= 2;
						Array.Resize(ref finalBuffer, currentAllocated);
					}
					finalBuffer[resultsCount++] = segment;
				}
				// Путь 2: Что-то сложное, режем по разрывам
				else
				{
					Curve[] exploded = split_crv(segment, divideAndArcContinuity);
					int newSegmentsCount = exploded.Length;

					if (resultsCount + newSegmentsCount > currentAllocated)
					{
						// Growth takes the larger of double or just enough, so a split yielding
						// many pieces at once still fits.
						currentAllocated = Math.Max(currentAllocated * 2, resultsCount + newSegmentsCount);
						Array.Resize(ref finalBuffer, currentAllocated);
					}

					// Копируем результат split_crv в итоговый буфер
					for (int j = 0; j < newSegmentsCount; j++)
					{
						finalBuffer[resultsCount++] = exploded[j];
					}
				}
			}

			// Возвращаем чистый буфер без хвостов
			Curve[] result = new Curve[resultsCount];
			Array.Copy(finalBuffer, 0, result, 0, resultsCount);

			return result;
		}


		// create offset curves
		public static Curve[] offset(Curve[] curves, double fillet, out Plane pln, double tol = 0.01, double arc_tol = 0.05)
		{
			int len = curves.Length;

			// The fitted plane p supplies the offset origin and normal; the reoriented copy is
			// only handed back through pln.
			Plane p = curves_plane(curves);
			pln = orient_plane(p);

			Point3d origin = p.Origin;
			Vector3d normal = p.Normal;
			CurveOffsetCornerStyle corner_style = CurveOffsetCornerStyle.Smooth;
			CurveOffsetEndStyle end_style = CurveOffsetEndStyle.None;

			Curve[] res = new Curve[len];

			// Zero distance returns copies, not the inputs.
			if (fillet == 0)
			{
				for (int i = 0; i < len; i++) res[i] = curves[i].DuplicateCurve();
				return res;
			}

			if (len == 1)
			{
				// A curve that is not an ArcCurve is offset with the loose option, an ArcCurve
				// exactly.
				bool non_arc = !arc_test(curves[0], arc_tol);
				Curve[] _rs = curves[0].Offset(origin, normal, fillet, tol, tol, non_arc, corner_style, end_style);

				// For a closed curve a positive fillet is made to mean outward: if the offset's
				// box diagonal shrank, or grew for a negative value, the sign flips and the offset
				// is redone. A 10 by 10 square with fillet 1 that comes back with a diagonal under
				// 14.14 is recomputed with -1.
				if (curves[0].IsClosed)
				{
					double initDiag = curves[0].GetBoundingBox(true).Diagonal.Length;

					double testDiag = bb_union(_rs).Diagonal.Length;

					if ((fillet > 0 && testDiag < initDiag) || (fillet < 0 && testDiag > initDiag))
					{
						fillet = -fillet;
						_rs = curves[0].Offset(origin, normal, fillet, tol, tol, non_arc, corner_style, end_style);
					}
				}

				return _rs;
			}

			// The chain counts as closed when its first start meets its last end within about
			// 0.0316.
			bool closed = IsClose(curves[0].PointAtStart, curves[curves.Length - 1].PointAtEnd, 0.001);

			for (int i = 0; i < len; i++)
			{
				// Here each piece is offset alone by -fillet, without loose mode; an offset
				// returning several pieces is joined and its first joined curve kept.
				Curve[] _rs = curves[i].Offset(origin, normal, -fillet, tol, tol, false, corner_style, end_style);

				res[i] = _rs.Length > 1
										? Curve.JoinCurves(_rs, tol)[0]
										: _rs[0];
			}

			if (closed)
			{
				// Same sign check as the single-curve path, on the union boxes of all pieces
				// before and after.
				GeometryBase[] bb = curves;
				double initDiag = bb_union(bb).Diagonal.Length;

				bb = res;
				double testDiag = bb_union(bb).Diagonal.Length;

				if ((fillet > 0 && testDiag < initDiag) || (fillet < 0 && testDiag > initDiag))
				{
					fillet = -fillet;
					for (int i = 0; i < len; i++)
					{
						Curve[] _rs = curves[i].Offset(origin, normal, -fillet, tol, tol, false, corner_style, end_style);

						res[i] = _rs.Length > 1
												? Curve.JoinCurves(_rs, tol)[0]
												: _rs[0];
					}
				}
			}

			// Offset separately, the pieces no longer meet, so loop_crv extends and trims them at
			// shared corners and clean_offset then rebuilds the freeform ones.
			res = loop_crv(res, fillet, closed);
			clean_offset(res);

			return res;
		}


		// clean ends from offsets
		public static Curve[] loop_crv(Curve[] curves, double radius, bool closed_loop = true, double tol = 0.0001, double arc_tol = 0.03)
		{
			int len = curves.Length;
			// Extension is 1.1 times the radius magnitude, so radius 2 or -2 extends each open end
			// by 2.2.
			double extendLen = Math.Abs(radius) * 1.1;
			// An open chain skips the last-to-first joint.
			int limit = closed_loop ? len : len - 1;

			for (int i = 0; i < limit; i++)
			{
				int next = closed_loop ? (i + 1) % len : i + 1;

				// Ends already within about 0.0316 are left alone.
				if (IsClose(curves[i].PointAtEnd, curves[next].PointAtStart, 0.001)) continue;

				Curve c1 = curves[i].Extend(CurveEnd.End, extendLen, CurveExtensionStyle.Smooth);
				Curve c2 = curves[next].Extend(CurveEnd.Start, extendLen, CurveExtensionStyle.Smooth);


				var result = Intersection.CurveCurve(c1, c2, tol, tol);

				// Curves that do not cross keep their old shape. Otherwise the first intersection
				// sets both trims, and curves[next] is stored already trimmed, so the following
				// joint extends the trimmed curve.
				if (result is null || result.Count == 0) continue;

				curves[i] = c1.Trim(c1.Domain.Min, result[0].ParameterA);
				curves[next] = c2.Trim(result[0].ParameterB, c2.Domain.Max);
			}

			// A second pass re-types each curve: a straight one becomes an exact line, an ArcCurve
			// is rebuilt through three of its points, and a tightly bent or poly curve is smoothed
			// and rebuilt.
			for (int i = 0; i < len; i++)
			{
				Vector3d v0 = curves[i].TangentAtStart;
				Vector3d v1 = curves[i].TangentAtEnd;
				Point3d p0 = curves[i].PointAtStart;
				Point3d p1 = curves[i].PointAtEnd;

				// Matching end tangents plus a 0.01 linearity check guard the line case.
				if (IsCloseVec(v0, v1) && curves[i].IsLinear(0.01))
				{
					curves[i] = new LineCurve(p0, p1);
					continue;
				}

				if (arc_test(curves[i], arc_tol))
				{
					Curve tempArc = new ArcCurve(new Arc(p0, curves[i].PointAtMid, p1));
					// The rebuilt arc is kept only if its end tangents match the old ones; either
					// way the curve skips the freeform branch.
					if (IsCloseVec(v0, tempArc.TangentAtStart) && IsCloseVec(v1, tempArc.TangentAtEnd)) curves[i] = tempArc;
					continue;
				}

				// Squared curvature above 200 means curvature over about 14.1, a radius under
				// about 0.071 at the domain middle.
				if (curves[i].CurvatureAt(curves[i].Domain.Mid).SquareLength > 200 || curves[i] is PolyCurve)
				{
					curves[i] = curves[i].Smooth(0.5, true, true, true, true, SmoothingCoordinateSystem.World, Plane.WorldXY);

					Curve crv = curves[i];
					BoundingBox bb = crv.GetBoundingBox(true);

					double dx = bb.Max.X - bb.Min.X;
					double dy = bb.Max.Y - bb.Min.Y;
					// The snap band is 0.5% of the box's XY diagonal, at least 0.001: a 3 by 4 box
					// gives 0.025.
					double minStep = Math.Sqrt(dx * dx + dy * dy) * 0.005;
					if (minStep < 0.001) minStep = 0.001;

					int sourceDeg = crv.Degree;

					// Seven points spread evenly by length along an interpolation of the control
					// points.
					Point3d[] rawPts = rebuild_crv_pts(crv, 7);

					int ptsCount = rawPts.Length;

					double minX = bb.Min.X, minY = bb.Min.Y, minZ = bb.Min.Z;
					double maxX = bb.Max.X, maxY = bb.Max.Y, maxZ = bb.Max.Z;

					for (int k = 0; k < ptsCount; k++)
					{
						double x = rawPts[k].X;
						double y = rawPts[k].Y;
						double z = rawPts[k].Z;

						// A coordinate within the band of a box face is pulled onto it; when a
						// thin box puts it in both bands, the lower face wins.
						if (x < minX + minStep) x = minX;
						else if (x > maxX - minStep) x = maxX;

						if (y < minY + minStep) y = minY;
						else if (y > maxY - minStep) y = maxY;

						if (z < minZ + minStep) z = minZ;
						else if (z > maxZ - minStep) z = maxZ;

						rawPts[k].X = x;
						rawPts[k].Y = y;
						rawPts[k].Z = z;
					}

					// The snapped points become control points, not points to pass through, at the
					// source degree.
					crv = Curve.CreateControlPointCurve(rawPts, sourceDeg);
					curves[i] = crv;
				}
			}

			return curves;
		}


		// optimize offset
		public static void clean_offset(Curve[] curves, double tol = 0.01)
		{
			int len = curves.Length;

			for (int i = 0; i < len; i++)
			{
				Curve currentCurve = curves[i];

				// Lines and ArcCurves are left as they are.
				if (currentCurve.IsLinear(0.01) || arc_test(currentCurve)) continue;

				NurbsCurve? nc = currentCurve as NurbsCurve;
				if (nc is null) nc = currentCurve.ToNurbsCurve();

				// More than five points keep indexes 1 and 2 apart from the last three, so the
				// edits at the two ends never overlap.
				if (nc.Points.Count > 5)
				{
					int sourceDeg = currentCurve.Degree;
					// Rebuilt with the same point count, spread evenly by length.
					Point3d[] pts = rebuild_crv_pts(currentCurve);
					int ptsCount = pts.Length;

					Vector3d tanStart = currentCurve.TangentAtStart;

					// A start tangent along X in either sign copies the first point's Y and Z onto
					// points 1 and 2, so the curve leaves straight along X; the Y and Z cases do
					// the same with the other coordinates.
					if (IsCloseVec(tanStart, axes[0], true)) { double val; val = pts[0].Z; pts[1].Z = val; pts[2].Z = val; val = pts[0].Y; pts[1].Y = val; pts[2].Y = val; }
					if (IsCloseVec(tanStart, axes[2], true)) { double val; val = pts[0].Z; pts[1].Z = val; pts[2].Z = val; val = pts[0].X; pts[1].X = val; pts[2].X = val; }
					if (IsCloseVec(tanStart, axes[4], true)) { double val; val = pts[0].X; pts[1].X = val; pts[2].X = val; val = pts[0].Y; pts[1].Y = val; pts[2].Y = val; }

					Vector3d tanEnd = currentCurve.TangentAtEnd;

					// The end gets the mirrored treatment on the last three points.
					if (IsCloseVec(tanEnd, axes[0], true)) { double val; val = pts[ptsCount - 1].Y; pts[ptsCount - 2].Y = val; pts[ptsCount - 3].Y = val; val = pts[ptsCount - 1].Z; pts[ptsCount - 2].Z = val; pts[ptsCount - 3].Z = val; }
					if (IsCloseVec(tanEnd, axes[2], true)) { double val; val = pts[ptsCount - 1].X; pts[ptsCount - 2].X = val; pts[ptsCount - 3].X = val; val = pts[ptsCount - 1].Z; pts[ptsCount - 2].Z = val; pts[ptsCount - 3].Z = val; }
					if (IsCloseVec(tanEnd, axes[4], true)) { double val; val = pts[ptsCount - 1].X; pts[ptsCount - 2].X = val; pts[ptsCount - 3].X = val; val = pts[ptsCount - 1].Y; pts[ptsCount - 2].Y = val; pts[ptsCount - 3].Y = val; }

					// The source degree is kept and the edited points serve as control points.
					curves[i] = Curve.CreateControlPointCurve(pts, sourceDeg);
				}
			}
		}


		// rebuild curve points count
		public static Point3d[] rebuild_crv_pts(Curve curve, int ptnum = -1)
		{
			NurbsCurve? nc = curve as NurbsCurve;
			// Non-NURBS input is converted first; only control point locations are read, so
			// weights and knots play no part.
			if (nc is null) nc = curve.ToNurbsCurve();

			var controlPts = nc.Points;

			int controlPtsCount = controlPts.Count;

			Point3d[] rawPts = new Point3d[controlPtsCount];

			for (int i = 0; i < controlPtsCount; i++)
			{
				rawPts[i] = controlPts[i].Location;
			}

			// The control points become interpolation points for a degree-3 curve.
			Curve crv = Curve.CreateInterpolatedCurve(rawPts, 3);

			// -1 keeps the control point count.
			if (ptnum == -1) ptnum = rawPts.Length;

			// ptnum - 1 equal-length segments with both ends included give exactly ptnum points,
			// so 8 control points give 8 points.
			crv.DivideByCount(ptnum - 1, true, out Point3d[] pts);
			return pts;
		}


		// arc test for curve
		public static bool arc_test(Curve curve, double tolerance = 0.05)
		{
			// Only the runtime type is checked, so an arc-shaped NURBS or poly curve returns
			// false.
			return curve is ArcCurve;
		}



		// split for curves with different continiouity
		public static Curve[] split_crv(Curve curve, Continuity cont)
		{
			double t0 = curve.Domain.Min;
			double t1 = curve.Domain.Max;
			int capacity = 10;
			double[] buffer = new double[capacity];
			int count = 0;

			// Locus G2 applies to closed curves only, so open curves fall back to plain G2.
			if (!curve.IsClosed && cont == Continuity.G2_locus_continuous) cont = Continuity.G2_continuous;

			// At most ten break parameters are gathered, each search starting from the last one
			// found.
			while (curve.GetNextDiscontinuity(cont, t0, t1, out double nextParam) && count < capacity)
			{
				buffer[count++] = nextParam;
				t0 = nextParam;
			}

			// With no breaks the curve itself comes back in a one-element array, not a copy.
			if (count == 0)
			{
				return new Curve[] { curve };
			}

			Array.Resize(ref buffer, count);

			return curve.Split(buffer);
		}


		// trim curve length
		public static bool shorten_curve(ref Curve curve, double trim_length, bool trim_from_end = true)
		{
			// Zero or a length beyond the curve does nothing and returns false.
			if (trim_length == 0) return false;

			double crv_length = curve.GetLength();

			if (trim_length > crv_length) return false;

			Interval dom = curve.Domain;

			// From the end, length 0 to L - trim is kept: L = 10 with trim 3 keeps the first 7
			// units. From the start, the parameter at length trim becomes the new start.
			if (trim_from_end)
			{
				curve.LengthParameter(crv_length - trim_length, out double upper);
				dom.T1 = upper;
			}
			else
			{
				curve.LengthParameter(trim_length, out double lower);
				dom.T0 = lower;
			}

			// The trimmed result replaces the caller's curve through ref.
			curve = curve.Trim(dom);
			return true;
		}


		// square flat tapered curves arrays
		public static Curve[] square_crvs(Curve[] crvs)
		{
			int len = crvs.Length;
			// Works in place and returns the same array.
			for (int i = 0; i < len; i++) crvs[i] = square_crv(crvs[i]);

			return crvs;
		}

		// square flat tapered curve
		public static Curve square_crv(Curve crv, double tol = 0.01)
		{
			// Lines, ArcCurves and curves with fewer than six control points come back unchanged;
			// six keeps the two start points and the two end points being edited apart.
			if (crv.IsLinear(0.01) || arc_test(crv)) return crv;

			NurbsCurve nc = crv.ToNurbsCurve();
			int count = nc.Points.Count;
			if (count < 6) return crv;

			bool mod = false;

			double neg_tol = -tol;

			double x0 = nc.Points[0].Location.X, y0 = nc.Points[0].Location.Y, z0 = nc.Points[0].Location.Z;
			double x1 = nc.Points[1].Location.X, y1 = nc.Points[1].Location.Y, z1 = nc.Points[1].Location.Z;
			double x2 = nc.Points[2].Location.X, y2 = nc.Points[2].Location.Y, z2 = nc.Points[2].Location.Z;

			int indexLast = count - 1;
			int indexPrev = count - 2;
			int indexPrePrev = count - 3;

			double xL = nc.Points[indexLast].Location.X, yL = nc.Points[indexLast].Location.Y, zL = nc.Points[indexLast].Location.Z;
			double xP = nc.Points[indexPrev].Location.X, yP = nc.Points[indexPrev].Location.Y, zP = nc.Points[indexPrev].Location.Z;
			double xPP = nc.Points[indexPrePrev].Location.X, yPP = nc.Points[indexPrePrev].Location.Y, zPP = nc.Points[indexPrePrev].Location.Z;

			double dx, dy, dz;

			dx = x1 - x0;
			// A second point within tol of the first on an axis takes the first's coordinate, and
			// only then is the third checked the same way. With tol 0.01 and X values 1.000,
			// 1.004, 1.008, both move to 1.000; a third at 1.020 would stay. The band is exclusive
			// at plus or minus tol.
			if (dx < tol && dx > neg_tol)
			{
				mod = true;
				x1 = x0;
				dx = x2 - x0;
				if (dx < tol && dx > neg_tol) x2 = x0;
			}

			dy = y1 - y0;
			if (dy < tol && dy > neg_tol)
			{
				mod = true;
				y1 = y0;
				dy = y2 - y0;
				if (dy < tol && dy > neg_tol) y2 = y0;
			}


			dz = z1 - z0;
			if (dz < tol && dz > neg_tol)
			{
				mod = true;
				z1 = z0;
				dz = z2 - z0;
				if (dz < tol && dz > neg_tol) z2 = z0;
			}

			// The end mirrors this with the last point as anchor.
			dx = xP - xL;
			if (dx < tol && dx > neg_tol)
			{
				mod = true;
				xP = xL;
				dx = xPP - xL;
				if (dx < tol && dx > neg_tol) xPP = xL;
			}

			dy = yP - yL;
			if (dy < tol && dy > neg_tol)
			{
				mod = true;
				yP = yL;
				dy = yPP - yL;
				if (dy < tol && dy > neg_tol) yPP = yL;
			}

			dz = zP - zL;
			if (dz < tol && dz > neg_tol)
			{
				mod = true;
				zP = zL;
				dz = zPP - zL;
				if (dz < tol && dz > neg_tol) zPP = zL;
			}

			// Any snap, even one that changes nothing, returns the edited NURBS; otherwise the
			// input curve comes back.
			if (!mod) return crv;

			nc.Points.SetPoint(1, x1, y1, z1);
			nc.Points.SetPoint(2, x2, y2, z2);
			nc.Points.SetPoint(indexPrev, xP, yP, zP);
			nc.Points.SetPoint(indexPrePrev, xPP, yPP, zPP);

			return nc;

		}




		// align curves in list init and final points
		public static void match_crv_ends(Curve[] curves)
		{
			int crvs_count = curves.Length;

			int total_points_count = 0;
			int nonlinear_crvs_count = 0;

			var is_linear = new bool[crvs_count];

			for (int i = 0; i < crvs_count; i++)
			{
				// Curves straight within 0.01 are anchors: their endpoints become snap targets and
				// they are not edited.
				if (curves[i].IsLinear(0.01))
				{
					is_linear[i] = true;
					total_points_count += 2;
				}
				else
				{
					is_linear[i] = false;
					nonlinear_crvs_count++;
				}
			}

			var aligning_points = new Point3d[total_points_count];
			var nonlinear_crvs = new Curve[nonlinear_crvs_count];

			int ptc = 0;
			int curvc = 0;

			for (int i = 0; i < crvs_count; i++)
			{
				Curve c = curves[i];

				if (is_linear[i])
				{
					aligning_points[ptc++] = c.PointAtStart;
					aligning_points[ptc++] = c.PointAtEnd;
				}
				else
				{
					nonlinear_crvs[curvc++] = c;
				}
			}

			for (int i = 0; i < nonlinear_crvs_count; i++)
			{
				Curve c = nonlinear_crvs[i];
				Point3d s = c.PointAtStart;
				Point3d e = c.PointAtEnd;

				Point3d aligned_s = Point3d.Unset;
				Point3d aligned_e = Point3d.Unset;

				// Every anchor point is tested, so when several lie within about 0.0316 the last
				// one in array order wins.
				for (int k = 0; k < total_points_count; k++)
				{
					Point3d p = aligning_points[k];
					if (IsClose(s, p)) aligned_s = p;
					if (IsClose(e, p)) aligned_e = p;
				}

				// Point3d.Unset marks no match; matched ends are moved in place on the caller's
				// curve.
				if (aligned_s != Point3d.Unset) c.SetStartPoint(aligned_s);
				if (aligned_e != Point3d.Unset) c.SetEndPoint(aligned_e);
			}
		}


		// straighten hooks on short crossovers
		public static Curve[] neaten_crvs(Curve[] crvs, Curve[] match_crvs, double tol = 0.1)
		{
			// crvs and match_crvs are parallel arrays of equal length, and both get their domains
			// reset to 0..1 in place, changing the caller's curves.
			Interval dom = new Interval(0, 1);
			int len = crvs.Length;

			var spline_curvature = new bool[len];
			var linear = new bool[len];
			var tangents = new Vector3d[len];

			// One point buffer, sized for the curve with the most control points, is reused for
			// every rebuild.
			int maxPts = 0;
			for (int i = 0; i < len; i++)
			{
				int pts = crvs[i].ToNurbsCurve().Points.Count;
				if (pts > maxPts) maxPts = pts;
			}

			var buffer_pts = new Point3d[maxPts];

			for (int i = 0; i < len; i++)
			{
				crvs[i].Domain = dom;
				match_crvs[i].Domain = dom;

				// Straightness and end tangents come from match_crvs, not from crvs.
				linear[i] = match_crvs[i].IsLinear(tol);

				// A tangent within the default IsCloseVec angle of a signed axis is replaced by
				// that axis exactly.
				Vector3d t = match_crvs[i].TangentAtEnd;
				for (int k = 0; k < 6; k++)
				{
					if (IsCloseVec(t, axes[k]))
					{
						t = axes[k];
						break;
					}
				}
				tangents[i] = t;
			}

			int last = len - 1;

			for (int i = 0; i < len; i++)
			{
				// Curve 0's predecessor is the last curve, so the joints form a closed loop.
				int prev = i == 0 ? last : i - 1;

				Curve crvCur = match_crvs[i];
				Curve crvPrev = match_crvs[prev];

				// A joint counts as smooth when both curvature vectors and tangents agree across
				// it; a straight side has zero curvature and never passes.
				spline_curvature[i] = IsCloseVec(crvCur.CurvatureAt(0), crvPrev.CurvatureAt(1))
						&& IsCloseVec(crvCur.TangentAtStart, crvPrev.TangentAtEnd);
			}

			for (int i = 0; i < len; i++)
			{
				// Only curves whose match is freeform and smoothly joined to its predecessor, that
				// are not ArcCurves and have at least six control points, are rebuilt.
				if (linear[i] || !spline_curvature[i] || arc_test(crvs[i])) continue;

				NurbsCurve nc = crvs[i].ToNurbsCurve();
				int count = nc.Points.Count;

				if (count < 6) continue;

				for (int k = 0; k < count; k++) buffer_pts[k] = nc.Points[k].Location;


				int prev = i == 0 ? last : i - 1;
				Vector3d vec_prev = -tangents[prev];


				for (int k = 0; k < 6; k++)
				{
					if (IsCloseVec(vec_prev, axes[k]))
					{
						vec_prev = axes[k];
						break;
					}
				}

				buffer_pts[0] = nc.Points[0].Location;
				// The second point moves along the previous curve's reversed end tangent by its
				// own distance from the first point; buffer_pts[1] still holds the old location
				// when that distance is taken.
				buffer_pts[1] = nc.Points[1].Location + vec_prev * buffer_pts[1].DistanceTo(buffer_pts[0]);


				Vector3d vec_next = -tangents[i];
				for (int k = 0; k < 6; k++)
				{
					if (IsCloseVec(vec_next, axes[k]))
					{
						vec_next = axes[k];
						break;
					}
				}

				buffer_pts[count - 1] = nc.Points[count - 1].Location;
				// The same push at the end uses this curve's own reversed match tangent.
				buffer_pts[count - 2] = nc.Points[count - 2].Location + vec_next * buffer_pts[count - 2].DistanceTo(buffer_pts[count - 1]);

				// The points make an open degree-3 NURBS from points alone, so the old knots and
				// weights are not carried over.
				crvs[i] = NurbsCurve.Create(false, 3, buffer_pts.Take(count));
			}

			return crvs;
		}

		// smoothen spline curve ends tangents
		public static Curve smooth_crv_ends(Curve crv)
		{
			if (crv.IsLinear(0.01) || arc_test(crv)) return crv;

			NurbsCurve nc = crv.ToNurbsCurve();
			int count = nc.Points.Count;
			if (count < 6) return crv;

			int idxLast = count - 1;
			int idxPrev = count - 2;
			int idxPrePrev = count - 3;

			Vector3d tangentStart = nc.TangentAtStart;
			Vector3d tangentEnd = nc.TangentAtEnd;

			// Tangents within tol 0.2 of a signed axis, a cosine of at least 0.8 or about 36.9
			// degrees, snap to it; the first match in axes order wins, and an unmatched tangent
			// stays.
			for (int k = 0; k < 6; k++)
			{
				if (IsCloseVec(tangentStart, axes[k], false, 0.2))
				{
					tangentStart = axes[k];
					break;
				}
			}

			for (int k = 0; k < 6; k++)
			{
				if (IsCloseVec(tangentEnd, axes[k], false, 0.2))
				{
					tangentEnd = axes[k];
					break;
				}
			}

			Point3d p0 = nc.Points[0].Location;
			Point3d p1 = nc.Points[1].Location;
			Point3d p2 = nc.Points[2].Location;

			Point3d pPP = nc.Points[idxPrePrev].Location;
			Point3d pP = nc.Points[idxPrev].Location;
			Point3d pL = nc.Points[idxLast].Location;

			// Distances are measured before any move, so each inner point keeps its spacing while
			// being placed on the tangent line: p1 two units from p0 with tangent +X lands at p0 +
			// (2, 0, 0).
			double d1 = p0.DistanceTo(p1);
			double d2 = p0.DistanceTo(p2);
			double d3 = pL.DistanceTo(pPP);
			double d4 = pL.DistanceTo(pP);

			p1 = new Point3d(p0 + tangentStart * d1);
			p2 = new Point3d(p0 + tangentStart * d2);
			pPP = new Point3d(pL - tangentEnd * d3);
			pP = new Point3d(pL - tangentEnd * d4);

			nc.Points.SetPoint(1, p1);
			nc.Points.SetPoint(2, p2);
			nc.Points.SetPoint(idxPrev, pP);
			nc.Points.SetPoint(idxPrePrev, pPP);

			return nc;
		}

		// recurve spline to other number of degrees
		public static Curve recurve(Curve crv, int pt_count)
		{
			if (crv.IsLinear(0.01) || arc_test(crv)) return crv;

			// The request is lowered by three and floored at six: 12 gives 9 points, 7 gives 6.
			pt_count -= 3;
			if (pt_count < 6) pt_count = 6;

			Vector3d tangent_start = crv.TangentAtStart;
			Vector3d tangent_end = crv.TangentAtEnd;

			// Points are spaced evenly by length, ends included.
			crv.DivideByCount(pt_count - 1, true, out Point3d[] pts);

			// Degree stays the curve's own but cannot exceed point count minus one.
			int degree = Math.Min(pt_count - 1, crv.Degree);

			// The old end tangents are passed in so the new curve leaves and arrives in the same
			// directions, and smooth_crv_ends then snaps those ends to nearby axes.
			crv = Curve.CreateInterpolatedCurve(pts, degree, CurveKnotStyle.Uniform, tangent_start, tangent_end);

			return smooth_crv_ends(crv);
		}


		// remove edge crossovers
		public static void disentangle(Curve[] curves, double minRadius, bool loop = true, double bulge = 0.6, double tolerance = 0.01)
		{
			int len = curves.Length;

			for (int i = 0; i < len; i++)
			{
				// Lines and ArcCurves are skipped in the first pass.
				if (curves[i].IsLinear(tolerance) || arc_test(curves[i]))
					continue;

				var c_self = Intersection.CurveSelf(curves[i], tolerance);

				// A curve without self-intersections only has its control points tidied; a
				// self-crossing one is replaced by a curvature-continuous blend between its
				// neighbours, taken cyclically even when loop is false.
				if (c_self is null || c_self.Count == 0)
				{
					curves[i] = smooth_crossover_pts_crv(curves[i]);
					continue;
				}

				curves[i] = Curve.CreateBlendCurve
				(curves[(i + len - 1) % len], curves[(i + 1) % len], BlendContinuity.Curvature, bulge, bulge);
			}


			// The second pass pairs each curve with the one two places on, so it needs at least
			// three curves.
			if (len < 3) return;

			// An open chain stops where i + 2 would run past the end.
			int lim = loop ? len : len - 2;

			for (int i = 0; i < lim; i++)
			{
				int p0 = i;
				int p1 = loop ? (i + 2) % len : i + 2;

				Curve c0 = curves[p0];
				Curve c1 = curves[p1];

				var x_events = Intersection.CurveCurve(c0, c1, tolerance, tolerance);

				if (x_events is null || x_events.Count == 0)
					continue;

				double t0 = x_events[0].ParameterA;
				double t1 = x_events[0].ParameterB;

				// c0 is cut minRadius before the crossing by length and c1 minRadius after it:
				// with 10 units of c0 up to the crossing and minRadius 2, c0 keeps its first 8.
				double ad = c0.GetLength(new Interval(c0.Domain.T0, t0)) - minRadius;
				c0.LengthParameter(ad, out double dom0);
				Curve p0_c = c0.Trim(c0.Domain.T0, dom0);

				double bd = c1.GetLength(new Interval(c1.Domain.T0, t1)) + minRadius;
				c1.LengthParameter(bd, out double dom1);
				Curve p1_c = c1.Trim(dom1, c1.Domain.T1);

				curves[p0] = p0_c;
				curves[p1] = p1_c;
				// The curve between them becomes a blend of the trimmed pair, using 0.6 for both
				// bulges.
				curves[(i + 1) % len] = Curve.CreateBlendCurve(p0_c, p1_c, BlendContinuity.Curvature, 0.6, 0.6);
			}
		}


		// convert variable curve with unequal lengths to norm
		public static Curve smooth_crossover_pts_crv(Curve curve)
		{
			NurbsCurve nc = curve.ToNurbsCurve();
			int src_count = nc.Points.Count;

			// Fewer than four points have no inner pair to test.
			if (src_count < 4) return curve;

			bool periodic = curve.IsPeriodic;
			int degree = curve.Degree;

			Point3d[] pts = new Point3d[src_count];
			for (int i = 0; i < src_count; i++) pts[i] = nc.Points[i].Location;

			Point3d[] temp_pts = new Point3d[src_count];
			Array.Copy(pts, temp_pts, src_count);

			int new_len = src_count;

			int i_idx = 1;

			// i runs from 1 while i + 2 still exists, so the first and last points never change.
			while (i_idx < new_len - 2)
			{
				int prev_idx = i_idx - 1;
				int next_idx = i_idx + 1;
				int next_next_idx = i_idx + 2;

				double d01 = temp_pts[i_idx].DistanceToSquared(temp_pts[prev_idx]);
				double d31 = temp_pts[next_idx].DistanceToSquared(temp_pts[prev_idx]);
				double d32 = temp_pts[next_idx].DistanceToSquared(temp_pts[next_next_idx]);
				double d02 = temp_pts[i_idx].DistanceToSquared(temp_pts[next_next_idx]);

				// Points i and i + 1 look out of order when i is farther from its predecessor than
				// i + 1 is, and i + 1 farther from i + 2 than i is. They merge into their
				// midpoint, the tail shifts left, and i stays put so the new point is tested
				// again; along X, 0, 2, 1, 3 becomes 0, 1.5, 3.
				if (d01 > d31 && d32 > d02)
				{
					temp_pts[i_idx] = new Point3d((temp_pts[i_idx].X + temp_pts[next_idx].X) * 0.5, (temp_pts[i_idx].Y + temp_pts[next_idx].Y) * 0.5, (temp_pts[i_idx].Z + temp_pts[next_idx].Z) * 0.5);

					for (int k = i_idx + 1; k < new_len - 1; k++)
					{
						temp_pts[k] = temp_pts[k + 1];
					}

					new_len--;
				}
				else
				{
					i_idx++;
				}
			}

			Point3d[] final_pts = new Point3d[new_len];
			Array.Copy(temp_pts, final_pts, new_len);

			// Degree is capped at point count minus one, and periodicity is carried over.
			degree = Math.Min(new_len - 1, degree);

			curve = NurbsCurve.Create(periodic, degree, final_pts);

			return curve;
		}




		//
		//
		// BREPS OPERAIONS
		//
		//


		// is curve corner frame curve
		public static bool IsCornerCurve(Curve crv)
		{
			// The quick, non-tight box is used.
			BoundingBox bb = crv.GetBoundingBox(false);

			Point3d[] corners = bb.GetCorners();

			Point3d pS = crv.PointAtStart;
			Point3d pE = crv.PointAtEnd;

			int maskS = 0, maskE = 0;

			// Bit k is set when an end lies within about 0.0316 of corner k; a flat box has
			// coinciding corners, so one end can set several bits.
			if (IsClose(pS, corners[0])) maskS |= 1 << 0;
			if (IsClose(pS, corners[1])) maskS |= 1 << 1;
			if (IsClose(pS, corners[2])) maskS |= 1 << 2;
			if (IsClose(pS, corners[3])) maskS |= 1 << 3;
			if (IsClose(pS, corners[4])) maskS |= 1 << 4;
			if (IsClose(pS, corners[5])) maskS |= 1 << 5;
			if (IsClose(pS, corners[6])) maskS |= 1 << 6;
			if (IsClose(pS, corners[7])) maskS |= 1 << 7;

			if (IsClose(pE, corners[0])) maskE |= 1 << 0;
			if (IsClose(pE, corners[1])) maskE |= 1 << 1;
			if (IsClose(pE, corners[2])) maskE |= 1 << 2;
			if (IsClose(pE, corners[3])) maskE |= 1 << 3;
			if (IsClose(pE, corners[4])) maskE |= 1 << 4;
			if (IsClose(pE, corners[5])) maskE |= 1 << 5;
			if (IsClose(pE, corners[6])) maskE |= 1 << 6;
			if (IsClose(pE, corners[7])) maskE |= 1 << 7;

			// Bits in the intersection mark corners that both ends sit on, as with a closed curve.
			int intersection = maskS & maskE;

			// In Rhino's corner order 0 to 3 lie on the low Z face and 4 to 7 above them in the
			// same order, so the first four pairs are diagonals of the bottom and top faces and
			// the last four join opposite corners of the box. A curve passes when its ends cover
			// both corners of a pair and neither corner is shared by both ends.
			if (((maskS | maskE) & ((1 << 0) | (1 << 2))) == ((1 << 0) | (1 << 2)) && (intersection & ((1 << 0) | (1 << 2))) == 0) return true;
			if (((maskS | maskE) & ((1 << 1) | (1 << 3))) == ((1 << 1) | (1 << 3)) && (intersection & ((1 << 1) | (1 << 3))) == 0) return true;
			if (((maskS | maskE) & ((1 << 4) | (1 << 6))) == ((1 << 4) | (1 << 6)) && (intersection & ((1 << 4) | (1 << 6))) == 0) return true;
			if (((maskS | maskE) & ((1 << 5) | (1 << 7))) == ((1 << 5) | (1 << 7)) && (intersection & ((1 << 5) | (1 << 7))) == 0) return true;

			if (((maskS | maskE) & ((1 << 0) | (1 << 6))) == ((1 << 0) | (1 << 6)) && (intersection & ((1 << 0) | (1 << 6))) == 0) return true;
			if (((maskS | maskE) & ((1 << 1) | (1 << 7))) == ((1 << 1) | (1 << 7)) && (intersection & ((1 << 1) | (1 << 7))) == 0) return true;
			if (((maskS | maskE) & ((1 << 2) | (1 << 4))) == ((1 << 2) | (1 << 4)) && (intersection & ((1 << 2) | (1 << 4))) == 0) return true;
			if (((maskS | maskE) & ((1 << 3) | (1 << 5))) == ((1 << 3) | (1 << 5)) && (intersection & ((1 << 3) | (1 << 5))) == 0) return true;


			return false;
		}



		// make pseudo-box curve from box curve, additive cilinder for plain box curves
		public static Curve box_crv(Curve crv, double tol = 0.01)
		{
			Point3d pS = crv.PointAtStart;
			Point3d pE = crv.PointAtEnd;
			NurbsCurve nc = crv.ToNurbsCurve();
			int ptc = nc.Points.Count;

			// The box spans only the curve's two endpoints.
			double minX = (pS.X < pE.X) ? pS.X : pE.X;
			double minY = (pS.Y < pE.Y) ? pS.Y : pE.Y;
			double minZ = (pS.Z < pE.Z) ? pS.Z : pE.Z;
			double maxX = (pS.X > pE.X) ? pS.X : pE.X;
			double maxY = (pS.Y > pE.Y) ? pS.Y : pE.Y;
			double maxZ = (pS.Z > pE.Z) ? pS.Z : pE.Z;

			double ltX = minX + tol; double ltY = minY + tol; double ltZ = minZ + tol;
			double gtX = maxX - tol; double gtY = maxY - tol; double gtZ = maxZ - tol;

			var returnPoints = nc.Points;

			for (int i = 0; i < ptc; i++)
			{
				double x = returnPoints[i].Location.X;
				double y = returnPoints[i].Location.Y;
				double z = returnPoints[i].Location.Z;

				// Values below min + tol go to min and above max - tol to max, which includes
				// anything outside the box. With ends (0,0,0) and (10,5,0), x 0.004 becomes 0 and
				// 9.995 becomes 10; since minZ equals maxZ, every z becomes 0 and the curve is
				// flattened onto that plane.
				double nx = (x < ltX) ? minX : ((x > gtX) ? maxX : x);
				double ny = (y < ltY) ? minY : ((y > gtY) ? maxY : y);
				double nz = (z < ltZ) ? minZ : ((z > gtZ) ? maxZ : z);

				// Points are written back only when a coordinate moved.
				if (nx != x || ny != y || nz != z) returnPoints.SetPoint(i, nx, ny, nz);
			}

			return nc;
		}

		// overload for mesh implementation, additive cilinder
		public static Curve box_crv(Curve crv, BoundingBox bb, double tol = 0.01)
		{
			// Same clamping against a box the caller supplies instead of the endpoints' box.
			NurbsCurve nc = crv.ToNurbsCurve();
			int ptc = nc.Points.Count;

			double minX = bb.Min.X;
			double minY = bb.Min.Y;
			double minZ = bb.Min.Z;
			double maxX = bb.Max.X;
			double maxY = bb.Max.Y;
			double maxZ = bb.Max.Z;

			double ltX = minX + tol; double ltY = minY + tol; double ltZ = minZ + tol;
			double gtX = maxX - tol; double gtY = maxY - tol; double gtZ = maxZ - tol;

			var returnPoints = nc.Points;

			for (int i = 0; i < ptc; i++)
			{
				double x = returnPoints[i].Location.X;
				double y = returnPoints[i].Location.Y;
				double z = returnPoints[i].Location.Z;

				double nx = (x < ltX) ? minX : ((x > gtX) ? maxX : x);
				double ny = (y < ltY) ? minY : ((y > gtY) ? maxY : y);
				double nz = (z < ltZ) ? minZ : ((z > gtZ) ? maxZ : z);

				if (nx != x || ny != y || nz != z) returnPoints.SetPoint(i, nx, ny, nz);
			}

			return nc;
		}


		// project curve onto brep with direction
		public static Curve project_closest(Curve crv, Brep brep, Vector3d dir, double tol)
		{
			// The curve is moved back by dir in place, so the caller's curve is shifted, and
			// projection then runs along dir from behind the surface.
			crv.Transform(Transform.Translation(-dir));

			Curve[] projections = Curve.ProjectToBrep(crv, brep, dir, tol);

			// Pieces are joined, and the one whose midpoint is nearest the moved curve's midpoint
			// is returned; projection must yield at least one piece.
			Curve[] joined = Curve.JoinCurves(projections, tol);

			Point3d crvMid = crv.PointAtMid;

			int bestIdx = 0;
			double minDistSq = double.MaxValue;

			for (int i = 0; i < joined.Length; i++)
			{
				double distSq = crvMid.DistanceToSquared(joined[i].PointAtMid);

				if (distSq < minDistSq)
				{
					minDistSq = distSq;
					bestIdx = i;
				}
			}

			return joined[bestIdx];
		}


		// face of a closest brep component: a point on an edge or vertex gives a face beside it
		public static int face_index(Brep brep, ComponentIndex ci)
		{
			int index = ci.Index;
			// Order matters: a vertex index first becomes its first edge's index, and the next
			// line then treats it as an edge and takes that edge's first adjacent face. A face
			// index passes through as given.
			if (ci.ComponentIndexType == ComponentIndexType.BrepVertex) index = brep.Vertices[index].EdgeIndices()[0];
			if (ci.ComponentIndexType != ComponentIndexType.BrepFace) index = brep.Edges[index].AdjacentFaces()[0];
			return index;
		}


		// return radius curve
		public static Curve GetSurfaceProxyCurve(BrepFace face, Point3d pt, Vector3d direction3d)
		{
			// direction3d is a struct copy, so unitising it leaves the caller's vector alone.
			direction3d.Unitize();

			face.ClosestPoint(pt, out double u, out double v);

			SurfaceCurvature k = face.CurvatureAt(u, v);
			Vector3d normal = face.NormalAt(u, v);

			// Removing the normal component leaves the direction's projection on the tangent
			// plane.
			Vector3d dirTangent = direction3d - (Vector3d.Multiply(direction3d, normal) * normal);
			dirTangent.Unitize();

			Vector3d p1 = k.Direction(0);

			double angle = Vector3d.VectorAngle(dirTangent, p1);
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);

			double k1 = k.Kappa(0);
			double k2 = k.Kappa(1);

			// Normal curvature from the principal curvatures: k1 0.5, k2 0 and an angle of 60
			// degrees give a cosine squared of 0.25 and kappa 0.125.
			double kappa = (k1 * cos * cos) + (k2 * sin * sin);

			// Near-zero curvature gives a unit line along the tangent direction.
			if (Math.Abs(kappa) < 1e-6) return new LineCurve(pt, pt + dirTangent);

			double r = 1.0 / kappa;

			double radius = Math.Abs(r);
			// The signed radius puts the centre on the normal side for positive curvature and the
			// other side for negative; kappa 0.125 gives radius 8.
			Point3d center = pt + (normal * r);

			// The plane's X axis points from the centre to pt, so the arc starts at pt and sweeps
			// 0.2 radians toward the tangent direction, 1.6 units long at radius 8.
			return new ArcCurve(new Arc(new Plane(center, pt, pt + dirTangent), radius, 0.2));
		}


		// sorting planes to some minor vector component
		public static Plane orient_plane(Plane plane)
		{
			Vector3d plz = plane.ZAxis;

			// Planes within tol 0.01 of horizontal, about 8.1 degrees, get world X and Y, with Y
			// flipped for a downward normal so the normal sign is kept.
			if (IsCloseVec(plz, Vector3d.ZAxis, false, 0.01)) return new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
			if (IsCloseVec(plz, -Vector3d.ZAxis, false, 0.01)) return new Plane(plane.Origin, Vector3d.XAxis, -Vector3d.YAxis);

			// Z cross n is horizontal, and n cross that is world Z projected onto the plane, its
			// uphill direction.
			Vector3d tempX = Vector3d.CrossProduct(Vector3d.ZAxis, plz);
			Vector3d newX = Vector3d.CrossProduct(plz, tempX);
			newX.Unitize();

			Vector3d newY = Vector3d.CrossProduct(plz, newX);
			newY.Unitize();

			if (newY.Z < 0) newX = -newX;

			Vector3d finalX, finalY;

			// A gentle plane, whose uphill has a Z component under 0.5, uses uphill as X; a steep
			// one uses it as Y and builds X from Y cross n. For a vertical plane with normal +X,
			// uphill is +Z, so Y becomes +Z, X becomes +Y, and the normal stays +X.
			if (Math.Abs(newX.Z) < 0.5)
			{
				finalX = newX;
				finalY = Vector3d.CrossProduct(plz, finalX);
				finalY.Unitize();
			}
			else
			{
				finalY = newX;
				finalX = Vector3d.CrossProduct(finalY, plz);
				finalX.Unitize();
			}

			// A final flip keeps Y from pointing down; flipping both axes keeps the normal.
			if (finalY.Z < 0)
			{
				finalX = -finalX;
				finalY = -finalY;
			}

			return new Plane(plane.Origin, finalX, finalY);
		}


		// move plane on limit bounding box
		public static Plane plane_on_box(Plane plane, BoundingBox bb, double distance)
		{
			double tol = 0.01;
			double q = 0.1;

			double minX = bb.Min.X, minY = bb.Min.Y, minZ = bb.Min.Z;
			double maxX = bb.Max.X, maxY = bb.Max.Y, maxZ = bb.Max.Z;

			double ox = plane.OriginX, oy = plane.OriginY, oz = plane.OriginZ;
			double nx = plane.Normal.X, ny = plane.Normal.Y, nz = plane.Normal.Z;

			// An axis counts as the normal when that component's magnitude is within 0.1 of 1.
			bool normalX = Math.Abs(nx - 1.0) <= q || Math.Abs(nx + 1.0) <= q;
			bool normalY = Math.Abs(ny - 1.0) <= q || Math.Abs(ny + 1.0) <= q;
			bool normalZ = Math.Abs(nz - 1.0) <= q || Math.Abs(nz + 1.0) <= q;

			// The origin must lie inside the box along that axis by more than 0.01.
			bool fitX = ox < maxX - tol && ox > minX + tol;
			bool fitY = oy < maxY - tol && oy > minY + tol;
			bool fitZ = oz < maxZ - tol && oz > minZ + tol;

			// X is checked before Y and Z. The origin moves past the face on its side of the box
			// middle: an X range of 0..10 with origin x 7 and distance 2 gives x 12, and x 3 gives
			// -2.
			if (fitX && normalX)
			{
				double mid = (minX + maxX) * 0.5;
				plane.OriginX = ox > mid ? maxX + distance : minX - distance;
				return plane;
			}

			if (fitY && normalY)
			{
				double mid = (minY + maxY) * 0.5;
				plane.OriginY = oy > mid ? maxY + distance : minY - distance;
				return plane;
			}

			if (fitZ && normalZ)
			{
				double mid = (minZ + maxZ) * 0.5;
				plane.OriginZ = oz > mid ? maxZ + distance : minZ - distance;
				return plane;
			}

			// A plane not lined up with an axis, or with its origin outside, comes back unchanged.
			return plane;

		}



		// simple plane surface
		public static NurbsSurface plane_srf(double x_val = 1, double y_val = 1)
		{
			// Centred on the world origin in XY: 4 by 2 gives corners at plus or minus 2 in X and
			// plus or minus 1 in Y.
			double hx = x_val * 0.5;
			double hy = y_val * 0.5;

			return NurbsSurface.CreateFromCorners
			(
				new Point3d(-hx, -hy, 0),
				new Point3d(-hx, hy, 0),
				new Point3d(hx, hy, 0),
				new Point3d(hx, -hy, 0)
			);
		}


		// oriented plane surface
		public static NurbsSurface plane_srf(Plane pl, double x_val = 1, double y_val = 1)
		{
			double hx = x_val * 0.5;
			double hy = y_val * 0.5;

			double cx = pl.Origin.X, cy = pl.Origin.Y, cz = pl.Origin.Z;
			Vector3d ax = pl.XAxis;
			Vector3d ay = pl.YAxis;

			// Half-size steps along the plane's axes centre the rectangle on the plane origin with
			// x_val along its X axis.
			double ax_x = ax.X * hx, ax_y = ax.Y * hx, ax_z = ax.Z * hx;
			double ay_x = ay.X * hy, ay_y = ay.Y * hy, ay_z = ay.Z * hy;

			return NurbsSurface.CreateFromCorners
			(
				new Point3d(cx - ax_x - ay_x, cy - ax_y - ay_y, cz - ax_z - ay_z),
				new Point3d(cx - ax_x + ay_x, cy - ax_y + ay_y, cz - ax_z + ay_z),
				new Point3d(cx + ax_x + ay_x, cy + ax_y + ay_y, cz + ax_z + ay_z),
				new Point3d(cx + ax_x - ay_x, cy + ax_y - ay_y, cz + ax_z - ay_z)
			);
		}








		// split brep faces by curves with some direction
		public static void separate_brepfaces(Brep brep, Curve[] crvs, Vector3d direction, out Brep brep_in, out Brep brep_out, out Point3d[] intersection_pts)
		{
			int crvslen = crvs.Length;
			int obrepfacelen = brep.Faces.Count;

			// Only a direction near +Z, by the default one-way IsCloseVec test, moves curves and
			// brep into world XY; the move is undone at the end, so the caller's objects return to
			// where they were.
			bool xyPlane = IsCloseVec(direction, Vector3d.ZAxis);
			Transform from_world_xy = Transform.Identity;

			if (xyPlane)
			{
				Plane crvsPlane = curves_plane(crvs);
				Transform to_world_xy = Transform.PlaneToPlane(crvsPlane, Plane.WorldXY);
				from_world_xy = Transform.PlaneToPlane(Plane.WorldXY, crvsPlane);

				TransformGeos(crvs, to_world_xy);
				brep.Transform(to_world_xy);
			}

			double ptdist = 1;

			var curveptslens = new int[crvslen];
			int total_curvepts_len = 0;

			var seglens = new double[crvslen];

			for (int i = 0; i < crvslen; i++)
			{
				double crvlength = crvs[i].GetLength();
				// Samples are about one unit apart; curves shorter than 4 use a fifth of their
				// length, and at least five samples are taken. Length 12.3 gives 13 samples 0.946
				// apart; length 3 gives 5 samples 0.6 apart.
				double usedseglen = (crvlength < ptdist * 4) ? crvlength / 5 : ptdist;
				int segcount = (int)Math.Ceiling(crvlength / usedseglen);
				if (segcount < 5) segcount = 5;

				curveptslens[i] = segcount;
				total_curvepts_len += segcount;

				seglens[i] = crvlength / (double)segcount;
			}


			double dx = direction.X;
			double dy = direction.Y;
			double dz = direction.Z;

			var curveptsorigins = new Point3d[total_curvepts_len];
			int curveptsoriginslen = 0;
			for (int i = 0; i < crvslen; i++)
			{
				Curve crv = crvs[i];
				int ptcount = curveptslens[i];
				var seglen = seglens[i];
				for (int j = 0; j < ptcount; j++)
				{
					// Samples run from length 0 up to one step before the end, so the end point
					// itself is not shot.
					var t = seglen * (double)j;

					crv.LengthParameter(t, out var tt);

					Point3d o = crv.PointAt(tt);
					// Ray origins are pulled back by the full direction vector, as in
					// project_point.
					curveptsorigins[curveptsoriginslen] = new Point3d(o.X - dx, o.Y - dy, o.Z - dz);
					curveptsoriginslen++;
				}
			}


			bool[] is_face_hit = new bool[obrepfacelen];

			var hit_pts = new Point3d[curveptsoriginslen];
			GeometryBase[] brepgeos = new GeometryBase[] { brep };

			int hit_count = 0;

			for (int i = 0; i < curveptsoriginslen; i++)
			{
				Ray3d ray = new Ray3d(curveptsorigins[i], direction);

				// Only the first hit counts: its face is marked and its point kept.
				RayShootEvent[] hits = Intersection.RayShoot(brepgeos, ray, 1);

				var cc = hits.Length;

				if (cc == 0) continue;

				RayShootEvent f = hits[0];
				is_face_hit[f.BrepFaceIndex] = true;
				hit_pts[hit_count] = f.Point;
				hit_count++;

			}

			Array.Resize(ref hit_pts, hit_count);

			var brepinarr = new int[obrepfacelen];
			var brepoutarr = new int[obrepfacelen];

			int bIn = 0;
			int bOut = 0;


			// Box of the hit points, grown to take in the point (0, 0, -Min.Z - 10) built from the
			// brep's lowest Z, then lifted by 0.001.
			BoundingBox limitbb = new BoundingBox(hit_pts);

			limitbb.Union(new Point3d(0, 0, -brep.GetBoundingBox(false).Min.Z - 10));

			limitbb.Transform(Transform.Translation(0, 0, 0.001));

			for (int i = 0; i < obrepfacelen; i++)
			{
				if (is_face_hit[i])
				{
					brepinarr[bIn] = i;
					bIn++;
				}
				else
				{
					int[] edgeArr = brep.Faces[i].AdjacentEdges();
					int edgeCount = edgeArr.Length;
					var bb = BoundingBox.Empty;

					for (int j = 0; j < edgeCount; j++)
					{
						bb.Union(brep.Edges[edgeArr[j]].GetBoundingBox(false));
					}

					// A face that was not hit still goes to brep_in when its edges' box overlaps
					// the limit box by the strict boxbox test; touching is not enough.
					if (boxbox(limitbb, bb))
					{
						brepinarr[bIn] = i;
						bIn++;
					}
					else
					{
						brepoutarr[bOut] = i;
						bOut++;
					}

				}
			}

			Array.Resize(ref brepinarr, bIn);
			Array.Resize(ref brepoutarr, bOut);

			if (xyPlane)
			{
				// The brep moves back before the sub-breps are copied, so both results and the hit
				// points sit in the original frame.
				brep.Transform(from_world_xy);
				TransformGeos(crvs, from_world_xy);
				TransformGeos(hit_pts, from_world_xy);
			}

			intersection_pts = hit_pts;
			brep_in = brep.DuplicateSubBrep(brepinarr);
			brep_out = brep.DuplicateSubBrep(brepoutarr);
		}


		// simplest surface creation
		public static Brep edge_srf(Curve top, Curve bottom, Curve[] edge_curves, int section_count, bool loop = false, double tol = 0.001)
		{
			// Fewer than three sections or no edge curves fall back to a straight loft between top
			// and bottom.
			if (section_count < 3 || edge_curves is null) return Brep.CreateFromLoft(new Curve[] { top, bottom }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false)[0];

			// cos(0.1 rad) is about 0.995, so top's unit end tangents snap to an axis within about
			// 5.7 degrees.
			double axTolerance = Math.Cos(0.1);

			Vector3d[] standardAxes = new Vector3d[]
			{
				Vector3d.XAxis, -Vector3d.XAxis,
				Vector3d.YAxis, -Vector3d.YAxis,
				Vector3d.ZAxis, -Vector3d.ZAxis
			};

			Vector3d st = top.TangentAtStart;
			Vector3d et = top.TangentAtEnd;

			for (int i = 0; i < 6; i++)
			{
				if (st * standardAxes[i] > axTolerance)
				{
					st = standardAxes[i];
					break;
				}
			}

			for (int i = 0; i < 6; i++)
			{
				if (et * standardAxes[i] > axTolerance)
				{
					et = standardAxes[i];
					break;
				}
			}

			int edges_count = edge_curves.Length;
			// Inner sections sit at equal steps: section_count 5 gives w 0.25 and sections at
			// 0.25, 0.5 and 0.75.
			double w = 1.0 / (section_count - 1);

			var crv_array = new Curve[section_count];


			// Top becomes section 0 when the first edge curve starts on one of its ends; otherwise
			// bottom does.
			if ((IsClose(edge_curves[0].PointAtStart, top.PointAtStart, 0.001)) ||
			(IsClose(edge_curves[0].PointAtStart, top.PointAtEnd, 0.001)))
			{
				crv_array[0] = top;
				crv_array[section_count - 1] = bottom;
			}
			else
			{
				crv_array[0] = bottom;
				crv_array[section_count - 1] = top;
			}


			// A loop gets one extra slot so the first point can be repeated and the section
			// closes.
			int ptslen = loop ? edges_count + 1 : edges_count;
			var crv_pts = new Point3d[ptslen];

			var edge_params = new double[section_count, edges_count];


			for (int i = 1; i < section_count - 1; i++)
			{
				double step = w * i;
				for (int j = 0; j < edges_count; j++)
				{
					// Inner sections sample each edge at the same fraction of arc length,
					// i / (section_count - 1).
					edge_curves[j].NormalizedLengthParameter(step, out edge_params[i, j], 0.000001);
				}
			}


			for (int i = 1; i < section_count - 1; i++)
			{
				for (int j = 0; j < edges_count; j++)
				{
					crv_pts[j] = edge_curves[j].PointAt(edge_params[i, j]);
				}

				if (loop) crv_pts[edges_count] = crv_pts[0];

				// Each inner section passes through one point per edge, with the snapped top
				// tangents forced at its ends.
				Curve crv = Curve.CreateInterpolatedCurve(crv_pts, 3, CurveKnotStyle.Uniform, st, et);

				if (loop)
				{
					// A closed section that is nearly a circle becomes an exact circle through its
					// first three points; other sections get square_crv.
					if (crv.IsCircle(0.01))
					{
						crv = new ArcCurve(new Circle(crv_pts[0], crv_pts[1], crv_pts[2]));
					}
					else
					{
						crv = square_crv(crv);
					}
				}
				else
				{
					crv = square_crv(crv);
				}

				crv_array[i] = crv;
			}

			// A closed top drops the last edge curve. Array.Resize gives the parameter a new
			// array, so the caller's array keeps its length.
			if (top.IsClosed) Array.Resize(ref edge_curves, edge_curves.Length - 1);

			NurbsSurface nrb = NurbsSurface.CreateNetworkSurface(crv_array, 3, 3, edge_curves, 3, 3, tol, tol, tol, out int err);

			// If the full network fails, only top and bottom are tried with the same edges.
			if (nrb is null)
			{
				nrb = NurbsSurface.CreateNetworkSurface(new Curve[] { top, bottom }, 3, 3, edge_curves, 3, 3, tol, tol, tol, out err);
			}

			return nrb.ToBrep();
		}








		//
		//
		// SURFACE GENERATION OR EXPANSION
		// + HELPER FUNCTIONS
		//
		//


		// optimized for points
		// remove duplicates
		public static Point3d[] unique_points(Point3d[] pts)
		{
			int count = pts.Length;
			Point3d[] unique = new Point3d[count];
			int uniqueCount = 0;

			// A table twice the input size never fills, so probing always finds a free slot or a
			// match.
			int tableSize = count * 2;
			int[] table = new int[tableSize];
			for (int i = 0; i < tableSize; i++) table[i] = -1;


			for (int i = 0; i < count; i++)
			{
				Point3d pt = pts[i];

				// Coordinates are rounded onto a 0.0001 grid and compared exactly there: 1.00002
				// and 1.00004 both map to 10000 and merge, while 1.00004 and 1.00006 land in
				// different cells and stay apart.
				int xi = (int)Math.Round(pt.X * 10000.0);
				int yi = (int)Math.Round(pt.Y * 10000.0);
				int zi = (int)Math.Round(pt.Z * 10000.0);

				// The mask clears the sign bit before the modulo, so the slot is non-negative.
				int hash = ((xi * 73856093 ^ yi * 19349663 ^ zi * 83492791) & 0x7FFFFFFF) % tableSize;

				while (true)
				{
					int idx = table[hash];
					if (idx == -1)
					{
						// The first point seen in a cell is kept, and output follows input order.
						table[hash] = i;
						unique[uniqueCount++] = pt;
						break;
					}
					else
					{
						Point3d oPt = pts[idx];
						int ox = (int)Math.Round(oPt.X * 10000.0);
						int oy = (int)Math.Round(oPt.Y * 10000.0);
						int oz = (int)Math.Round(oPt.Z * 10000.0);

						if (ox == xi && oy == yi && oz == zi) break;
						// Linear probing: a different point in the slot moves the search to the
						// next one, wrapping at the end.
						hash = (hash + 1) % tableSize;
					}
				}
			}

			// Only the filled part is copied; empty input gives an empty array.
			return unique.AsSpan(0, uniqueCount).ToArray();
		}


		// remove nulls
		public static T[] remove_nulls<T>(T[] source) where T : class
		{
			int len = source.Length;

			// Empty input, or input without nulls, returns the same array rather than a copy;
			// otherwise a new array keeps the non-null items in order.
			if (len == 0) return source;

			int nonNullCount = 0;

			for (int i = 0; i < len; i++)
				if (source[i] is not null) nonNullCount++;

			if (nonNullCount == len) return source;

			T[] arr = new T[nonNullCount];
			int index = 0;

			for (int i = 0; i < len; i++)
			{
				T item = source[i];

				if (item is not null) arr[index++] = item;
			}

			return arr;
		}

		// remove nulls list sensitive to order
		public static void remove_nulls<T>(List<T> source) where T : class
		{
			if (source == null) return;

			// Walking backward keeps the indexes still to be visited valid as items are removed.
			for (int i = source.Count - 1; i >= 0; i--)
			{
				if (source[i] == null) source.RemoveAt(i);
			}
		}



		// inline swap implementation
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		// inline reverse
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Reverse<T>(T[] arr, int i, int j)
		{
			// i and j are both inclusive: Reverse(arr, 1, 3) swaps slots 1 and 3 and leaves 2.
			for (; i < j; i++, j--)
			{
				T temp = arr[i];
				arr[i] = arr[j];
				arr[j] = temp;
			}
		}

		// inline array shift
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void CircularShift<T>(T[] arr, int shift)
		{
			int len = arr.Length;
			if (len > 1)
			{
				// Shift is taken modulo the length, with negatives wrapped: -1 on length 5 becomes
				// 4.
				shift %= len;
				if (shift < 0) shift += len;

				if (shift != 0)
				{
					// Three reversals rotate left by shift: 0 1 2 3 4 with shift 2 becomes 1 0 4 3
					// 2, then 2 3 4 0 1.
					Reverse(arr, 0, shift - 1);
					Reverse(arr, shift, len - 1);
					Reverse(arr, 0, len - 1);
				}
			}
		}



		// transform by array
		public static void TransformGeos<T>(T[] geos, Transform transform)
			where T : GeometryBase
		{
			int len = geos.Length;

			// Geometry is transformed in place; nothing is copied.
			for (int i = 0; i < len; i++) geos[i].Transform(transform);
		}

		// transform by list
		public static void TransformGeos<T>(List<T> geos, Transform transform)
			where T : GeometryBase
		{
			int len = geos.Count;

			for (int i = 0; i < len; i++) geos[i].Transform(transform);
		}


		public static void TransformGeos(Point3d[] pts, Transform transform)
		{
			int len = pts.Length;

			// Transform on an array element works on the stored struct, so the caller's points
			// change, which a copied local would not.
			for (int i = 0; i < len; i++) pts[i].Transform(transform);
		}


		//
		// SAUSAGE HELPERS
		//


		// rotation about the origin taking the X axis onto vec's direction (inverse: back onto X)
		public static Transform x_vec_aligned_xform(Vector3d vec, bool inverse = false)
		{
			if (vec.IsZero) return Transform.Identity;

			// A vector along -X has no cross product with X, so it turns about Z and stays in the
			// XY plane.
			Vector3d axis = Vector3d.CrossProduct(Vector3d.XAxis, vec);
			if (!axis.Unitize()) axis = Vector3d.ZAxis;

			// VectorAngle gives 0 to pi, and turning by it about X cross vec brings X onto vec;
			// inverse turns by the negative angle, taking vec's direction back onto X. For vec
			// along +Y the axis is +Z and the angle pi/2.
			double angle = Vector3d.VectorAngle(Vector3d.XAxis, vec);
			return Transform.Rotation(inverse ? -angle : angle, axis, Point3d.Origin);
		}


		// circle around the origin, starting at (0, -radius) and running clockwise like square()
		public static Curve create_circle(double radius)
		{
			// X axis -Y and Y axis -X give the plane a -Z normal, so the circle starts at (0,
			// -radius, 0).
			return new ArcCurve(new Circle(new Plane(Point3d.Origin, -Vector3d.YAxis, -Vector3d.XAxis), radius));
		}


		// curves grouped by the region of Curve.CreateBooleanUnion(curves) that holds them, in the
		// union's order (a hole's outline gets an empty group)
		public static List<Curve>[] nested_list(IEnumerable<Curve> curves)
		{
			Curve[] crvs = curves.ToArray();
			// Regions come from a planar boolean union of the inputs; each gets a plane, a
			// 64-per-span outline in that plane and its box diagonal as size.
			Curve[] regions = Curve.CreateBooleanUnion(crvs);
			int len = regions.Length;

			List<Curve>[] groups = new List<Curve>[len];
			Plane[] planes = new Plane[len];
			Point3d[][] outlines = new Point3d[len][];
			double[] sizes = new double[len];

			for (int j = 0; j < len; j++)
			{
				groups[j] = new List<Curve>();
				// A region that is not planar is measured in world XY.
				if (!regions[j].TryGetPlane(out planes[j])) planes[j] = Plane.WorldXY;
				outlines[j] = plane_points(regions[j], planes[j], 64);
				sizes[j] = regions[j].GetBoundingBox(true).Diagonal.Length;
			}

			for (int i = 0; i < crvs.Length; i++)
			{
				// A curve joins the region that holds most of its points, the smaller one on a tie
				// (an island inside a hole); a hole's outline only touches the curves around it.
				int best = -1, best_count = 0;
				for (int j = 0; j < len; j++)
				{
					Point3d[] pts = plane_points(crvs[i], planes[j], 16);
					// Points within 0.1% of the region's size from its outline count as inside.
					int count = pts.Count(p => inside_outline(outlines[j], p, sizes[j] * 0.001));
					if (count > best_count || (count == best_count && count > 0 && sizes[j] < sizes[best])) { best = j; best_count = count; }
				}
				// A curve with no sample inside any region is left out of every group.
				if (best >= 0) groups[best].Add(crvs[i]);
			}

			return groups;
		}


		// points along each span of a curve, in the coordinates of a plane (z dropped)
		static Point3d[] plane_points(Curve crv, Plane pln, int per_span)
		{
			int spans = crv.SpanCount;
			// Each span is sampled per_span + 1 times, and the last sample of a span shares its
			// slot with the next span's first, which overwrites it, so 2 spans at 16 fill exactly
			// 33 points.
			Point3d[] pts = new Point3d[spans * per_span + 1];

			for (int s = 0; s < spans; s++)
				for (int k = 0; k <= per_span; k++)
				{
					// Samples fall at even parameter steps within each span and are mapped into
					// plane coordinates, with z then set to 0.
					pln.RemapToPlaneSpace(crv.PointAt(crv.SpanDomain(s).ParameterAt((double)k / per_span)), out Point3d p);
					pts[s * per_span + k] = new Point3d(p.X, p.Y, 0);
				}

			return pts;
		}


		// point inside a closed outline (crossing count), or within tol of it
		static bool inside_outline(Point3d[] outline, Point3d pt, double tol)
		{
			bool inside = false;

			// The outline is read as segments between consecutive points, so it must repeat its
			// first point at the end to close; plane_points does this for a closed curve.
			for (int i = 0; i + 1 < outline.Length; i++)
			{
				Point3d a = outline[i], b = outline[i + 1];
				// A segment within tol of pt settles it as inside at once.
				if (new Line(a, b).DistanceTo(pt, true) <= tol) return true;
				// Even-odd rule: a segment that straddles pt's Y and crosses the horizontal line
				// right of pt toggles the state. A point inside a square crosses one side and ends
				// inside; one outside crosses none or two.
				if ((a.Y > pt.Y) != (b.Y > pt.Y) && pt.X < a.X + (pt.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
			}

			return inside;
		}


		// for each item, its indices 0 to item - 1 when the item passes the comparison with value
		// ('>', '<', '=' or '!' for not equal): [0] holds them for the passing items, [1] for the others
		public static List<int>[][] get_values(int[] items, int value, char comparison)
		{
			int len = items.Length;
			// Two parallel arrays of lists, one slot per item; each item's list lands in [0] or
			// [1] and the other slot gets an empty list.
			List<int>[][] res = { new List<int>[len], new List<int>[len] };

			for (int i = 0; i < len; i++)
			{
				bool pass;
				switch (comparison)
				{
					case '>': pass = items[i] > value; break;
					case '<': pass = items[i] < value; break;
					case '=': pass = items[i] == value; break;
					case '!': pass = items[i] != value; break;
					default: throw new ArgumentException("comparison must be '>', '<', '=' or '!'", nameof(comparison));
				}

				// Items of zero or less give an empty list. Items 3, 0, 2 with value 1 and '>'
				// give [0] = {0,1,2}, {}, {0,1} and [1] = {}, {}, {}.
				List<int> indices = Enumerable.Range(0, Math.Max(0, items[i])).ToList();
				res[0][i] = pass ? indices : new List<int>();
				res[1][i] = pass ? new List<int>() : indices;
			}

			return res;
		}


		// indices of values by closeness to value: slot k holds the indices at the k-th smallest
		// distance, so [0][0] is the nearest
		public static List<int>[] get_values(double[] values, double value)
		{
			// Grouping uses the exact absolute difference, so only equal distances share a slot:
			// values 5, 1, 3 around 2 give distances 3, 1, 1 and slots {1, 2} then {0}.
			return Enumerable.Range(0, values.Length)
				.GroupBy(i => Math.Abs(values[i] - value))
				.OrderBy(g => g.Key)
				.Select(g => g.ToList())
				.ToArray();
		}


		// curves ordered by how far they stray from target (the largest distance of points taken
		// every step of their domain), nearest first; deviations within tol of each other count as
		// equal and keep their order
		public static Curve[] deviate_curves(Curve[] curves, Curve target, out double[] deviations, double tol = 0.001, double step = 0.1)
		{
			int len = curves.Length;
			// step 0.1 gives 10 intervals and 11 samples per curve at even domain fractions, ends
			// included; the count never drops below 1.
			int count = Math.Max(1, (int)Math.Round(1 / step));
			double[] dev = new double[len];

			for (int i = 0; i < len; i++)
			{
				for (int k = 0; k <= count; k++)
				{
					Point3d pt = curves[i].PointAt(curves[i].Domain.ParameterAt((double)k / count));
					target.ClosestPoint(pt, out double t);
					// Deviation is the largest distance from a sample to its closest point on
					// target.
					dev[i] = Math.Max(dev[i], pt.DistanceTo(target.PointAt(t)));
				}
			}

			// Deviations are rounded to multiples of tol before sorting, and OrderBy is stable, so
			// curves in one bucket keep input order: with tol 0.001, 0.0098 and 0.0102 both round
			// to 10 and tie, while 0.0106 rounds to 11.
			int[] order = Enumerable.Range(0, len).OrderBy(i => Math.Round(dev[i] / tol)).ToArray();
			// deviations follows the same sorted order as the returned curves.
			deviations = order.Select(i => dev[i]).ToArray();
			return order.Select(i => curves[i]).ToArray();
		}
	}
}


namespace ID_Tools
{
	// hatch pattern that Adobe Illustrator takes as a solid fill: pattern 0, Rhino's Solid
	public static class IllustratorSolid
	{
		public const int PlotHatchPattern = 0;
	}
}
