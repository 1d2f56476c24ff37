// Compile-only stand-in for the macOS bindings (Xamarin.Mac): the AppKit enumerations that parts 020 and
// 055 name. Their values are placeholders; nothing here reads them.
namespace AppKit
{
  [Flags]
  public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }

  public enum NSFocusRingType : ulong { Default, None, Exterior }

  public enum NSControlSize : ulong { Regular, Small, Mini, Large }

  public enum NSLayoutAttribute : long { NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY }

  public enum NSLayoutRelation : long { LessThanOrEqual = -1, Equal = 0, GreaterThanOrEqual = 1 }

  public enum NSImageName { AddTemplate, RemoveTemplate }

  public enum NSTextTabType : ulong { Left, Right, Center, Decimal }

  public enum NSTextAlignment : ulong { Left, Right, Center, Justified, Natural }

  public enum NSLineBreakMode : ulong { ByWordWrapping, CharWrapping, Clipping, TruncatingHead, TruncatingTail, TruncatingMiddle }

  public enum NSTextFieldBezelStyle : ulong { Square, Rounded }

  /// <summary>
  /// Fewer members than AppKit: its thick square styles, values 3 and 4, have no name here.
  /// </summary>
  public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare, Disclosure = 5, ShadowlessSquare, Circular, TexturedSquare, HelpButton, SmallSquare, TexturedRounded, RoundRect, Recessed, RoundedDisclosure, Inline }

  public enum NSCellImagePosition : ulong { NoImage, ImageOnly, ImageLeft, ImageRight, ImageBelow, ImageAbove, ImageOverlaps, ImageLeading, ImageTrailing }

  public enum NSPopUpArrowPosition : ulong { None, Center, Bottom }

  public enum NSRectEdge : ulong { MinXEdge, MinYEdge, MaxXEdge, MaxYEdge }

  public enum NSColorPanelMode : long { None = -1, Gray, RGB, CMYK, HSB, CustomPalette, ColorList, Wheel, Crayon }

  [Flags]
  public enum NSEventMask : ulong { AnyEvent = ulong.MaxValue }

  [Flags]
  public enum NSWindowStyle : ulong { Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, FullScreenWindow = 1 << 14, FullSizeContentView = 1 << 15 }

  public enum NSWindowButton : ulong { CloseButton, MiniaturizeButton, ZoomButton, ToolbarButton, DocumentIconButton, DocumentVersionsButton = 6, FullScreenButton }

  public enum NSWindowTitleVisibility : long { Visible, Hidden }

  /// <summary>
  /// Only some of AppKit's levels; ones in between, such as its modal panel level, have no name
  /// here.
  /// </summary>
  public enum NSWindowLevel : long { Normal = 0, Floating = 3, Dock = 20, MainMenu = 24, Status = 25, PopUpMenu = 101, ScreenSaver = 1000 }

  /// <summary>
  /// AppKit's FullScreenNone, value 512, has no member here.
  /// </summary>
  [Flags]
  public enum NSWindowCollectionBehavior : ulong { Default = 0, CanJoinAllSpaces = 1, MoveToActiveSpace = 2, Managed = 4, Transient = 8, Stationary = 16, ParticipatesInCycle = 32, IgnoresCycle = 64, FullScreenPrimary = 128, FullScreenAuxiliary = 256, FullScreenAllowsTiling = 2048 }

  public enum NSWindowToolbarStyle : long { Automatic, Expanded, Preference, Unified, UnifiedCompact }

  public enum NSTitlebarSeparatorStyle : long { Automatic, None, Line, Shadow }

  public enum NSWindowTabbingMode : long { Automatic, Preferred, Disallowed }

  public enum NSHapticFeedbackPattern : long { Generic, Alignment, LevelChange }

  public enum NSHapticFeedbackPerformanceTime : ulong { Default, Now, DrawCompleted }
}
