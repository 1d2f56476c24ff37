/*
 * Lists the parts of a time duration that can be read out, pairing each whole component (days,
 * hours, minutes, seconds, milliseconds) with a Total member that expresses the entire duration as
 * a fractional count of that unit, followed by Microseconds and Ticks.
 */
using System;
using System.Linq;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Parameters;

namespace DisplayComponents.Time
{
  /// <summary>Time Span Properties</summary>
  public enum TimeProp
  {
    /// <summary>
    /// Each whole/total pair shares a tint hue, with the whole member one step darker (7) than its
    /// total (6).
    /// </summary>
    [UiInfo("The whole number of days in the time duration.")]
    [UiTint("Violet7")]
    Days,
    [UiName("Total Days")]
    [UiInfo("The fractional days in the time duration.")]
    [UiTint("Violet6")]
    TotalDays,

    /// <summary>
    /// Example: a duration of 1 day 2 hours gives Days 1 and Hours 2, while TotalHours is 26.
    /// </summary>
    [UiInfo("The whole number of hours in the time duration, as an integer from -23 to 23.")]
    [UiTint("Indigo7")]
    Hours,
    [UiName("Total Hours")]
    [UiInfo("The fractional number of hours making up the entire time duration.")]
    [UiTint("Indigo6")]
    TotalHours,

    [UiInfo("The whole number of minutes in the time duration, as an integer from -59 to 59.")]
    [UiTint("Blue7")]
    Minutes,
    [UiName("Total Minutes")]
    [UiInfo("The fractional number of minutes making up the entire time duration.")]
    [UiTint("Blue6")]
    TotalMinutes,

    [UiInfo("The whole number of seconds in the time duration, as an integer from -59 to 59.")]
    [UiTint("Cyan7")]
    Seconds,
    [UiName("Total Seconds")]
    [UiInfo("The fractional number of seconds making up the entire time duration.")]
    [UiTint("Cyan6")]
    TotalSeconds,

    [UiInfo("The milli-second of the time component, as an integer from 1 to 999.")]
    [UiTint("Teal7")]
    Milliseconds,
    [UiName("Total Milliseconds")]
    [UiInfo("The fractional number of milliseconds making up the entire time duration.")]
    [UiTint("Teal6")]
    TotalMilliseconds,

    /// <summary>
    /// Microseconds has no Total counterpart, unlike the five units above it.
    /// </summary>
    [UiInfo("The micro-second of the time component, as an integer from 1 to 999.")]
    [UiTint("Green7")]
    Microseconds,

    [UiInfo("The number of ticks in the entire time duration.")]
    [UiTint("Pink9")]
    Ticks
  }
}
