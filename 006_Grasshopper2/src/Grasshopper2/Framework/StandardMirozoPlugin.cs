using Grasshopper2.UI.Icon;
using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Provides a standard base class from which Rhino core Grasshopper plugins
  /// may be derived. This inherits from <see cref="Plugin"/> and adds in some of
  /// the shared metadata characteristics by default.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public class StandardMirozoPlugin : Plugin
  {
    /// <summary>
    /// Initialises a new <see cref="StandardMirozoPlugin"/> instance.
    /// </summary>
    /// <param name="id">Identifier for the <see cref="Plugin"/>.</param>
    /// <param name="nomen">Metadata information for the <see cref="Plugin"/>.</param>
    /// <param name="icon">Optional icon.</param>
    public StandardMirozoPlugin(Guid id, UI.Nomen nomen, IIcon icon)
      : base(id, nomen, new Version(2, 0, 0, 0))
    {
      // Icon is fixed at construction and cannot be replaced later, since the override is sealed
      // and get-only.
      Icon = icon;
    }

    /// <summary>
    /// Gets the icon supplied when the plugin was constructed.
    /// </summary>
    public sealed override IIcon Icon
    {
      get;
    }

    /// <summary>Name of the plugin's author or creator.</summary>
    public sealed override string Author => "Example Design Associates";

    /// <summary>Indicates the copyright holder or owner of the plugin.</summary>
    public sealed override string Copyright => $"Copyright © 2010-{DateTime.UtcNow.Year} Example Design Associates";

    /// <summary>URL for the main website or homepage of the plugin or its maker.</summary>
    public sealed override string Website => "http://www.vendor.example/";

    /// <summary>URL or email for feedback, bug reports, or support.</summary>
    public sealed override string Contact => "http://forum.vendor.example/";

    /// <summary>
    /// Descriptive name of the software license or usage restriction, or the empty string.
    /// </summary>
    public sealed override string LicenceDescription
    {
      get
      {
        // LicenseExpires true means a time-limited licence; false is reported as perpetual.
        string expiring = Rhino.RhinoApp.LicenseExpires ? "Expiring" : "Perpetual";
        string validated = Rhino.RhinoApp.IsLicenseValidated ? "validated" : "non-validated";
        // User name and organisation are inserted as returned by Rhino, with no fallback if either
        // is empty.
        string user = Rhino.RhinoApp.LicenseUserName;
        string org = Rhino.RhinoApp.LicenseUserOrganization;
        // The year and the licence fields are read on every get, so the text can change between
        // calls within one session.
        return $"{expiring}, {validated} licence assigned to {user} on behalf of {org}.";
      }
    }

    /// <summary>URL for the software's formal licence, or the empty string.</summary>
    public sealed override string LicenceAgreement => "https://www.vendor.example/8/eula";

    /// <summary>
    /// Folder in which the plugin's documentation (<i>.ghdoc2</i>) files are stored.
    /// </summary>
    public override string DocumentationFolder => null;
  }
}
