namespace Grasshopper2.UI.Sparkles;

///<summary>Size of a sparkle effect.</summary>
public enum BlastRadius {
  /// <summary>
  /// Sizes go from 1 to 4, so a value of 0 is not a valid size.
  /// </summary>
  Tiny = 1,
  Small = 2,
  Medium = 3,
  Large = 4,
}

///<summary>Animated visual effect.</summary>
public interface ISparkle {
  /// <summary>
  /// While Sparkling is true the effect still has frames to draw.
  /// </summary>
  bool Sparkling { get; }
  void Draw(Flex.ControlGraphics graphics);
}

///<summary>Kinds of notices.</summary>
public enum NoticeType {
  /// <summary>
  /// Status notices use 1 to 4 and arrows use 100 to 103, so the two kinds can be told apart by
  /// range.
  /// </summary>
  Attention = 1,
  Success = 2,
  Warning = 3,
  Failure = 4,
  ArrowUp = 100,
  ArrowRight = 101,
  ArrowDown = 102,
  ArrowLeft = 103,
}
