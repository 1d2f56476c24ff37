using System;

namespace Grasshopper2.UI.ColourPicker;

///<summary>The formats for colour codes.</summary>
public enum ColourPickerFormat {
  ///<summary>eg 0.5 - 0.42 - 0.78 - 1.0</summary>
  ModelCoordinates,

  ///<summary>eg 128 - 107 - 199 - 255</summary>
  RgbByte,

  ///<summary>eg 5042FF</summary>
  Hexadecimal,

  ///<summary>eg blue - 100</summary>
  Linguistic,
} // enum ColourPickerFormat

///<summary>Parts shown in a colour picker.</summary>
[Flags]
public enum PickerLayout {
  /// <summary>
  /// Minimum is 0 and Maximum is 63, which is every bit up to AcceptRevert. Default is 61, meaning
  /// everything except AlphaSlider.
  /// </summary>
  ChannelSliders = 1,
  AlphaSlider = 2,
  ModelButtons = 4,
  ModelName = 8,
  ColourCode = 16,
  AcceptRevert = 32,
  ContextualModel = 64,
  Minimum = 0,
  Maximum = 63,
  Default = 61,
  DefaultWithAlpha = 63,
  /// <summary>
  /// The contextual layouts add ContextualModel (64) on top of the normal ones: 61 + 64 = 125 and
  /// 63 + 64 = 127.
  /// </summary>
  Contextual = 125,
  ContextualWithAlpha = 127,
} // enum PickerLayout
