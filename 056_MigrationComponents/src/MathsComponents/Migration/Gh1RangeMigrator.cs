/*
 * Converts a Grasshopper 1 Range component into a Grasshopper 2 RangeFromLimits, which takes a
 * lower and an upper limit where Gh1 took one interval domain. The step count and the range output
 * move across directly. The domain then follows one of three paths. Unwired persistent intervals
 * are split into two persistent number lists. Number-like sources feed the upper limit, with the
 * lower limit fixed at zero. Any other source is routed through a DissectInterval inside a
 * MultiObjectWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MathsComponents.Intervals;
using MathsComponents.Sequences;
using MigrationComponents.Core;
using Rhino.Geometry;

namespace MathsComponents.Migration
{
  /// <summary>
  /// Specific migrator to migrate Grasshopper 1 Range component. The domain input
  /// is mapped onto the lower and upper limit inputs of the range.
  /// </summary>
  public sealed class Gh1RangeMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("9445ca40-cc73-4861-a455-146308676855");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 2)
        throw new MigrationException("Grasshopper 1 Range does not have a domain and a step count.");

      if (component.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Range does not have a range output.");

      var range = new RangeFromLimits();
      // Gh1 input 1 (step count) lands on Gh2 input 2, leaving Gh2 inputs 0 and 1 for the two
      // limits set below.
      component.TransferInputs(range, (1, 2));
      component.TransferOutputs(range, (0, 0));

      var domain = component.Input(0);
      var domain0 = range.Parameters.Input(0);
      var domain1 = range.Parameters.Input(1);
      if (domain.SourceCount == 0)
      {
        var rangePersistent = Gh1Persistent.ReadAll<Interval>(domain);
        if (rangePersistent.Count > 0)
        {
          // Each interval adds one entry to each list, paired by index: persistent intervals (2,5)
          // and (0,1) give lower limits [2, 0] and upper limits [5, 1].
          IGH_Param.SetPersistent(domain0, rangePersistent.ConvertAll(i => (object)i.T0).ToArray());
          IGH_Param.SetPersistent(domain1, rangePersistent.ConvertAll(i => (object)i.T1).ToArray());
        }
        return range;
      }

      if (SourcesAreNumbers(domain))
      {
        // The flag is set before Transfer so it is already on domain1 when the source moves. The
        // limits become 0 and the incoming number, so a slider at 10 gives a range from 0 to 10.
        domain1.CustomValues.Set("DoNotMigratePersistent", true);
        domain.Transfer(domain1);
        IGH_Param.SetPersistent(domain0, 0.0);
        return range;
      }

      // Fallback for interval or unknown sources: the dissector splits each interval at run time
      // and feeds both limits.
      var dissect = new DissectInterval();
      domain.Transfer(dissect.Parameters.Input(0));

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("dissect", dissect);
      wrapper.Add("range", range);
      wrapper.Connect("dissect[0]", "range[0]");
      wrapper.Connect("dissect[1]", "range[1]", 0, false);
      return wrapper;
    }

    private static bool SourcesAreNumbers(IGH_Param input)
    {
      try
      {
        // The Gh1 object is reached through dynamic, so a missing Sources member or other runtime
        // failure lands in the catch and counts as "not numbers".
        var sources = ((dynamic)((IGH_DocumentObject)input).UnderlyingObject).Sources;
        if (sources.Count == 0)
          return false;

        foreach (dynamic src in (IEnumerable)sources)
        {
          string typeName = src.GetType().Name;
          // Only these three Gh1 type names qualify; one other source anywhere sends the whole
          // domain down the dissect path.
          if (typeName != "Param_Number" && typeName != "Param_Integer" && typeName != "GH_NumberSlider")
            return false;
        }
        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
