// Stand-in for UnityEngine.Resources: assets by path from a registry that the start program and tests fill.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static void Clear() { s_assets.Clear(); }
    }
}
