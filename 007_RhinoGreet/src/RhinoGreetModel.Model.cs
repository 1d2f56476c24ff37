/*
 * Declares the state shared by the parts of RhinoGreetModel. It holds readiness flags written from
 * Rhino events and read on the event loop, and nullable caches for product and license values that
 * the Refresh methods set back to null. It also declares the native entry points for the update
 * check, the system report and the distance display mode.
 */
using System;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;

using Eto.Forms;

using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;

using RhinoGreet.Layers;
using RhinoGreet.Models;

using static RhinoGreet.Models.LinkData;
using static RhinoGreet.Models.SplashSettings;

namespace RhinoGreet
{
  internal partial class RhinoGreetModel
  {
    protected string m_pendingPreferred;        // template chosen as preferred, until the application settings report it back
    /// <summary>
    /// Volatile because these flags are set from Rhino events and read from the event loop.
    /// m_warmedUp limits BeginAsync's warm-up refresh to the first call.
    /// </summary>
    protected volatile bool m_warmedUp;
    protected volatile bool m_templatesSettled;
    protected volatile bool m_startupReady;
    /// <summary>
    /// Stays 0 until TryOpenStartupDocument's Interlocked.Exchange stores 1, after which no other
    /// startup open goes through.
    /// </summary>
    protected int m_openedStartupDoc;

    protected Eto.Forms.Application m_app;
    protected PersistentSettings m_settings;

    protected string m_accountText;
    protected string m_prodBuildText;
    protected string m_prodVersionText;
    protected string m_prodKindText;
    protected string m_prodSerialText;

    protected ProductLicense? m_lic;
    protected string m_licText;
    protected string m_licExpireText;
    protected ExpireWarning? m_licExpireWarn;
    protected float? m_licExpireProg;

    /// <summary>
    /// Nullable caches: null means not yet queried, and RefreshLicenseInfo sets the login and
    /// licensing ones back to null.
    /// </summary>
    protected bool? m_hasUpdate;
    protected bool? m_isLoggedIntoAccount;
    protected bool? m_isLicensedByCloudZ;
    protected bool? m_isLicensedByLanZ;
    protected string m_cloudZooTeam;
    protected string m_lanZooServer;

    protected Eto.Drawing.Image m_artwork;
    protected Uri m_artLink;

    /// <summary>
    /// IsUpdateAvailable passes zero for every string pointer, so only the bool is filled.
    /// </summary>
    [DllImport("rhcommon_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern void RHC_CRhCheckForUpdatesInfo(
      [MarshalAs(UnmanagedType.U1)] ref bool newBuildAvailable,
      IntPtr newBuildInfoString,
      IntPtr newBuildInfoUrl,
      IntPtr newBuildDownloadUrl,
      IntPtr newBuildDate,
      IntPtr newBuildInfoUrlSmallPage,
      IntPtr newBuildButtonCaption);

    [DllImport("rhcommon_c", EntryPoint = "CRhinoApp_GetSystemInformation", CallingConvention = CallingConvention.Cdecl)]
    private static extern void RHC_CRhinoApp_GetSystemInformation(IntPtr pStringHolder);

    /// <summary>
    /// Called after a template opens, with the document's runtime serial number. usePageUnits is
    /// false, so the setting applies to model units.
    /// </summary>
    [DllImport("rhcommon_c", EntryPoint = "CRhinoDocProperties_SetDistanceDisplayMode", CallingConvention = CallingConvention.Cdecl)]
    private static extern void RHC_CRhinoDocProperties_SetDistanceDisplayMode(
      uint docSerialNumber,
      int distanceDisplayMode,
      [MarshalAs(UnmanagedType.U1)] bool usePageUnits);
  }
}
