/*
 * Defines three enums for date work: DateProp picks which part of a date value to read (calendar
 * fields, the date or time half, clock and sub-second fields, ticks, coordinates), Day names the
 * weekdays and Month names the months. Day and Month start at 1 rather than 0, so a member's
 * integer value is the weekday or month number itself. Each member carries a UiInfo description
 * and a UiTint colour name, and some also carry a UiName label.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Parameters;

namespace DisplayComponents.Time
{
  /// <summary>Date Properties</summary>
  public enum DateProp
  {
    /// <summary>
    /// Tints group the members by kind: blue for calendar fields, teal for the date and time
    /// halves, lime for clock fields, pink for ticks and coordinates, with tint numbers counting
    /// down within each group.
    /// </summary>
    [UiInfo("The year in the gregorian calendar.")]
    [UiTint("Blue9")]
    Year,
    [UiInfo("The month of the year, as an integer from 1 to 12.")]
    [UiTint("Blue8")]
    Month,
    [UiName("Day Of Month")]
    [UiInfo("The day of the month, as an integer from 1 to 31.")]
    [UiTint("Blue7")]
    DayOfMonth,
    [UiName("Day Of Year")]
    [UiInfo("The day of the year, as an integer for 1 to 366.")]
    [UiTint("Blue6")]
    DayOfYear,
    /// <summary>
    /// Monday=1 to Sunday=7 matches the values of the Day enum below, not System.DayOfWeek, where
    /// Sunday is 0.
    /// </summary>
    [UiName("Day Of Week")]
    [UiInfo("The day of the week, as an integer from Monday=1 to Sunday=7.")]
    [UiTint("Blue5")]
    DayOfWeek,

    /// <summary>
    /// PureDate and TimeOfDay split one value into its date part and its time part, so together
    /// they hold the whole moment.
    /// </summary>
    [UiName("Pure Date")]
    [UiInfo("The date without the time component.")]
    [UiTint("Teal8")]
    PureDate,
    [UiName("Time Of Day")]
    [UiInfo("The time component without the date.")]
    [UiTint("Teal7")]
    TimeOfDay,

    [UiInfo("The hour of the time component, as an integer from 1 to 23.")]
    [UiTint("Lime9")]
    Hour,
    [UiInfo("The minute of the time component, as an integer from 1 to 59.")]
    [UiTint("Lime8")]
    Minute,
    [UiInfo("The second of the time component, as an integer from 1 to 59.")]
    [UiTint("Lime7")]
    Second,
    [UiInfo("The milli-second of the time component, as an integer from 1 to 999.")]
    [UiTint("Lime6")]
    Millisecond,
    [UiInfo("The micro-second of the time component, as an integer from 1 to 999.")]
    [UiTint("Lime5")]
    Microsecond,

    [UiInfo("The number of ticks in the entire date.")]
    [UiTint("Pink9")]
    Ticks,
    [UiInfo("The time coordinates in which this date is specified, either local, utc, or unknown.")]
    [UiTint("Pink8")]
    Coordinates
  }

  /// <summary>
  /// Monday = 1 makes the later members 2 to 7 implicitly, so Sunday is 7; casting a
  /// System.DayOfWeek value straight to Day would therefore turn Sunday (0) into a value no member
  /// names.
  /// </summary>
  public enum Day
  {
    /// <summary>
    /// Across the week the tints run red, orange, yellow, lime, green, blue, indigo.
    /// </summary>
    [UiTint("Red 7")]
    [UiInfo("The first day of the week, in Yupik Pekyun, literally \"time for activity\".")]
    Monday = 1,
    [UiTint("Orange 8")]
    [UiInfo("Second day of the week, in Quechua Antichay, or \"Andean jungle day\".")]
    Tuesday,
    [UiTint("Yellow 9")]
    [UiInfo("Third day of the week, in northern Saami gaskavahkku, combination of the words for space and week.")]
    Wednesday,
    [UiTint("Lime 8")]
    [UiInfo("Fourth day of the week, in Maasai Kazi ogwuan.")]
    Thursday,
    [UiTint("Green 7")]
    [UiInfo("Fifth day of the week, in Dhivehi hukuru.")]
    Friday,
    [UiTint("Blue 7")]
    [UiInfo("Sixth day of the week, in Mongolian khagas saiŋ ödör, or \"half good day\". ")]
    Saturday,
    [UiTint("Indigo 7")]
    [UiInfo("Seventh day of the week, in Hawaiian Lapule.")]
    Sunday
  }
  /// <summary>
  /// January = 1 gives February 2 through December 12, so a month number casts straight to its
  /// member; default(Month) is 0, which names no member.
  /// </summary>
  public enum Month
  {
    /// <summary>
    /// Tints run from gray through cyan, teal, green, lime, yellow, orange and blue, and return to
    /// gray in December.
    /// </summary>
    [UiTint("Gray 2")]
    [UiInfo("In Scots Gaelic known as Am Faoilleach, meaning \"wolf month\", or the time when the wolves come down from the mountains.")]
    January = 1,
    /// <summary>
    /// Attribute arguments must be constants; two string literals joined with + still form a
    /// constant, so a long description can be split across lines.
    /// </summary>
    [UiTint("Gray 4")]
    [UiInfo("The modern English name originates in Latin, where Februus was the name of the god of" +
      " purification, worshipped by both the Romans and the Etruscans.")]
    February,
    [UiTint("Cyan 4")]
    [UiInfo("In Croatian known as ožujak, meaning \"the lying month\", an allusion to the weather being unreliable and unpredictable.")]
    March,
    [UiTint("Teal 5")]
    [UiInfo("In Atikamekw, a native American language from Quebec, known as Ka Wasikatotc Pisimw," +
      " meaning \"the month in which the moon is reflected on the ice\".")]
    April,
    [UiTint("Green 6")]
    [UiInfo("In Old Macedonian known as Kosar, meaning the time of flowering grasses and shrubs.")]
    May,
    [UiTint("Green 8")]
    [UiInfo("In Zulu known as uNhlangulana, meaning \"scattering\", meaning the time the wind blows leaves off the trees and off the ground.")]
    June,
    [UiTint("Lime 8")]
    [UiInfo("In Coptic known as Paremhat, originating in the ancient Egyptian name for the \"Month of Amenhotep\".")]
    July,
    [UiTint("Yellow 9")]
    [UiInfo("In Lithuanian known as Rugpjūtis, meaning the time for cutting the rye.")]
    August,
    [UiTint("Orange 7")]
    [UiInfo("In Comanche, a native American language from the southern United States, known as taboo" +
      " mua, meaning \"paperman moon\".")]
    September,
    [UiTint("Blue 6")]
    [UiInfo("In Anglo-Saxon or Old English known as Winterfylleth, meaning the beginning of winter on the first full moon of that month.")]
    October,
    [UiTint("Blue 3")]
    [UiInfo("In Finnish marraskuu, where marras means \"dead\" or \"death\".")]
    November,
    [UiTint("Gray 1")]
    [UiInfo("In the old Japanese month naming system Shiwasu, meaning \"Priests Running\", an" +
      " allusion to the priests being very busy at the end of the year.")]
    December
  }
}
