/*
 * Lists the Text migration rules as a lazy enumeration, so each migrator is built only when the
 * caller reaches it. Most entries are Identity rules that give a GH1 id, then a GH2 id, then two
 * counts. The rest use a variadic migrator for concatenation and a fan-out migrator that splits
 * one GH1 component across two GH2 components. There is also one explicit rule with index pairs.
 */
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using TextComponents.Create;
using TextComponents.Operators;

namespace TextComponents.Migration
{
  /// <summary>Table of GH1-&gt;GH2 migration rules for the Text category.</summary>
  public sealed class Gh1MigrationTable : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // The GH1 id comes first and the GH2 id second, the same order Gh1RotateAxisMigrator uses
      // when it passes its own id first.
      yield return Gh1MigrationRule.Identity("86503240-d884-43f9-9323-efe30488a6e1", "00000000-bf52-4724-88de-9da0c25e1bc8", 1, 2);

      yield return Gh1MigrationRule.Identity("01cbd6e3-ccbe-4c24-baeb-46e10553e18b", "00000000-3057-44aa-8a8c-f5e5217df38c", 2, 1);

      // Any number of text inputs migrate onto a variadic concatenation.
      yield return new Gh1VariadicMigrator("2013e425-8713-42e2-a661-b57e78840337", () => new TextConcatenate(), true);

      // The two outputs fan out onto an uppercase and a lowercase component. An
      // invariant-culture input is dropped.
      yield return new Gh1FanOutMigrator("b1991128-8bf1-4dea-8497-4b7188a64e9d", 2, () => new TextParameter(),
        new Gh1FanOutMigrator.Part { Gh1Output = 0, Factory = () => new Uppercase(), Inputs = new[] { (0, 0) }, Gh2Output = 0 },
        new Gh1FanOutMigrator.Part { Gh1Output = 1, Factory = () => new Lowercase(), Inputs = new[] { (0, 0) }, Gh2Output = 0 })
      { Droppable = (index, input) => Gh1Persistent.IsInvariantCulture(input) };

      // This rule and the next share the counts 3 and 1 but go to different GH2 targets.
      yield return Gh1MigrationRule.Identity("4df8df00-3635-45bd-95e6-f9206296c110", "00000000-5438-4a55-a925-649641fe3bd2", 3, 1);

      yield return Gh1MigrationRule.Identity("07e0811f-034a-4504-bca0-2d03b2c46217", "00000000-f0bf-46af-b5b3-ff0e30c74759", 3, 1);

      yield return Gh1MigrationRule.Identity("1274d51a-81e6-4ccf-ad1f-0edf4c769cac", "00000000-6673-4aa2-9437-e16562938ed5", 2, 1);

      yield return Gh1MigrationRule.Identity("dca05f6f-e3d9-42e3-b3bb-eb20363fb335", "00000000-1fea-4c81-a640-ce5ffc2d1f99", 1, 1);

      yield return Gh1MigrationRule.Identity("04887d01-504c-480e-b2a2-01ea19cc5922", "00000000-10a7-47d1-98e4-dd6981462548", 2, 1);

      // The input pairs send GH1 input 2 to GH2 input 3, so no pair targets GH2 input 2. Only the
      // first output is paired.
      yield return new Gh1MigrationRule("e4cb7168-5e32-4c54-b425-5a31c6fd685a", "00000000-c2ad-4e51-a480-ce0960ed2e80",
        new[] { (0, 0), (1, 1), (2, 3) }, new[] { (0, 0) });
    }
  }
}
