using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using Types.Linguistic;
using UI;

/// <summary>
/// Provides a pin to explicitly override the linguistic culture.
/// </summary>
[IoId("00000000-a978-496b-b337-79cd7723c1cf")]
[Author("MiriamK")]
public sealed class LinguisticCulturePin : Pin<Language>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="LinguisticCulturePin"/> class.
  /// </summary>
  public LinguisticCulturePin()
    : base(new Nomen("Linguistic Culture",
      info: "A linguistic culture override for language specific operations.",
      chapter: "Params", section: "Util", slot: 100, rank: Rank.Obscure))
  {
    // Defaults to the invariant culture, so language specific operations give the same results on
    // every machine unless overridden.
    UserName = "lang";
    // Set is given an array because a pin holds a collection of values, here just one.
    Set(new[] { Language.Invariant });
  }

  /// <summary>
  /// Deserializing constructor
  /// </summary>
  public LinguisticCulturePin(IReader reader) : base(reader)
  {}

  /// <summary>
  /// Gets the static <see cref="Guid"/> for this <see cref="LinguisticCulturePin"/>.
  /// </summary>
  public static readonly Guid Id = IO.GetIoId(typeof(LinguisticCulturePin));

  /// <inheritdoc/>
  public override Guid PinTypeId => Id;
}
