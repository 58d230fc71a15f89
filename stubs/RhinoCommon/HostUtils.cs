// Stand-in for Rhino's host information (Rhino.Runtime.HostUtils), answered from the running OS.
using System;
using System.IO;

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnOSX =>
            Environment.OSVersion.Platform == PlatformID.MacOSX || Directory.Exists("/System/Library/CoreServices");
    }
}
