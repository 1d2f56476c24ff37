using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using UI;

/// <summary>
/// Provides a pin to override number of iterations performed within a looping cluster.
/// </summary>
[IoId("00000000-55e3-406b-857b-f0e9d62663ab")]
[Author("MiriamK")]
public sealed class LoopRepeatPin : Pin<int>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="LoopRepeatPin"/> class.
  /// </summary>
  public LoopRepeatPin()
    : base(new Nomen("Loop Repeat",
      info: "Override the number of iterations performed within a looping cluster.",
      chapter: "Params", section: "Util", slot: 10, rank: Rank.Obscure))
  {
    // Unlike the culture pin, no default value is set, so the iteration count is only overridden
    // once the user supplies one.
    UserName = "loop";
  }

  /// <summary>
  /// Deserializing constructor
  /// </summary>
  public LoopRepeatPin(IReader reader) : base(reader)
  {}

  /// <summary>
  /// Gets the static <see cref="Guid"/> for this <see cref="LoopRepeatPin"/>.
  /// </summary>
  public static readonly Guid Id = IO.GetIoId(typeof(LoopRepeatPin));

  /// <inheritdoc/>
  public override Guid PinTypeId => Id;
}
