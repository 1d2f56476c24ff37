using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyRuiFileReference
    {
        /// <summary>Identifier of the UI file</summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Where the referenced file comes from; unset, it is the enum's default.
        /// </summary>
        public LegacySource Source { get; set; }


        ///<summary>Windows file path</summary>
        ///<remarks>There are several environment variables that can be used in the file path, like %RHINO_DATAPATH%, %RHINO_SYSTEM_FILE_PATH% and %RHINO_USER_FILE_PATH%.</remarks>
        public String Path { get; set; } = String.Empty;
    }
}
