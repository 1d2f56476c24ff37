using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace DataComponents.Migration;

/// <summary>
/// Migration rules that map Grasshopper 1 data components onto their Grasshopper 2 counterparts.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return Gh1MigrationRule.Identity("deffaf1e-270a-4c15-a693-9216b68afd4a", "00000000-a751-4a7e-83e0-a813d95711e2", 2, 0);
    yield return new Gh1MigrationRule("7991bc5f-8a01-4768-bfb0-a39357ac6b84", "00000000-0309-4c2c-814a-0ca512701d35", [(0, 0), (1, 2), (2, 3)], [(0, 0)]);
    yield return Gh1MigrationRule.Identity("946cb61e-18d2-45e3-8840-67b0efa26528", "00000000-24ee-4990-8e38-9f860c8e8f25", 1, 1);
    yield return Gh1MigrationRule.Identity("98c3c63a-e78a-43ea-a111-514fcf312c95", "00000000-8a84-4d0e-acb0-dbd4d5498f30", 1, 1);
    yield return Gh1MigrationRule.Identity("2cb4bf85-a282-464c-b42c-8e735d2a0a74", "00000000-8a84-4d0e-acb0-dbd4d5498f30", 1, 1);
    yield return Gh1MigrationRule.Identity("6568e019-f59c-4984-84d6-96bd5bfbe9e7", "00000000-1790-4c5e-b073-86e3c88b37c9", 2, 1);
    yield return new Gh1GuardedMigrator(Gh1MigrationRule.Identity("501aecbb-c191-4d13-83d6-7ee32445ac50", "00000000-1790-4c5e-b073-86e3c88b37c9", 2, 1)).WrappingIndex(2, 1, true);
    yield return Gh1MigrationRule.Identity("932b9817-fcc6-4ac3-b5fd-c0e8eeadc53f", "00000000-9af8-4255-ba16-a2e625ff62b8", 2, 1);
    yield return Gh1MigrationRule.Identity("df6d9197-9a6e-41a2-9c9d-d2221accb49e", "00000000-7dca-4d70-96d7-436c7693b7df", 1, 1);
    yield return Gh1MigrationRule.Identity("190d042c-2270-4bc1-81c0-4f90c170c9c9", "00000000-0d3f-4a60-b13f-b12506813ca0", 2, 1);
    yield return Gh1MigrationRule.Identity("81800098-1060-4e2b-80d4-17f835cc825f", "00000000-3795-4182-9a74-1e07fbfb885c", 2, 1);
    yield return Gh1MigrationRule.Identity("d8332545-21b2-4716-96e3-8559a9876e17", "00000000-35d2-4bca-8416-ce8b1bd505cc", 2, 2);
    yield return Gh1MigrationRule.Identity("dd8134c0-109b-4012-92be-51d843edfff7", "00000000-6c92-4555-937e-e9fb759b5e4b", 3, 1);
    yield return Gh1MigrationRule.Identity("e6e344aa-f45b-43d5-a2d9-9cf8e8e608dc", "00000000-6c92-4555-937e-e9fb759b5e4b", 2, 1);
    yield return new Gh1MigrationRule("b4d4235f-14ff-4d4e-a29a-b358dcd2baf4", "00000000-3dcb-46fd-b994-bf0313501e69", [(0, 1), (1, 0)], [(0, 0), (1, 1)]);
    yield return Gh1MigrationRule.Identity("f80cfe18-9510-4b89-8301-8e58faf423bb", "00000000-0c68-49c2-86dd-be1caecaa465", 2, 1);
    yield return Gh1MigrationRule.Identity("a13fcd5d-81af-4337-a32e-28dd7e23ae4c", "00000000-0c68-49c2-86dd-be1caecaa465", 1, 1);
    yield return Gh1MigrationRule.Identity("41aa4112-9c9b-42f4-847e-503b9d90e4c7", "00000000-8d25-4904-b556-94a981495ab2", 1, 1);
    yield return Gh1MigrationRule.Identity("87e1d9ef-088b-4d30-9dda-8a7448a17329", "00000000-8471-4f10-bc34-1ae10041e8b4", 1, 1);
    yield return Gh1MigrationRule.Identity("a759fd55-e6be-4673-8365-c28d5b52c6c0", "00000000-446b-4da6-b077-40eef35d3cb1", 2, 1);
    yield return Gh1MigrationRule.Identity("1edcc3cf-cf84-41d4-8204-561162cfe510", "00000000-0b31-4da6-88aa-8e41fc07944b", 3, 1);
    yield return Gh1MigrationRule.Identity("6e2ba21a-2252-42f4-8d3f-f5e0f49cc4ef", "00000000-93db-4e9b-b58d-69a782fba1fd", 2, 1);
    yield return new Gh1GuardedMigrator(Gh1MigrationRule.Identity("285ddd8a-5398-4a3e-b3c2-361025711a51", "00000000-93db-4e9b-b58d-69a782fba1fd", 2, 1)).WrappingIndex(2, 1, false);
    yield return Gh1MigrationRule.Identity("1817fd29-20ae-4503-b542-f0fb651e67d7", "00000000-d625-472d-b6e9-04aa3c32c5cc", 1, 1);
    yield return Gh1MigrationRule.Identity("46372d0d-82dc-4acb-adc3-25d1fde04c4e", "00000000-3651-4f83-9a50-a61153594e2f", 2, 1);
    yield return Gh1MigrationRule.Identity("3ff27857-b988-417a-b495-b24c733dbd00", "00000000-446b-4da6-b077-40eef35d3cb1", 2, 2);
    yield return new Gh1VariadicMigrator("0b6c5dac-6c93-4158-b8d1-ca3187d45f25", static () => new Filter.Merge(), false);
    yield return new Gh1VariadicMigrator("3cadddef-1e2b-4c09-9390-0e8f78f7609f", static () => new Filter.Merge(), false);
    yield return Gh1MigrationRule.Identity("5a93246d-2595-4c28-bc2d-90657634f92a", "00000000-aa32-43fb-a8f8-d6cc344eec67", 2, 1);
    yield return new Gh1VariadicMigrator("4356ef8f-0ca1-4632-9c39-9e6dcd2b9496", static () => new List.PickOrOmit(), true);
    yield return new Gh1VariadicMigrator("03b801eb-87cd-476a-a591-257fe5d5bf0f", static () => new List.PickOrOmit(), true);
    yield return Gh1MigrationRule.Identity("455925fd-23ff-4e57-a0e7-913a4165e659", "00000000-9c01-459a-a57f-ee8ab61629db", 2, 1);
    yield return Gh1MigrationRule.Identity("fac0d5be-e3ff-4bbb-9742-ec9a54900d41", "00000000-f625-4523-9d48-cb3918f3431a", 4, 2);
    yield return Gh1MigrationRule.Identity("2653b135-4df1-4a6b-820c-55e2ad3bc1e0", "00000000-8d07-415a-8ba8-e452351d4cf2", 5, 2);
    yield return Gh1MigrationRule.Identity("c40dc145-9e36-4a69-ac1a-6d825c654993", "00000000-0713-4f8c-ac75-04d7179ee324", 2, 1);
    yield return Gh1MigrationRule.Identity("bafac914-ede4-4a59-a7b2-cc41bc3de961", "00000000-dd8a-48b0-87d4-09a9f574c363", 3, 1);
    yield return Gh1MigrationRule.Identity("f3230ecb-3631-4d6f-86f2-ef4b2ed37f45", "00000000-aa54-4348-a25e-d9bb116246b7", 2, 2);
    yield return Gh1MigrationRule.Identity("6ec97ea8-c559-47a2-8d0f-ce80c794d1f4", "00000000-ef5a-4d61-b822-84bfbe046f5b", 1, 1);
    yield return Gh1MigrationRule.Identity("1d55b516-ceec-4bf1-8864-08c895ab2a70", "00000000-35d2-4bca-8416-ce8b1bd505cc", 2, 2);
    yield return Gh1MigrationRule.Identity("e3b1a10c-4d49-4140-b8e6-0b5732a26c31", "00000000-c6d8-48fd-a084-ce8070df93c5", 2, 1);
    yield return Gh1MigrationRule.Identity("d2461702-3164-4894-8c10-ed1fc4b52965", "00000000-4b2e-435b-8cac-1a3d7d0dd2d8", 2, 1);
    yield return Gh1MigrationRule.Identity("d4136a7b-7422-4660-9404-640474bd2725", "00000000-30fc-4d23-985d-b7d60f5e0a1c", 3, 1);
    yield return Gh1MigrationRule.Identity("2d61f4e0-47c5-41d6-a41d-6afa96ee63af", "00000000-20fc-4e2f-93bd-7d72887901fb", 1, 1);
    yield return Gh1MigrationRule.Identity("1303da7b-e339-4e65-a051-82c4dce8224d", "00000000-b818-466e-b205-1992ee534430", 1, 1);
    yield return Gh1MigrationRule.Identity("06b3086c-1e9d-41c2-bcfc-bb843156196e", "00000000-b818-466e-b205-1992ee534430", 1, 1);
    yield return new Gh1MigrationRule("fbcf0d42-c9a5-4ca5-8d5b-567fb54abc43", "00000000-35d2-4bca-8416-ce8b1bd505cc", [(0, 0), (1, 1)], [(0, 1), (1, 0)]);
    yield return Gh1MigrationRule.Identity("9ab93e1a-ebdf-4090-9296-b000cff7b202", "00000000-b269-440e-acfc-2c342f145153", 2, 2);
    yield return Gh1MigrationRule.Identity("d8b1e7ac-cd31-4748-b262-e07e53068afc", "00000000-49ab-43b6-bd0a-2788c0b99feb", 2, 2);
    yield return Gh1MigrationRule.Identity("5fa4e736-0d82-4af0-97fb-30a79f4cbf41", "00000000-698a-4508-8bd3-729073ce6982", 2, 1);
    yield return Gh1MigrationRule.Identity("4cfc0bb0-0745-4772-a520-39f9bf3d99bc", "00000000-7e6a-4909-84b3-74b820cbfc93", 2, 1);
    yield return Gh1MigrationRule.Identity("3a710c1e-1809-4e19-8c15-82adce31cd62", "00000000-3b56-491d-8896-d1b14c67b0ae", 2, 1);
    yield return Gh1MigrationRule.Identity("99bee19d-588c-41a0-b9b9-1d00fb03ea1a", "00000000-a856-430f-b2d1-3681c0a0b319", 1, 0);
    yield return Gh1MigrationRule.Identity("1177d6ee-3993-4226-9558-52b7fd63e1e3", "00000000-20fc-4e2f-93bd-7d72887901fb", 2, 1);
    yield return Gh1MigrationRule.Identity("b8e2aa8f-8830-4ee1-bb59-613ea279c281", "00000000-b69d-4bd8-aac9-b6008bad0f84", 2, 1);
    yield return new Gh1GuardedMigrator(Gh1MigrationRule.Identity("4fdfe351-6c07-47ce-9fb9-be027fb62186", "00000000-13f7-4289-9397-9f280756ac3f", 2, 1).WithExpression(1, "-x")).Requiring(2, true);
    yield return new Gh1GuardedMigrator(new Gh1MigrationRule("e2039b07-d3f3-40f8-af88-d74fed238727", "00000000-4309-4d30-b44f-56af12fd02a5", [(0, 0), (1, 1), (2, 2)], [(0, 0)])).WrappingIndex(3, 2, true).Emptying(1, 1);
    yield return new Gh1GuardedMigrator(new Gh1MigrationRule("7a218bfb-b93d-4c1f-83d3-5a0b909dd60b", "00000000-11d9-4337-b6cf-7d952d1bcd2a", [(0, 0), (1, 2), (2, 1)], [(0, 0)])).WrappingIndex(3, 1, false).Emptying(1, 2);
    yield return new Gh1VariadicMigrator("e7c80ff6-0299-4303-be36-3080977c14a1", static () => new Filter.Combine(), true);
  }
}
