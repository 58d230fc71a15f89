// Stand-in for the members of RhinoCommon's Brep, BrepFace and BrepEdge that Rhino3dm lacks.
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

public static class BrepStandIn
{
    extension(Brep)
    {
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) => throw new NotImplementedException();
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) => throw new NotImplementedException();
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => throw new NotImplementedException();
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance, double angleTolerance) => throw new NotImplementedException();
    }

    extension(Brep brep)
    {
        public Brep CapPlanarHoles(double tolerance) => throw new NotImplementedException();
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal) => throw new NotImplementedException();
        public double GetArea(double relativeTolerance, double absoluteTolerance) => throw new NotImplementedException();
        public double GetVolume(double relativeTolerance, double absoluteTolerance) => throw new NotImplementedException();
        public bool MergeCoplanarFaces(double tolerance) => throw new NotImplementedException();
        public Brep[] Split(IEnumerable<Curve> splitters, double intersectionTolerance) => throw new NotImplementedException();
        public Brep[] Split(Brep cutter, double intersectionTolerance) => throw new NotImplementedException();
    }

    extension(BrepEdge edge)
    {
        public bool IsSmoothManifoldEdge(double angleToleranceRadians) => throw new NotImplementedException();
    }

    extension(BrepEdgeList edges)
    {
        public int MergeAllEdges(double angleTolerance) => throw new NotImplementedException();
    }

    extension(BrepFace face)
    {
        public bool ShrinkSurfaceToEdge() => throw new NotImplementedException();
    }
}
