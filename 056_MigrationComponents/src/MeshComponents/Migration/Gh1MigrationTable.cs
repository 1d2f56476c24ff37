/*
 * Supplies the migrators that map Grasshopper 1 mesh component ids to Grasshopper 2 component ids.
 * Each rule is built in one of two ways: with Identity, which takes two counts, or with the
 * constructor, which takes explicit pairs of input and output indices for parameters whose
 * positions differ. Some rules are then extended by chained WithValue or AngleInput calls. The
 * iterator yields rules lazily, so each enumeration creates fresh rule instances.
 */
using System.Collections.Generic;

using Grasshopper2.Doc.Migration;

namespace MeshComponents.Migration;

/// <summary>
/// Migration rules from Grasshopper 1 mesh components to their Grasshopper 2 counterparts.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable {

  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators() {
    // In this table, both counts passed to Identity range from 1 to 4.
    yield return Gh1MigrationRule
      .Identity(
        "db661dd7-63a4-44c6-91f2-6faab2471383",
        "00000000-79a3-4599-814c-c365df1700ec",
        2, 2)
      .WithValue(2, false);
    // Input index 1 pairs with index 2, so the pairs need not keep positions, and any index
    // missing from a list gets no pair here.
    yield return new Gh1MigrationRule(
      "48a9fa10-8d3c-4767-aca6-81232271f6e0",
      "00000000-cb3e-4a17-9668-56d9ddacd49b",
      new[] { (0, 0), (1, 2) },
      new[] { (0, 0) });
    yield return new Gh1MigrationRule(
      "e2c0f9db-a862-4bd9-810c-ef2610e7a56f",
      "00000000-36c5-48d6-8c50-9f204a0da577",
      new[] { (0, 0), (1, 1), (2, 3) },
      new[] { (0, 0) });
    yield return Gh1MigrationRule
      .Identity(
        "1faf27ba-663c-47c9-afc0-e476db3479e3",
        "00000000-e1d6-400c-a0b7-a46287729490",
        1, 2)
      .WithValue(1, true);
    yield return Gh1MigrationRule.Identity("57edd208-760a-4f0f-87e6-ca1bbd74133b", "00000000-e00d-4dfd-b419-562b7685f0a6", 2, 1);
    yield return Gh1MigrationRule
      .Identity(
        "9d50bf9b-46bc-403a-9ec9-1052f51dd6b6",
        "00000000-6f20-44a8-83cf-80e7a0d91ab2",
        3, 1);
    yield return Gh1MigrationRule
      .Identity(
        "aab142b1-b870-46de-8e86-654c9a554d90",
        "00000000-ae75-4caf-bbb3-dd6763f96f2a",
        1, 4);
    // The output pairs (2, 3) and (3, 2) swap the last two outputs, while outputs 0 and 1 keep
    // their places.
    yield return new Gh1MigrationRule(
      "ba2d8f57-0738-42b4-b5a5-fe4d853517eb",
      "00000000-8be7-45a3-a8fa-b1dcb21fa358",
      new[] { (0, 0) },
      new[] { (0, 0), (1, 1), (2, 3), (3, 2) });
    yield return Gh1MigrationRule.Identity("d0f1311b-8287-4484-b2ea-1475c6770926", "00000000-424d-46f0-a9ad-d4bd4577059f", 2, 1);
    yield return Gh1MigrationRule.Identity("23d715f7-4bc6-4e69-b76d-7c04ca2ebf5f", "00000000-10fa-4bab-adc9-a9b750dbf5f8", 3, 1);
    yield return Gh1MigrationRule.Identity("4dce5963-dc1a-4710-8991-9437ea23888d", "00000000-832b-4b67-af63-55117d9fff67", 1, 1);
    yield return Gh1MigrationRule.Identity("0b4ac802-fc4a-4201-9c66-0078b837c1eb", "00000000-b47c-403d-9a74-4f636db207f4", 1, 1);
    // This rule has the same Grasshopper 2 target as the rule above, so two Grasshopper 1
    // components collapse into one.
    yield return Gh1MigrationRule.Identity("08d45f16-c708-4ede-8fd3-b70a0a7abd8f", "00000000-b47c-403d-9a74-4f636db207f4", 1, 1);
    yield return Gh1MigrationRule
      .Identity(
        "47fbc929-e88a-4a13-882e-dad84763256d",
        "00000000-774c-458b-81bd-9cc5a5803193",
        4, 1)
      .WithValue(4, false);
    yield return Gh1MigrationRule
      .Identity(
        "2696bd14-3fb5-4750-827f-86df6c31d664",
        "00000000-bf89-4757-920e-250e22d126c2",
        4, 1);
    yield return Gh1MigrationRule.Identity("60e7defa-8b21-4ee1-99aa-a9223d6134ff", "00000000-37ad-4bf7-9d44-d55f75962b22", 1, 1);
    // Inputs 0 and 1 trade places, and output index 1 appears in no output pair.
    yield return new Gh1MigrationRule(
      "a559fee2-4b76-4370-8042-c7440cd75049",
      "00000000-ab62-45b9-acdc-8dd9871b66ad",
      new[] { (0, 1), (1, 0) },
      new[] { (0, 0), (2, 2) });
    yield return Gh1MigrationRule.Identity("d2cedf38-1149-4adc-8dbf-b06571cb5106", "00000000-0d27-4e66-bb7f-2df7005a1857", 2, 1);
    yield return Gh1MigrationRule.Identity("b2dc090f-b022-4264-8889-87e22979336e", "00000000-90c6-4452-85bb-8add024f8ddd", 2, 3);
    yield return Gh1MigrationRule.Identity("4bc9dbbf-fec8-4348-a3af-e33e7edc8e7b", "00000000-55af-4751-a935-33be867d16da", 1, 1);
    yield return Gh1MigrationRule.Identity("8adbf481-7589-4a40-b490-006531ea001d", "00000000-8b90-4238-8364-4fc4a003fb75", 3, 1);
    yield return Gh1MigrationRule.Identity("1cb59c86-7f6b-4e52-9a0c-6441850e9520", "00000000-b225-4ed6-9ad0-cb2b5ce95b54", 4, 1);
    // Input 0 stays in place while inputs 1 and 2 swap.
    yield return new Gh1MigrationRule(
      "c3dce3e8-c9cc-413c-a93f-732434282fdd",
      "00000000-c5ec-44cd-9f8b-f4c871613104",
      new[] { (0, 0), (1, 2), (2, 1) },
      new[] { (0, 0) });
    yield return Gh1MigrationRule.Identity("330eb9c9-0098-4375-9078-e00a419d49fb", "00000000-f07d-4e9b-8262-6df41ec65630", 2, 2);
    // This rule shares its Grasshopper 2 target with an earlier rule whose first count is four
    // rather than three.
    yield return Gh1MigrationRule.Identity("5a4ddedd-5af9-49e5-bace-12910a8b9366", "00000000-b225-4ed6-9ad0-cb2b5ce95b54", 3, 1);
    yield return Gh1MigrationRule.Identity("3fba11d5-b30a-4146-8d80-d591e7a0a287", "00000000-113c-41f8-82f9-b512d3c13a47", 1, 1);
    yield return Gh1MigrationRule.Identity("ca6a48f4-b681-4989-b0c1-301a2929a84c", "00000000-1aa2-459a-8f00-991d220f6b2a", 1, 1);
    yield return Gh1MigrationRule
      .Identity(
        "47814a17-ca9e-4305-9400-3a9c8d71c19d",
        "00000000-f489-43de-8c76-a5d1bbfef871",
        1, 1)
      .AngleInput(1, 1);
    yield return Gh1MigrationRule
      .Identity(
        "9f6d85c9-1143-4538-bca7-69dcb11a74ef",
        "00000000-8892-4bde-9a9a-ea0f28918466",
        1, 1)
      .AngleInput(1, 1);
    // The second indices run 0, 1, 3, 5, 2, so index 4 on that side gets no pair and the order is
    // not kept.
    yield return new Gh1MigrationRule(
      "e45aa4a0-e40d-421c-a335-5185dd131836",
      "00000000-eb39-4db9-958d-eb697ee66cf8",
      new[] { (0, 0), (1, 1), (2, 3), (3, 5), (4, 2) },
      new[] { (0, 0) });
  }
}
