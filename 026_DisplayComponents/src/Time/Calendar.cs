using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Parameters;

namespace DisplayComponents.Time
{
  /// <summary>Calendar types</summary>
  public enum Calendar
  {
    /// <summary>Gregorian Calendar</summary>
    [UiInfo("---")]
    Gregorian,
    /// <summary>Julian Calendar</summary>
    [UiInfo("---")]
    Julian,
    /// <summary>Hebrew Calendar</summary>
    [UiInfo("---")]
    Hebrew,
    /// <summary>Persian Calendar</summary>
    [UiInfo("---")]
    Persian,
    /// <summary>Umm Al Qura Calendar</summary>
    [UiInfo("---")]
    UmAlQura,
    /// <summary>Thai Buddist Calendar</summary>
    [UiInfo("---")]
    ThaiBuddist,
    /// <summary>Hijri Calendar</summary>
    [UiInfo("---")]
    Hijri,
    /// <summary>Chinese Lunisolar Calendar</summary>
    [UiInfo("---")]
    ChineseLunisolar = 10,
    /// <summary>Japanese Calendar</summary>
    [UiInfo("---")]
    Japanese,
    /// <summary>Japanese Lunisolar Calendar</summary>
    [UiInfo("---")]
    JapaneseLunisolar,
    /// <summary>Korean Calendar</summary>
    [UiInfo("---")]
    Korean,
    /// <summary>Korean Lunisolar Calendar</summary>
    [UiInfo("---")]
    KoreanLunisolar,
    /// <summary>Taiwanese Calendar</summary>
    [UiInfo("---")]
    Taiwan,
    /// <summary>Taiwanese Lunisolar Calendar</summary>
    [UiInfo("---")]
    TaiwanLunisolar
  }
}
