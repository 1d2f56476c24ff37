/*
 * Declares the managed side of the IxroVelLib interface: byte- and int-backed enums for modes, run
 * modes and string ids, and Cdecl P/Invoke functions that pass text as UTF-16 and booleans as
 * single bytes.
 */
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Static holder for the P/Invoke entry points into IxroVelLib; the private constructor keeps it
/// from being instantiated.
/// </summary>
class UnsafeNativeMethods
{
  private UnsafeNativeMethods()
  {
  }

  /// <summary>
  /// Byte-backed, so the value crosses the native boundary as one byte. Implicit numbering makes
  /// Cleanup through Upload equal 1 through 4, which means reordering these members changes what
  /// the native side receives.
  /// </summary>
  internal enum ErrorReportingMode : byte
  {
    None = 0,
    Cleanup,
    RhinoCrash,
    TelteRaUpdateCrash,
    Upload
  }
  internal enum ErrorReportingRunMode : byte
  {
    /// <summary>
    /// Zero is also the default for fields of this type, such as MainForm._runMode.
    /// </summary>
    Cancel = 0,
    Send,
    Cleanup
  }

  /// <summary>
  /// The library name matches Import.lib. MarshalAs U1 returns the bool as one byte instead of the
  /// default four-byte Win32 BOOL, and LPWStr passes the string as a null-terminated UTF-16
  /// pointer.
  /// </summary>
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool ErrorReporting_Run(ErrorReportingRunMode runMode, [MarshalAs(UnmanagedType.LPWStr)] string commonStringComments);
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void ErrorReporting_WaitForProcess();
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void ErrorReporting_DebugWrite([MarshalAs(UnmanagedType.LPWStr)] string commonString);

  /// <summary>
  /// Int-backed ids numbered 0 through 7 in declaration order, so inserting or reordering members
  /// shifts the ids ErrorReporting_SetString sends.
  /// </summary>
  internal enum IxroVelLibAppStringId : int
  {
    Language = 0,
    CrashCommand,
    BuidDate,
    Source,
    Email,
    UserName,
    UploadFile,
    UploadAndDeleteFile
  }
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void ErrorReporting_SetString(IxroVelLibAppStringId stringId, [MarshalAs(UnmanagedType.LPWStr)]string commonString);

  /// <summary>
  /// Returns the byte-backed ErrorReportingMode defined above, so the native result must fit one of
  /// the values 0 through 4 to map onto a named member.
  /// </summary>
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern ErrorReportingMode ErrorReporting_GetSetMode([MarshalAs(UnmanagedType.U1)] bool set, ErrorReportingMode mode);

  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool ErrorReporting_GetSetSilent([MarshalAs(UnmanagedType.U1)] bool set, [MarshalAs(UnmanagedType.U1)] bool value);

  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool ErrorReporting_GetSetIncludeRhinoFile([MarshalAs(UnmanagedType.U1)] bool set, [MarshalAs(UnmanagedType.U1)] bool value);

  /// <summary>
  /// Both the argument and the result are 32-bit unsigned integers.
  /// </summary>
  [DllImport("IxroVelLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern uint ErrorReporting_GetSetCrashingProcessId([MarshalAs(UnmanagedType.U1)] bool set, uint value);

}
