/*
 * Hidden command that reads the OpenVDB version string from the native library and prints it on
 * the command line.
 */
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVdbVersion : Command
    {
        public override string EnglishName => "TestVdbVersion";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var ptr_vdb_version = UnsafeNativeMethods.VDB_Version();
            // The native call returns a pointer to an ANSI C string, which is copied into a
            // managed string here.
            var vdb_version = Marshal.PtrToStringAnsi(ptr_vdb_version);

            RhinoApp.WriteLine("OpenVDB {0}", vdb_version);
            return Result.Success;
        }
    }
}
