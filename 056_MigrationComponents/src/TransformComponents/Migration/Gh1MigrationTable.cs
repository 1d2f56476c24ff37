/*
 * Lists the Transform migration rules as a lazy enumeration. Each entry pairs a GH1 id with a GH2
 * id. Identity rules add two counts, while explicit rules give input and output index pairs in
 * (GH1, GH2) order. Chained calls such as AngleInput, WithValue and ViaInput adjust a rule before
 * it is yielded. Several GH1 ids share one GH2 target, and some rules are wrapped in
 * Gh1GuardedMigrator so that flag inputs decide whether the component migrates.
 */
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace TransformComponents.Migration
{
  /// <summary>Table of GH1-&gt;GH2 migration rules for the Transforms category.</summary>
  public sealed class Gh1MigrationTable : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // These two rules target different GH2 ids and differ in both counts.
      yield return Gh1MigrationRule.Identity("539f5564-4fc0-4fc1-a7d3-b802fa2ef072", "00000000-7fa7-4294-a1fe-ed38c3480fcd", 2, 1);
      yield return Gh1MigrationRule.Identity("8465bcce-9e0a-4cf4-bbda-1a7ce5681e10", "00000000-ec20-42a6-95c8-1855bc898bc4", 3, 2);

      yield return Gh1MigrationRule.Identity("d8940ff0-dd4a-4e74-9361-54df537b50db", "00000000-7289-4c74-9969-8e1098974ca4", 3, 1);
      // The last two GH1 ids here share one GH2 target and differ only in the last count, 2
      // against 1. The same pairing recurs below for several other targets.
      yield return Gh1MigrationRule.Identity("407e35c6-7c40-4652-bd80-fde1eb7ec034", "00000000-64c7-4f83-9d8c-4a5b05288f02", 3, 2);
      yield return Gh1MigrationRule.Identity("7ee33ede-4ce1-482c-ab1a-eb7f9151fbc5", "00000000-64c7-4f83-9d8c-4a5b05288f02", 3, 1);

      yield return Gh1MigrationRule.Identity("c6f23658-617f-4ac8-916d-d0d9e7241b25", "00000000-9dbd-4536-9e89-9a786e1e3579", 3, 2);

      // The input pairs skip GH2 index 2 and send GH1 input 2 to GH2 input 3. AngleInput(3, 2)
      // then brings GH1 input 3 onto GH2 input 2, so GH1 inputs 2 and 3 trade places. The two
      // output pairs keep both results.
      yield return new Gh1MigrationRule(
        "fca5ad7e-ecac-401d-a357-edda0a251cbc", "00000000-185a-455c-8b0a-0001c91bac7e",
        new[] { (0, 0), (1, 1), (2, 3) }, new[] { (0, 0), (1, 1) }).AngleInput(3, 2).WithValue(4, 2);

      yield return Gh1MigrationRule.Identity("51f61166-7202-45aa-9126-3d83055b269e", "00000000-a1e3-463a-bddd-5f2f685e128d", 1, 1);

      yield return Gh1MigrationRule.Identity("fc5b7d12-7247-4de0-81bc-9b2c2f8f72f6", "00000000-0e88-409e-825f-ee7b84112527", 3, 1);

      // Same GH2 target with the counts 2,2 and 2,1, matching the pattern of the pairs above.
      yield return Gh1MigrationRule.Identity("f12daa2f-4fd5-48c1-8ac3-5dea476912ca", "00000000-1c31-4624-97c3-6c04c6aac882", 2, 2);
      yield return Gh1MigrationRule.Identity("a70bdac1-1ed2-40d3-b687-3437bc150af0", "00000000-1c31-4624-97c3-6c04c6aac882", 2, 1);

      // Both GH1 ids map onto the same GH2 target with identical counts, so both become the same
      // GH2 component.
      yield return Gh1MigrationRule.Identity("9c9f8219-ae88-4d29-ba1b-3433ed713639", "00000000-c44b-4ae7-beec-38a9be46fdcd", 3, 1);
      yield return Gh1MigrationRule.Identity("f8452dc8-aea6-4654-a72f-c0fd62626d36", "00000000-c44b-4ae7-beec-38a9be46fdcd", 3, 1);

      yield return Gh1MigrationRule.Identity("6ce1aa3c-626b-4db7-8b5b-bf74c78f8c5e", "00000000-34c0-41ad-88b1-fa9d2348b1fc", 3, 1);
      yield return Gh1MigrationRule.Identity("3431f5c6-7578-4d26-a2b6-dfc064a9c65e", "00000000-34c0-41ad-88b1-fa9d2348b1fc", 3, 1);

      yield return Gh1MigrationRule.Identity("e9eb1dcf-92f6-4d4d-84ae-96222d60f56b", "00000000-66ce-4411-a8c7-d145bc30fd36", 2, 2);
      yield return Gh1MigrationRule.Identity("b40f28a2-ba30-4ac2-afe5-a6ece7f985fc", "00000000-66ce-4411-a8c7-d145bc30fd36", 2, 1);

      // Four for the first count, the highest so far in this table.
      yield return Gh1MigrationRule.Identity("4fe87ef8-49e4-4605-9859-87940d62e1de", "00000000-5a53-4204-82c9-87815ca8358f", 4, 2);

      yield return Gh1MigrationRule.Identity("378d0690-9da0-4dd1-ab16-1d15246e7c22", "00000000-c2e4-4a70-8ba1-613b51b1417f", 3, 2);
      yield return Gh1MigrationRule.Identity("a35811bc-1034-4491-acb8-608a8cfa27b1", "00000000-c2e4-4a70-8ba1-613b51b1417f", 3, 1);

      yield return Gh1MigrationRule.Identity("23285717-156c-468f-a691-b242488c06a6", "00000000-b8a4-42be-a0b0-d56e80b3e25b", 2, 2);
      yield return Gh1MigrationRule.Identity("24e913c9-7530-436d-b81d-bc3aa27296a4", "00000000-b8a4-42be-a0b0-d56e80b3e25b", 2, 1);

      // A third GH1 id onto the GH2 target of the pair above, with the same counts as the first of
      // that pair.
      yield return Gh1MigrationRule.Identity("9025f4ca-159f-4c54-958b-0aad379dae77", "00000000-b8a4-42be-a0b0-d56e80b3e25b", 2, 2);

      yield return Gh1MigrationRule.Identity("06d7bc4a-ba3e-4445-8ab5-079613b52f28", "00000000-d307-474f-9532-153fafbace90", 3, 2);
      yield return Gh1MigrationRule.Identity("17d40004-489e-42d9-ad10-857f7b436801", "00000000-3be4-47d6-97af-817fe21ceb6a", 3, 2);

      // GH1 input 1 has no pair and reaches GH2 input 2 through AngleInput(1, 2), which moves GH1
      // input 2 down to GH2 input 1. This rule keeps two outputs, while the next one on the same
      // target keeps only the first.
      yield return new Gh1MigrationRule(
        "b7798b74-037e-4f0c-8ac7-dc1043d093e0", "00000000-ced2-4fec-9ead-2528c3eb6799",
        new[] { (0, 0), (2, 1) }, new[] { (0, 0), (1, 1) }).AngleInput(1, 2);
      yield return new Gh1MigrationRule(
        "b661519d-43fd-4e5a-b244-d54d9fae2bde", "00000000-ced2-4fec-9ead-2528c3eb6799",
        new[] { (0, 0), (2, 1) }, new[] { (0, 0) }).AngleInput(1, 2);

      // This is the same GH2 target that Gh1RotateAxisMigrator uses, and it too routes the angle
      // through AngleInput(1, 3). Here GH1 inputs 2 and 3 fill GH2 inputs 1 and 2, which that
      // migrator fills from the split axis instead.
      yield return new Gh1MigrationRule(
        "3dfb9a77-6e05-4016-9f20-94f78607d672", "00000000-13ff-4ddb-be41-84d081ca953e",
        new[] { (0, 0), (2, 1), (3, 2) }, new[] { (0, 0), (1, 1) }).AngleInput(1, 3);
      yield return new Gh1MigrationRule(
        "955d887b-c83b-4c61-bf35-df5d4c4abd9b", "00000000-13ff-4ddb-be41-84d081ca953e",
        new[] { (0, 0), (2, 1), (3, 2) }, new[] { (0, 0) }).AngleInput(1, 3);

      // Five for the first count, paired with two for the second.
      yield return Gh1MigrationRule.Identity("1602b2cc-007c-4b79-8926-0067c6184e44", "00000000-89f3-421f-a9f0-b626d1ea090b", 5, 2);

      yield return Gh1MigrationRule.Identity("5edaea74-32cb-4586-bd72-66694eb73160", "00000000-1e0e-49d9-a053-98e4cc8dcd92", 4, 2);

      yield return Gh1MigrationRule.Identity("4d2a06bd-4b0f-4c65-9ee0-4220e4c01703", "00000000-1dc4-420e-97e9-92781ac1e277", 3, 2);
      yield return Gh1MigrationRule.Identity("4f0dfac8-6c61-40ef-ad41-aad84533f382", "00000000-1dc4-420e-97e9-92781ac1e277", 3, 1);

      // Two GH1 ids with identical counts migrate onto one GH2 target.
      yield return Gh1MigrationRule.Identity("290f418a-65ee-406a-a9d0-35699815b512", "00000000-0284-499c-a3a4-c092f603a5e1", 5, 2);
      yield return Gh1MigrationRule.Identity("7753fb03-c1f1-4dbe-8557-f01e23aa3b20", "00000000-0284-499c-a3a4-c092f603a5e1", 5, 2);

      // AngleInput names GH1 inputs 2 and 3, both beyond the first Identity count of 2, and places
      // each on the GH2 index of the same number. The next rule repeats this with only the last
      // count lowered to 1.
      yield return Gh1MigrationRule.Identity("f19ee36c-f21f-4e25-be4c-4ca4b30eda0d", "00000000-c3e6-43b0-a4df-9a18f12e2b5b", 2, 2).AngleInput(2, 2).AngleInput(3, 3);
      yield return Gh1MigrationRule.Identity("77bfb6a1-0305-4645-b309-cd6dbf1205d7", "00000000-c3e6-43b0-a4df-9a18f12e2b5b", 2, 1).AngleInput(2, 2).AngleInput(3, 3);

      yield return Gh1MigrationRule.Identity("5889b68f-fd88-4032-860f-869fb69654dd", "00000000-0add-43b5-a2be-dcbd91864f40", 5, 1);

      yield return Gh1MigrationRule.Identity("610e689b-5adc-47b3-af8f-e3a32b7ea341", "00000000-e248-4a37-8f17-013bb6f8a63b", 2, 1);

      // The largest first count in the table, eight, paired with a single second count.
      yield return Gh1MigrationRule.Identity("124de0f5-65f8-4ae0-8f61-8fb066e2ba02", "00000000-3db5-4982-8c67-c738ffd8cbe0", 8, 1);

      // This is the last unguarded rule. Each rule after it is wrapped in Gh1GuardedMigrator, and
      // its Requiring calls name the flag inputs that must be false for it to migrate.
      yield return Gh1MigrationRule.Identity("61d81100-c4d3-462d-8b51-d951c0ae32db", "00000000-5e7b-4fe0-b4b2-32740b4b5d2d", 3, 2);

      // The flag inputs 3 and 4 map onto a single setting; input 4 must be false.
      yield return new Gh1GuardedMigrator(new Gh1MigrationRule(
        "9509cb30-d24f-4f55-a5ac-bf0b12a06cfa", "00000000-df52-4074-99f4-bb57336756d4",
        new[] { (0, 0), (1, 1) }, new[] { (0, 0) })
        .AngleInput(2, 3)).MappingFlag(3, 4, 1, 2, false).Requiring(4, false);

      // Only migrates when the flag inputs 4 and 6 are both false.
      yield return new Gh1GuardedMigrator(new Gh1MigrationRule(
        "ad0ee51e-c86f-4668-8de5-b55b850f6001", "00000000-58e3-481f-acd9-31cc5ae1ec81",
        new[] { (0, 0), (1, 1), (2, 2), (3, 3), (5, 4) }, new[] { (0, 0) }))
        .Requiring(4, false).Requiring(6, false);

      // Only migrates when the flag input 3 is false.
      yield return new Gh1GuardedMigrator(Gh1MigrationRule
        .Identity("2a27f87c-61c5-47c2-a0b7-7863f31a3594", "00000000-3922-41e6-88bb-3bb91d89c181", 3, 1))
        .Requiring(3, false);

      // Only migrates when the flag input 5 is false. The point input is routed through a
      // Point2 parameter.
      yield return new Gh1GuardedMigrator(new Gh1MigrationRule("ff4e6ccd-47ba-4c8c-8287-2a1f2cb1fa5e", "00000000-0a5a-4a5b-85fc-89b7acad9c3a",
        new[] { (0, 0), (1, 1), (2, 2), (3, 3) }, new[] { (0, 0) })
        .ViaInput(3, () => new Grasshopper2.Parameters.Standard.Point2Parameter())
        .AngleInput(4, 4))
        .Requiring(5, false);

      // Only migrates when the flag input 5 is false.
      yield return new Gh1GuardedMigrator(new Gh1MigrationRule("134a849b-0ff4-4f36-bdd5-95e3996bae8b", "00000000-cb57-447f-87fe-051c5dce70be",
        new[] { (0, 0), (1, 1), (2, 2), (3, 3) }, new[] { (0, 0) })
        .AngleInput(4, 4))
        .Requiring(5, false);
    }
  }
}
