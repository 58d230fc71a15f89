// Stand-in for the members of RhinoCommon's Surface and NurbsSurface that Rhino3dm lacks.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

public static class SurfaceStandIn
{
    extension(Surface surface)
    {
        public bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotImplementedException();
        public Surface Extend(IsoStatus edge, double extensionLength, bool smooth) => throw new NotImplementedException();
    }

    extension(NurbsSurface)
    {
        public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4) => throw new NotImplementedException();
        public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> uCurves, int uContinuityStart, int uContinuityEnd, IEnumerable<Curve> vCurves, int vContinuityStart, int vContinuityEnd, double edgeTolerance, double interiorTolerance, double angleTolerance, out int error) => throw new NotImplementedException();
    }
}
