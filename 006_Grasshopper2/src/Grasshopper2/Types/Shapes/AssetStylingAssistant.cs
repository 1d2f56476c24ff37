/*
 * Adapts AssetStyling for the type assistant under the name "scene styling". Its text, description
 * and formatting all use ToString, and Parse defers to TryParse.
 */
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Shapes;

sealed class AssetStylingAssistant : TypeAssistant<AssetStyling>
{
  public AssetStylingAssistant() : base("scene styling")
  {
  }

  public override AssetStyling Copy(AssetStyling instance) => instance;

  public override Prose.Text Text(AssetStyling instance) =>
    Format(instance);

  public override string DescribePrimary(Pear<AssetStyling> pear) =>
    Format(pear.Item);

  public override string Format(AssetStyling instance) => instance.ToString();

  /// <summary>
  /// The constructor and existing arguments are ignored, so only the text decides the result.
  /// </summary>
  public override Result<AssetStyling> Parse(string constructor, string text, Pear<AssetStyling> existing) =>
    AssetStyling.TryParse(text);
}
