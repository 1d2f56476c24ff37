/*
 * Declares how pins tie to a document and how objects that host pins describe them. IPin carries a
 * type id, its own instance id, a settable target guid, its owning document and its attributes.
 * IPinCushion lists the pin type guids it supports and its current Pins. PinRepair flags pick
 * which repair steps apply.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;

namespace Grasshopper2.Parameters
{
  public interface IPin : IGuidAware
  {
    Guid PinTypeId { get; }
    Guid InstanceId { get; }

    Guid PinningTarget { get; set; }

    Document Document { get; }

    PinAttributes PinAttributes { get; }
  }

  public interface IPinCushion
  {
    IEnumerable<Guid> SupportedPins { get; }

    Pins Pins { get; }
  }

  [Flags]
  public enum PinRepair
  {
    None                  = 0,
    MarryFreePins         = 1 << 0,
    MarryFreeCushions     = 1 << 1,
    DivorceFreePins       = 1 << 2,
    DivorceFreeCushions   = 1 << 3,
    DivorceTakenPins      = 1 << 4,
    DivorceTakenCushions  = 1 << 5,
    ForgetMissingPartners = 1 << 6,

    /// <summary>
    /// Default has the value 1 + 2 + 16 + 32 + 64 = 115. It leaves out DivorceFreePins (4) and
    /// DivorceFreeCushions (8), so free pins and cushions are married, not divorced.
    /// </summary>
    Default = MarryFreePins | MarryFreeCushions | DivorceTakenPins | DivorceTakenCushions | ForgetMissingPartners,
  }
}
