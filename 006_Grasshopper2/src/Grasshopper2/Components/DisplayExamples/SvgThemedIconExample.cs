using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.Components.DisplayExamples
{
  /// <summary>
  /// Proof-of-concept: a component whose icon is imported from an embedded SVG.
  ///
  /// The SVG (SvgIconThemingDemo.svg) is embedded as a resource and loaded
  /// through SvgIcon.FromResource; if loading fails, the default component
  /// icon is used instead.
  /// </summary>
  [IoId("00000000-5b6d-4e9a-bb31-2f7c9d4e1a55")]
  [Author("RobinF")]
  public sealed class SvgThemedIconExample : Component
  {
    /// <summary>
    /// The cache is static, so the icon is loaded once and then shared by every instance of this
    /// component.
    /// </summary>
    private static IIcon? _icon;

    public SvgThemedIconExample()
      : base(new Nomen(
        "SVG Themed Icon",
        "Proof of concept: a component icon imported from an embedded SVG that participates in icon theming.",
        "Params",
        "Util",
        99,
        rank: Rank.Hidden))
    { }

    public SvgThemedIconExample(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    { }

    protected override void AddOutputs(OutputAdder outputs)
    { }

    protected override void Process(IDataAccess access)
    { }

    protected override IIcon IconInternal
    {
      get
      {
        // A failed load stores the fallback, so loading is not tried again on later requests.
        if (_icon is null)
        {
          try
          {
            _icon = SvgIcon.FromResource(typeof(SvgThemedIconExample).Assembly, "SvgIconThemingDemo.svg");
          }
          catch
          {
            // The fallback is cached in the same static field, so after one failure every instance
            // keeps the default icon.
            _icon = base.IconInternal; // fall back to the default component icon
          }
        }
        return _icon;
      }
    }
  }
}
