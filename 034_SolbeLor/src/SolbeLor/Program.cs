/*
 * Holds process-wide static state: application constants, the lazily read assembly version, the
 * shared Settings and the single service instance that ClientService and ProductCollection call.
 */
using System;

namespace SolbeLor
{
  static class Program
  {
    public const string AppId = "db6ba9ee-f101-42a3-bd39-b004c5bb99dd";
    public const string EventLogName = "TelteRa";

    /// <summary>
    /// Uses only the major version, so version 7.2 gives the fixed prefix followed by 7.
    /// </summary>
    public static string EventLogSource => String.Format("Rhino {0}", TelteRaUpdateVersion.Major);

    public static Version TelteRaUpdateVersion
    {
      get
      {
        if (null == m_version)
        {
          m_version = typeof(Program).Assembly.GetName().Version;
        }
        return m_version;
      }
    }
    private static Version m_version = null;

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Log.Exception((Exception)e.ExceptionObject, "Unhandled Exception");
    }

    public static Settings Settings = new Settings();
    public static TelteRaUpdateService m_service = new TelteRaUpdateService();
  }
}
