// Stand-in for the host SDK: Rhino.Resources.ResourceIds, the names of the host's image resources.
namespace Rhino.Resources
{
  public static class ResourceIds
  {
    public const string BlockSetModelBasePointSvg = nameof(BlockSetModelBasePointSvg);
    public const string Svg_AlerterSvg = nameof(Svg_AlerterSvg);
    public const string Svg_BlockManagerAddObjectsToBlockSvg = nameof(Svg_BlockManagerAddObjectsToBlockSvg);
    public const string Svg_BlockManagerEmbeddedandLinkedBlockSvg = nameof(Svg_BlockManagerEmbeddedandLinkedBlockSvg);
    public const string Svg_BlockManagerEmbeddedBlockSvg = nameof(Svg_BlockManagerEmbeddedBlockSvg);
    public const string Svg_BlockManagerLinkedBlockSvg = nameof(Svg_BlockManagerLinkedBlockSvg);
    public const string Svg_BlockManagerRemoveObjectsSvg = nameof(Svg_BlockManagerRemoveObjectsSvg);
    public const string Svg_namedItemHelpSvg = nameof(Svg_namedItemHelpSvg);
    public const string Svg_ObjectManagerLayerHiddenSvg = nameof(Svg_ObjectManagerLayerHiddenSvg);
    public const string Svg_ObjectManagerLayerLockedSvg = nameof(Svg_ObjectManagerLayerLockedSvg);
    public const string Svg_PanelsHamburgerSvg = nameof(Svg_PanelsHamburgerSvg);
    public const string Svg_renderStopSvg = nameof(Svg_renderStopSvg);
    public const string TestResolutionIco = nameof(TestResolutionIco);
  }
}
