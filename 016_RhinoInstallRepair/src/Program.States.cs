/*
 * Declares two status enums; in each, Ok is first, so it is the default value.
 */
using System.IO.Compression;
using System.Security;

namespace RhinoInstallRepair
{
    internal enum SourceListState { Ok, NoPackageName, NoSourceList }
    internal enum MsiPackageState { Ok, PathNotRecorded, Missing, Unreadable, WrongProduct, Unknown }
}
