/*
 * Wraps a message serial number and asks native code for the license runtime mode tied to it,
 * returning InvalidMode for any value outside the accepted range.
 */
using System.ComponentModel;

namespace Toolbars.RhinoExpired
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal class MRhRhinoExpiredMessage
  {
    private readonly int m_message_serial_number;

    public MRhRhinoExpiredMessage(int messageSerialNumber)
    {
      m_message_serial_number = messageSerialNumber;
    }

    public UnsafeNativeMethods.LicenseManagerRuntimeModeConsts RuntimeMode
    {
      get
      {
        var mode = UnsafeNativeMethods.CRhRhinoExpiredMessage_ModeFromSerialNumber(m_message_serial_number);
        // Only raw values 0 through 4 are cast to the enum, so -1 or 5 returns InvalidMode.
        if (mode >= 0 && mode <= 4)
        {
          return ((UnsafeNativeMethods.LicenseManagerRuntimeModeConsts)mode);
        }
        return UnsafeNativeMethods.LicenseManagerRuntimeModeConsts.InvalidMode;
      }
    }
  }
}
