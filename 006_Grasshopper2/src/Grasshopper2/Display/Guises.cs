using System;
using System.Threading;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;

namespace Grasshopper2.Display
{
  /// <summary>
  /// A complete guise settings pair.
  /// <para>Contains both standard and selection variables.</para>
  /// </summary>
  [IoId("00000000-6ad7-4315-8852-32959a4b89a6")]
  public sealed class Guises : IStorable
  {
    // A process-wide monotonic counter; the first instance gets version 1.
    private static long _versionCounter;

    public Guises(Guise standard, Guise selected)
    {
      this.Id = Guid.NewGuid();
      // Interlocked keeps versions unique across threads, so a cache keyed on Version can tell any
      // two instances apart even when their content is equal.
      this.Version = Interlocked.Increment(ref _versionCounter);

      // A null argument is replaced by the defaults. Both the resolved and the unresolved
      // properties are therefore never null.
      this.StandardUnresolved = standard ?? Defaults.Standard;
      this.SelectedUnresolved = selected ?? Defaults.Selected;
      this.Standard = Guise.ResolveStandardUnsetValues(StandardUnresolved);
      // Selected resolves against the already resolved Standard, so Standard must be assigned
      // first.
      this.Selected = Guise.ResolveSelectedUnsetValues(SelectedUnresolved, Standard);
    }
    public Guises(IReader reader)
      : this(reader.Storable<Guise>("Standard"), reader.Storable<Guise>("Selected")) { }

    public void Store(IWriter writer)
    {
      // Only the unresolved settings are written, so values that came from defaults are not frozen
      // into the file and follow the defaults on reload.
      writer.Storable("Standard", StandardUnresolved);
      writer.Storable("Selected", SelectedUnresolved);
    }

    /// <summary>
    /// A unique identifier generated at construction.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// A process-wide increasing counter, different for every Guises instance.
    /// </summary>
    internal long Version { get; }

    /// <summary>
    /// The as originally provided, potentially unresolved, standard settings.
    /// </summary>
    public Guise StandardUnresolved { get; }

    /// <summary>
    /// The as originally provided, potentially unresolved, selection settings.
    /// </summary>
    public Guise SelectedUnresolved { get; }

    /// <summary>
    /// The standard settings.
    /// </summary>
    public Guise Standard { get; }

    /// <summary>
    /// The selection settings.
    /// </summary>
    public Guise Selected { get; }

    /// <summary>
    /// This builds a new instance with a new Id and Version, even when the value is unchanged.
    /// </summary>
    public Guises WithStandard(Guise standard) =>
      new Guises(standard ?? Defaults.Standard, SelectedUnresolved);

    public Guises WithSelected(Guise selected) =>
      new Guises(StandardUnresolved, selected ?? Defaults.Selected);
  }
}
