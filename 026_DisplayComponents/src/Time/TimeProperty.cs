using System;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time
{
  /// <summary>
  /// The TimeProperty component allows users to extract specific properties from a time span,
  /// such as days, hours, minutes, seconds, milliseconds, microseconds, or ticks.
  /// </summary>
  [IoId("00000000-6f26-42c4-b7a2-de009ba6648b"), Author("ObleDor")]
  public sealed class TimeProperty : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Time placement shown in the
    /// component menu.
    /// </summary>
    public TimeProperty() : base(new Nomen("Time Property", "Extract a specific property from a time.", "Display", "Time", 3))
    { }

    /// <summary>
    /// Used when a saved document is read back in, so the base class restores state from the
    /// reader.
    /// </summary>
    public TimeProperty(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the time and the property to extract.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      var p = inputs.AddTimeSpan("Time", "Tm", "Time to evaluate.");
      // The default is the time of day at the moment the input is created, not at each solve, so
      // it stays fixed afterwards.
      p.Set(DateTime.Now.TimeOfDay);
      inputs.AddEnum<TimeProp>("Property", "Pt", "Property to extract.", TimeProp.Hours);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the extracted time property to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      var o = outputs.AddNumeric("Property", "Pr", "Property of time.");
      o.ExoticFilter = NumericFilter.All;
    }

    /// <summary>
    /// Processes the input data and sets the output based on the specified time property.
    /// Handles extraction of time properties such as days, hours, minutes, seconds, and fractional seconds.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      // Both inputs carry defaults, so the fetched values are used without checking the returned
      // flags.
      access.GetItem(0, out TimeSpan tm);
      access.GetItem(1, out TimeProp pt);

      switch (pt)
      {
        case TimeProp.Days:
          // Days, Hours, Minutes, Seconds and Milliseconds are whole components, while the Total
          // variants are fractional. For example, 1 day 2 hours gives Hours 2 but TotalHours 26.
          access.SetItem(0, tm.Days);
          break;
        case TimeProp.TotalDays:
          access.SetItem(0, tm.TotalDays);
          break;
        case TimeProp.Hours:
          access.SetItem(0, tm.Hours);
          break;
        case TimeProp.TotalHours:
          access.SetItem(0, tm.TotalHours);
          break;
        case TimeProp.Minutes:
          access.SetItem(0, tm.Minutes);
          break;
        case TimeProp.TotalMinutes:
          access.SetItem(0, tm.TotalMinutes);
          break;
        case TimeProp.Seconds:
          access.SetItem(0, tm.Seconds);
          break;
        case TimeProp.TotalSeconds:
          access.SetItem(0, tm.TotalSeconds);
          break;
        case TimeProp.Milliseconds:
          access.SetItem(0, tm.Milliseconds);
          break;
        case TimeProp.TotalMilliseconds:
          access.SetItem(0, tm.TotalMilliseconds);
          break;
        case TimeProp.Microseconds:
          // TicksPerMillisecond / 1000 is the number of ticks per microsecond, 10. The modulo
          // keeps only the microsecond component, so 12345 ticks gives 1234 % 1000 = 234.
          var us = tm.Ticks / (TimeSpan.TicksPerMillisecond / 1000) % 1000;
          // The result is always below 1000 in magnitude, so the cast to int cannot overflow.
          access.SetItem(0, (int)us);
          break;
        case TimeProp.Ticks:
          // Ticks is a long, and it is output as BigInteger so the numeric output can carry the
          // full range. The output's ExoticFilter is set to All to accept this type.
          access.SetItem(0, (BigInteger)tm.Ticks);
          break;
      }
    }
  }
}
