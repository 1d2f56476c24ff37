/*
 * Declares a three-value enum of package sites, with no other logic.
 */
#pragma warning disable 0169, 0649

using System.IO.Compression;
using Rhino;

namespace RhinoCodePlatform.Projects.Plugin;

enum PackageSite {
    /// <summary>
    /// Values take the default underlying ints 0, 1 and 2, in this order.
    /// </summary>
    root,
    libs,
    shared
}
