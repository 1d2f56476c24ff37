/*
 * Migrates GH1 Sub List to GH2 Sub List, replacing the GH1 domain and wrap inputs with start and
 * end index inputs whose index modifier is Wrap or Clip. A wired Index output or a wired Wrap
 * input stops the migration. How the domain is carried over depends on its wiring. Unwired
 * intervals become start and end values, and wired number sources move onto end with start fixed
 * at 0. Any other wired source goes through a Dissect Interval component, returned together with
 * the Sub List in a MultiObjectWrapper.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using Rhino.Geometry;

namespace DataComponents.Migration
{
  /// <summary>
  /// Sub List (GH1 b333ff42-93bd-406b-8e17-15780719B6EC) → Sub List with an index modifier.
  /// </summary>
  public sealed class Gh1SubListMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("b333ff42-93bd-406b-8e17-15780719B6EC");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      if (c.InputCount < 3 || c.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Sub List does not have a list, a domain, a wrap flag and a result.");

      if (c.OutputCount > 1 && c.Output(1).TargetCount > 0)
        throw new MigrationException("The Index output of Grasshopper 1 Sub List has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");

      var wrap = c.Input(2);
      if (wrap.SourceCount > 0)
        throw new MigrationException("The Wrap input of Grasshopper 1 Sub List is wired, which a Grasshopper 2 index modifier cannot reproduce.");

      var list = new DataComponents.List.SubList();
      // Only the list input and the first output move directly; the domain and wrap inputs are
      // converted below.
      c.TransferInputs(list, (0, 0));
      c.TransferOutputs(list, (0, 0));

      var start = list.Parameters.Input(1);
      var end = list.Parameters.Input(2);

      // A wrap flag of true, which is also the default for the read, gives Wrap; false gives Clip.
      var indexing = Gh1Persistent.Read(wrap, true) ? IndexModifier.Wrap : IndexModifier.Clip;
      foreach (var p in new[] { start, end })
      {
        // Start or end inputs that are not integer parameters keep their indexing.
        if (p is Grasshopper2.Parameters.Standard.IntegerParameter i)
          i.Indexing = indexing;
      }

      var domain = c.Input(1);
      if (domain.SourceCount == 0)
      {
        var intervals = Gh1Persistent.ReadAll<Interval>(domain);
        if (intervals.Count > 0)
        {
          // Each interval splits into its lower and upper bounds, so (8, 2) gives start 2 and end
          // 8. Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
          IGH_Param.SetPersistent(start, intervals.ConvertAll(d => (object)Convert.ToInt32(Math.Min(d.T0, d.T1))).ToArray());
          IGH_Param.SetPersistent(end, intervals.ConvertAll(d => (object)Convert.ToInt32(Math.Max(d.T0, d.T1))).ToArray());
        }
        // An unwired domain without intervals leaves start and end at their defaults.
        return list;
      }

      if (SourcesAreNumbers(domain))
      {
        // The flag is set on end before Transfer moves the numeric sources onto it, while start is
        // pinned to 0.
        end.CustomValues.Set("DoNotMigratePersistent", true);
        domain.Transfer(end);
        IGH_Param.SetPersistent(start, 0);
        return list;
      }

      var dissect = new MathsComponents.Intervals.DissectInterval();
      domain.Transfer(dissect.Parameters.Input(0));

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(c.Name, Array.Empty<IDocumentObject>());
      wrapper.Add("dissect", dissect);
      wrapper.Add("sub", list);
      // Dissect output 0 drives the start input (sub[1]) and output 1 drives the end input
      // (sub[2]).
      wrapper.Connect("dissect[0]", "sub[1]", 0, true);
      wrapper.Connect("dissect[1]", "sub[2]", 0, false);
      return wrapper;
    }

    /// <summary>
    /// True when the sources deliver numbers rather than intervals.
    /// </summary>
    private static bool SourcesAreNumbers(IGH_Param input)
    {
      // Any failure of the dynamic member access falls into the catch and returns false, which
      // sends the input down the dissect path.
      try
      {
        dynamic d = input.UnderlyingObject;
        // An input with no sources does not count as numeric.
        if (d.Sources.Count == 0) return false;
        foreach (dynamic source in d.Sources)
        {
          // Compares GH1 type names; a single source of any other type makes the whole input
          // non-numeric.
          string type = source.GetType().Name;
          if (type != "Param_Number" && type != "Param_Integer" && type != "GH_NumberSlider") return false;
        }
        return true;
      }
      catch { return false; }
    }
  }
}
