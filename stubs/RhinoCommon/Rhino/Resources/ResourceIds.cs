// Stand-in for the host SDK: Rhino.Resources.ResourceIds, the names of the host's image resources.
namespace Rhino.Resources
{
  public static class ResourceIds
  {
    public const string BlockSetModelBasePointSvg = nameof(BlockSetModelBasePointSvg);
    public const string Greet_LicenseExpiredPng = nameof(Greet_LicenseExpiredPng);
    public const string Greet_LicenseHeartPng = nameof(Greet_LicenseHeartPng);
    public const string Greet_LicenseKeyPng = nameof(Greet_LicenseKeyPng);
    public const string Greet_LicenseValidPng = nameof(Greet_LicenseValidPng);
    public const string Greet_RhinoDocPng = nameof(Greet_RhinoDocPng);
    public const string Greet_RhinoHeadPng = nameof(Greet_RhinoHeadPng);
    public const string PointSvg = nameof(PointSvg);
    public const string RhinoLogoTypeSvg = nameof(RhinoLogoTypeSvg);
    public const string Svg_AlerterSvg = nameof(Svg_AlerterSvg);
    public const string Svg_ArcSmallSvg = nameof(Svg_ArcSmallSvg);
    public const string Svg_BlockManagerAddObjectsToBlockSvg = nameof(Svg_BlockManagerAddObjectsToBlockSvg);
    public const string Svg_BlockManagerEmbeddedandLinkedBlockSvg = nameof(Svg_BlockManagerEmbeddedandLinkedBlockSvg);
    public const string Svg_BlockManagerEmbeddedBlockSvg = nameof(Svg_BlockManagerEmbeddedBlockSvg);
    public const string Svg_BlockManagerLinkedBlockSvg = nameof(Svg_BlockManagerLinkedBlockSvg);
    public const string Svg_BlockManagerRemoveObjectsSvg = nameof(Svg_BlockManagerRemoveObjectsSvg);
    public const string Svg_ConstraintsAddNewSvg = nameof(Svg_ConstraintsAddNewSvg);
    public const string Svg_ConstraintsDisableIconsInViewSvg = nameof(Svg_ConstraintsDisableIconsInViewSvg);
    public const string Svg_ConstraintsEnableIconsInViewSvg = nameof(Svg_ConstraintsEnableIconsInViewSvg);
    public const string Svg_ConstraintsSketchAddObjectSvg = nameof(Svg_ConstraintsSketchAddObjectSvg);
    public const string Svg_CurveSmallSvg = nameof(Svg_CurveSmallSvg);
    public const string Svg_LinesMainCurveDrawingPolylineSmallSvg = nameof(Svg_LinesMainCurveDrawingPolylineSmallSvg);
    public const string Svg_LinesSmallSvg = nameof(Svg_LinesSmallSvg);
    public const string Svg_namedItemDeleteGraySvg = nameof(Svg_namedItemDeleteGraySvg);
    public const string Svg_namedItemDeleteHotSvg = nameof(Svg_namedItemDeleteHotSvg);
    public const string Svg_namedItemDownGraySvg = nameof(Svg_namedItemDownGraySvg);
    public const string Svg_namedItemDownHotSvg = nameof(Svg_namedItemDownHotSvg);
    public const string Svg_namedItemHelpSvg = nameof(Svg_namedItemHelpSvg);
    public const string Svg_namedItemUpGraySvg = nameof(Svg_namedItemUpGraySvg);
    public const string Svg_namedItemUpHotSvg = nameof(Svg_namedItemUpHotSvg);
    public const string Svg_ObjectManagerLayerHiddenSvg = nameof(Svg_ObjectManagerLayerHiddenSvg);
    public const string Svg_ObjectManagerLayerLockedSvg = nameof(Svg_ObjectManagerLayerLockedSvg);
    public const string Svg_ObjectManagerLayerUnlockedSvg = nameof(Svg_ObjectManagerLayerUnlockedSvg);
    public const string Svg_PanelsHamburgerSvg = nameof(Svg_PanelsHamburgerSvg);
    public const string Svg_renderStopSvg = nameof(Svg_renderStopSvg);
    public const string Svg_SketchConstraintsSvg = nameof(Svg_SketchConstraintsSvg);
    public const string Tabs_TabConstraintsSvg = nameof(Tabs_TabConstraintsSvg);
    public const string TestResolutionIco = nameof(TestResolutionIco);
  }
}
