using System.IO;
using Microsoft.Win32;

namespace RhinoInstallRepair
{
    internal sealed class MsiPackageStatus
    {
        public MsiPackageState State;
        public string Path;
        public string ProductCode;
        public string Detail;
        /// <summary>
        /// -1 means the size was never read, and callers skip the byte count.
        /// </summary>
        public long Length = -1;

        /// <summary>True when the copy on disk is good or could not be verified.</summary>
        public bool IsUsable { get { return State == MsiPackageState.Ok || State == MsiPackageState.Unknown; } }

        /// <summary>True when a copy is present but unusable - the "orphaned/broken msi" cases.</summary>
        public bool IsBroken { get { return State == MsiPackageState.Unreadable || State == MsiPackageState.WrongProduct; } }

        public string Label
        {
            get
            {
                switch (State)
                {
                    case MsiPackageState.Ok: return "ok";
                    case MsiPackageState.PathNotRecorded: return "not registered";
                    case MsiPackageState.Missing: return "MISSING";
                    case MsiPackageState.Unreadable: return "CORRUPT";
                    case MsiPackageState.WrongProduct: return "WRONG PRODUCT";
                    default: return "unverified";
                }
            }
        }
    }
}
