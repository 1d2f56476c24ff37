// Stand-in for the host SDK: Rhino.Display.DisplayModeDescription, a viewport's display mode. The stand-in's
// viewports are wireframe: no shaded pipeline.
namespace Rhino.Display
{
  public class DisplayModeDescription
  {
    internal DisplayModeDescription() { }

    internal DisplayModeDescription(System.Guid id) { Id = id; }

    /// <summary>The id of the host's Shaded display mode.</summary>
    public static System.Guid ShadedId { get; } = new System.Guid("8BC8DEBE-C83B-4c47-B13C-9DB074510CAC");

    public System.Guid Id { get; }

    /// <summary>The display mode of <paramref name="id"/>: the host's modes are plain descriptions here (nothing is drawn).</summary>
    public static DisplayModeDescription GetDisplayMode(System.Guid id) => new DisplayModeDescription(id);

    public bool ShadedPipelineRequired => false;
  }
}
