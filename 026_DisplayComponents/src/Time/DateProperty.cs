/*
 * Reads one chosen property from a date and writes it to a single generic output, so the output
 * type depends on the property. Calendar and clock fields are integers, the pure date is a date,
 * the time of day is a time span, ticks are a big integer and the date's kind is text. A property
 * value that the switch does not handle leaves the output unset.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-CDA9-4F3E-852A-0745BC9E3884")]
  [Author("ObleDor")]
  public sealed class DateProperty : Component {

    public DateProperty() : base(new Nomen("Date Property", "Extract a specific property from a date.", "Display", "Time", slot: 3)) { }
    public DateProperty(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddDateTime("Date", "Dt", "Date to evaluate.").Set(DateTime.Now);
      _ = inputs.AddEnum("Property", "Pt", "Property to extract.", DateProp.Year);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddGeneric("Property", "Pr", "Property of date.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out DateTime dt);
      _ = access.GetItem(1, out DateProp prop);

      switch ( prop ) {
        case DateProp.Year: access.SetItem(0, dt.Year); break;
        case DateProp.Month: access.SetItem(0, dt.Month); break;
        case DateProp.DayOfMonth: access.SetItem(0, dt.Day); break;
        case DateProp.DayOfYear: access.SetItem(0, dt.DayOfYear); break;
        // .NET numbers Sunday as 0, so it becomes 7, giving Monday 1 through Sunday 7.
        case DateProp.DayOfWeek: int d = ( int ) dt.DayOfWeek; access.SetItem(0, d == 0 ? 7 : d); break;
        case DateProp.PureDate: access.SetItem(0, dt.Date); break;
        case DateProp.TimeOfDay: access.SetItem(0, dt.TimeOfDay); break;
        case DateProp.Hour: access.SetItem(0, dt.Hour); break;
        case DateProp.Minute: access.SetItem(0, dt.Minute); break;
        case DateProp.Second: access.SetItem(0, dt.Second); break;
        case DateProp.Millisecond: access.SetItem(0, dt.Millisecond); break;
        // A tick is 100 nanoseconds, so dividing by 10 gives whole microseconds and the remainder
        // by 1000 keeps the part below the millisecond; for example, ticks ending in 12345 give
        // 234.
        case DateProp.Microsecond: access.SetItem(0, (int) ((dt.Ticks / 10) % 1000)); break;
        case DateProp.Ticks: access.SetItem(0, (System.Numerics.BigInteger) dt.Ticks); break;
        // Reports whether the date is marked as UTC, as local, or as neither.
        case DateProp.Coordinates:
          switch ( dt.Kind ) {
            case DateTimeKind.Utc:
              access.SetItem(0, "UTC");
              break;
            case DateTimeKind.Local:
              access.SetItem(0, "Local");
              break;
            default:
              access.SetItem(0, "Unknown");
              break;
          }
          break;
      }
    }
  }
}
