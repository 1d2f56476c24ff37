/*
 * Lists the migrators that carry Grasshopper 1 components over to their new counterparts, one
 * object per yielded row. CreateMigrators builds them lazily. Most rows are Gh1MigrationRule
 * entries made from an old id, a new id and either two numbers or explicit index-pair lists. Some
 * rows chain further calls or are wrapped in Gh1GuardedMigrator. Two shared Guid fields supply the
 * extra target ids for some ViaOutput calls, and several old ids lead to the same new id with
 * different mappings.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;

namespace CurveComponents.Migration;

/// <summary>
/// Holds no instance state. Its only behaviour is the explicitly implemented CreateMigrators, so
/// callers reach it through an IMigrationTable reference rather than through the class itself.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable
{
  /// <summary>
  /// Passed to ViaOutput by three separate rules, so it lives in one field instead of repeated
  /// literals. It shares the all-zero first group used by every new id in the rows below.
  /// </summary>
  static readonly Guid ParameterFromLocusId = new("00000000-909c-4f13-82d0-f628766a3372");
  /// <summary>
  /// Used by a single ViaOutput call, on the rule that swaps its first two inputs. It sits beside
  /// ParameterFromLocusId so that both extra target ids are declared in one place.
  /// </summary>
  static readonly Guid HullProjectionId = new("00000000-c50c-47bb-96f1-7cc4c3fdd09d");

  /// <summary>
  /// An iterator: nothing runs until the sequence is enumerated, and each new enumeration
  /// re-executes the body and constructs fresh rule objects, so no migrator instance is shared
  /// between enumerations. Rows are produced in the written order.
  /// </summary>
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    // Pair lists in the rows below read as (old index, new index), the same shape the offset curve
    // migrator passes to TransferInputs. Identity rows take two plain numbers instead of lists.
    yield return Gh1MigrationRule.Identity("32c57b97-b653-47dd-b78f-121e89fdd01c", "00000000-a939-4b3d-b810-6a912a0dd394", 3, 1);
    yield return Gh1MigrationRule.Identity("30ce59ce-22a1-49ee-9e21-e6d16b3684a8", "00000000-fd40-4ae3-9440-7d23e2eb664e", 4, 1);
    yield return Gh1MigrationRule.Identity("14cf43b6-5eb9-460f-899c-bdece732213a", "00000000-e2d6-49b3-b3be-63e91f5d4dee", 4, 1);
    yield return Gh1MigrationRule.Identity("275671d4-3e87-40bd-8aff-8e6a5fdbb892", "00000000-a9c6-4cb1-8f08-50a66f112603", 4, 1);
    yield return Gh1MigrationRule.Identity("50b204ef-d3de-41bb-a006-02fba2d3f709", "00000000-5ebb-4d78-8803-627471e52f87", 3, 1);
    yield return Gh1MigrationRule.Identity("dcaa922d-5491-4826-9a22-5adefa139f43", "00000000-b57f-4934-af9d-5817edce706c", 4, 1);
    yield return Gh1MigrationRule.Identity("807b86e3-be8d-4970-92b5-f8cdcb45b06b", "00000000-391b-41f7-bae4-b1bf31c66a9e", 2, 1);
    yield return Gh1MigrationRule.Identity("d114323a-e6ee-4164-946b-e4ca0ce15efa", "00000000-1551-4a5f-bb5a-7c63251322bd", 3, 1);
    // Only old outputs 0 and 1 are paired, and old output 1 lands on new output 2, leaving new
    // output 1 without a pair.
    yield return new Gh1MigrationRule("323f3245-af49-4489-8677-7a2c73664077", "00000000-6610-4728-aeec-60497a11e26c", [(0, 0)], [(0, 0), (1, 2)]);
    // Inputs are reordered: old 1 goes to new 3, old 2 to new 1 and old 3 to new 2. A wire on the
    // old second input therefore ends on the new fourth.
    yield return new Gh1MigrationRule("d0a1b843-873d-4d1d-965c-b5423b35f327", "00000000-1d51-4fc7-93b2-a1877f144aa1", [(0, 0), (1, 3), (2, 1), (3, 2)], [(0, 0)]);
    yield return Gh1MigrationRule.Identity("424eb433-2b3a-4859-beaf-804d8af0afd7", "00000000-fa22-4441-94cb-f8e625c38513", 1, 3);
    // Old inputs 0 and 1 swap places, and old outputs 0 and 1 both pair with new output 0.
    // ViaOutput then receives output index 0, HullProjectionId and its own pair list.
    yield return new Gh1MigrationRule("9d0c5284-ea24-4f9f-a183-ef57fc48b5b8", "00000000-0c7b-4470-8b3b-8ad35745aa8f", [(0, 1), (1, 0)], [(0, 0), (1, 0), (2, 1)]).ViaOutput(0, HullProjectionId, [(1, 1), (0, 2)]);
    // Inputs swap as in the previous row, but the three outputs keep their positions. ViaOutput
    // works from output 1 with ParameterFromLocusId.
    yield return new Gh1MigrationRule("2dc44b22-b1dd-460a-a704-6462d6e91096", "00000000-78c5-440a-8c64-2bd929c0d26a", [(0, 1), (1, 0)], [(0, 0), (1, 1), (2, 2)]).ViaOutput(1, ParameterFromLocusId, [(1, 0)]);
    yield return Gh1MigrationRule.Identity("6b2a5853-07aa-4329-ba84-0a5d46b51dbd", "00000000-c1b0-4be2-be78-6887ec26b7d5", 2, 1);
    // Same new id as the row two below. The two rows differ in their old ids and in whether old
    // output 2 pairs with new output 3 or new output 4.
    yield return new Gh1MigrationRule("748f214a-bc64-4556-9da5-4fa59a30c5c7", "00000000-6bab-4648-98f4-e1866c438dd6", [(0, 0), (1, 1)], [(0, 0), (1, 1), (2, 3)]);
    // The lambda defers construction, so each call of the factory yields a new Point2Parameter
    // rather than one shared instance.
    yield return Gh1MigrationRule.Identity("ffe2dbed-9b5d-4f91-8fe3-10c8961ac2f8", "00000000-c051-4f8e-a371-5e98c1a6e2f7", 3, 2).ViaInput(1, () => new Point2Parameter());
    yield return new Gh1MigrationRule("6b7ba278-5c9d-42f1-a61d-6209cbd44907", "00000000-6bab-4648-98f4-e1866c438dd6", [(0, 0), (1, 1)], [(0, 0), (1, 1), (2, 4)]);
    yield return Gh1MigrationRule.Identity("95866bbe-648e-4e2b-a97c-7d04679e94e0", "00000000-458d-46c6-8d22-0b2e61fb0f80", 2, 2);
    yield return Gh1MigrationRule.Identity("23862862-049a-40be-b558-2418aacbd916", "00000000-2329-41a3-8814-7ef66d9eb7c6", 1, 2);
    yield return Gh1MigrationRule.Identity("e5c33a79-53d5-4f2b-9a97-d3d45c780edc", "00000000-a7b6-4c6b-86f7-fdfd443bd0be", 1, 3);
    yield return Gh1MigrationRule.Identity("c2e16ca3-9508-4fa4-aeb3-0b1f0ebb72e3", "00000000-5b91-4d1b-af61-80b562e2d8fa", 3, 2);
    yield return Gh1MigrationRule.Identity("269eaa85-9997-4d77-a9ba-4c58cb45c9d3", "00000000-c45d-4461-b414-9fae6d63d5e3", 2, 0);
    // This old id and the next both migrate to the same new id. Only this one adds the ViaOutput
    // step on index 2.
    yield return Gh1MigrationRule.Identity("2162e72e-72fc-4bf8-9459-d4d82fa8aa14", "00000000-f026-4bc0-9d46-37098f6b19fe", 3, 3).ViaOutput(2, ParameterFromLocusId, [(0, 0)]);
    yield return Gh1MigrationRule.Identity("93b1066f-060e-440d-a638-aae8cbe7acb7", "00000000-f026-4bc0-9d46-37098f6b19fe", 2, 2);
    yield return Gh1MigrationRule.Identity("1e531c08-9c80-46d6-8850-1b50d1dae69f", "00000000-6ca1-4252-938f-1fffc8e37132", 2, 2);
    yield return Gh1MigrationRule.Identity("fdc466a9-d3b8-4056-852a-09dba0f74aca", "00000000-6854-4e2c-a19d-2908e6983dba", 2, 2);
    yield return Gh1MigrationRule.Identity("11bbd48b-bb0a-4f1b-8167-fa297590390d", "00000000-d709-4236-83cd-7d5af8dafbf3", 1, 2);
    yield return Gh1MigrationRule.Identity("fc6979e4-7e91-4508-8e05-37c680779751", "00000000-e97e-4a5b-9a83-1e0a9d953b0d", 2, 2);
    // The rule is built first and then wrapped, so NegatingFlag is called on the
    // Gh1GuardedMigrator, not on the rule.
    yield return new Gh1GuardedMigrator(new Gh1MigrationRule("afb96615-c59a-45c9-9cac-e27acb1c7ca0", "00000000-8ab7-4c6a-beec-9fe060b32d85", [(0, 0)], [(0, 0), (1, 1)])).NegatingFlag(1, 1, true);
    yield return Gh1MigrationRule.Identity("62cc9684-6a39-422e-aefa-ed44643557b9", "00000000-a834-4fc4-9d2e-4ebf9b9ef4bf", 4, 1);
    // Inputs pass straight through while the two outputs swap: old output 0 feeds new output 1 and
    // old output 1 feeds new output 0.
    yield return new Gh1MigrationRule("ebd6c758-19ae-4d74-aed7-b8a0392ff743", "00000000-b904-4ce0-b0eb-51359976abaa", [(0, 0), (1, 1)], [(0, 1), (1, 0)]);
    yield return Gh1MigrationRule.Identity("1f798a28-9de6-47b5-8201-cac57256b777", "00000000-0377-40bb-9f76-46870e164a62", 1, 1);
    yield return Gh1MigrationRule.Identity("22990b1f-9be6-477c-ad89-f775cd347105", "00000000-f48a-46f8-9aec-c46b07030bc6", 2, 2);
    yield return Gh1MigrationRule.Identity("2f407944-81c3-4062-a485-276454ec4b8c", "00000000-e863-4fc1-9591-72cdb7c25b57", 2, 1).WithValue(2, false);
    // All three inputs keep their positions, but the single old output is paired with new output
    // 1, not 0.
    yield return new Gh1MigrationRule("c92cdfc8-3df8-4c4e-abc1-ede092a0aa8a", "00000000-c738-473f-8c25-d76bcc225f32", [(0, 0), (1, 1), (2, 2)], [(0, 1)]);
    yield return Gh1MigrationRule.Identity("6fb21315-a032-400e-a80f-248687f5507f", "00000000-848f-4189-bfaf-627d82a77c46", 2, 1);
    yield return new Gh1MigrationRule("a3f9f19e-3e6c-4ac7-97c3-946de32c3e8e", "00000000-f5ee-4d4e-bf24-09fa34d8d888", [(0, 0), (1, 3), (2, 1)], [(0, 0)]);
    yield return Gh1MigrationRule.Identity("c048ad76-ffcd-43b1-a007-4dd1b2373326", "00000000-0cd1-4818-8043-03f9513f579b", 2, 1);
    yield return Gh1MigrationRule.Identity("e8e00fbb-9710-4cfa-a60f-2aae50b79d06", "00000000-b901-4d63-a9aa-d2e07ca0b374", 4, 1);
    yield return new Gh1MigrationRule("8073a420-6bec-49e3-9b18-367f6fd76ac3", "00000000-73d3-4294-a4ee-4a5707fcc7a0", [(0, 0), (1, 2)], [(0, 0)]);
    // Old input 2 has no pair here, and it is the index AngleInput is called with, together with
    // 1.
    yield return new Gh1MigrationRule("6f0993e8-5f2f-4fc0-bd73-b84bc240e78e", "00000000-c1eb-49cf-b708-ec1cfa81e8ea", [(0, 0), (1, 2)], [(0, 0)]).AngleInput(2, 1);
    yield return Gh1MigrationRule.Identity("846470bd-4918-4d00-9388-7e022b2cba73", "00000000-1592-43df-b724-61518c31c788", 3, 1);
    yield return Gh1MigrationRule.Identity("a1c16251-74f0-400f-9e7c-5e379d739963", "00000000-7ff8-47a0-8cb6-10269002e543", 2, 2);
    yield return Gh1MigrationRule.Identity("4c4e56eb-2f04-43f9-95a3-cc46a14f495a", "00000000-2dc1-4223-9ebd-f20a3d8d7256", 2, 1);
    yield return Gh1MigrationRule.Identity("510c4a63-b9bf-42e7-9d07-9d71290264da", "00000000-2407-41ab-8703-e8be390af4c7", 3, 1);
    yield return Gh1MigrationRule.Identity("b9fde5fa-d654-4306-8ee1-6b69e6757604", "00000000-3276-4d7b-9805-72b39cb24779", 3, 1);
    // The expression text x+1 is handed over as a literal string together with index 3.
    yield return Gh1MigrationRule.Identity("282bf4eb-668a-4a2c-81af-2432ac863ddd", "00000000-9daa-4391-ae68-40931a0974bd", 4, 1).WithExpression(3, "x+1");
    yield return Gh1MigrationRule.Identity("dde71aef-d6ed-40a6-af98-6b0673983c82", "00000000-bf8e-455a-8d11-f53cc483bf52", 3, 1);
    yield return Gh1MigrationRule.Identity("1f8e1ff7-8278-4421-b39d-350e71d85d37", "00000000-fe3d-4111-8f8e-5b0f35c8e06f", 3, 1);
    // Uses the same input pairs as the offset curve migrator uses for curve, distance and plane.
    // New input 2 is left out of the pairs and is given the integer 5 through WithValue instead.
    yield return new Gh1MigrationRule("80e55fc2-933b-4bfb-a353-12358786dba8", "00000000-eb25-4796-aca2-2fdb22b46102", [(0, 0), (1, 1), (2, 4)], [(0, 0)]).WithValue(2, 5);
    yield return Gh1MigrationRule.Identity("b6f5cb51-f260-4c74-bf73-deb47de1bf91", "00000000-3a38-428b-ad92-eef80714bffa", 3, 1);
    yield return Gh1MigrationRule.Identity("69f3e5ee-4770-44b3-8851-ae10ae555398", "00000000-7c62-4f72-a9c3-7789b0b50405", 2, 1);
    yield return Gh1MigrationRule.Identity("5816ec9c-f170-4c59-ac44-364401ff84cd", "00000000-4969-4145-8949-9daeb51291c8", 1, 2);
    yield return Gh1MigrationRule.Identity("290cf9c4-0711-4704-851e-4c99e3343ac5", "00000000-3e43-4eac-9acc-9bca9c4ddb80", 2, 1);
    yield return Gh1MigrationRule.Identity("59e94548-cefd-4774-b3de-48142fc783fb", "00000000-45a2-4636-a5f9-7ff66626e0f3", 1, 3);
    yield return Gh1MigrationRule.Identity("71b5b089-500a-4ea6-81c5-2f960441a0e8", "00000000-6aaa-4a27-833e-f663e666b121", 2, 1);
    yield return Gh1MigrationRule.Identity("be298882-28c9-45b1-980d-7192a531c9a9", "00000000-0fb4-448c-a220-e243759f0f46", 2, 2);
    yield return Gh1MigrationRule.Identity("d7ee52ff-89b8-4d1a-8662-3e0dd391d0af", "00000000-79e3-4d70-8bc1-b4bd1078fa8e", 3, 1);
    yield return Gh1MigrationRule.Identity("8db16e9c-2816-4c95-939d-8fecdc30906f", "00000000-adca-48d7-90ab-ba3691e15e48", 2, 1).WithValue(2, false);
    yield return new Gh1MigrationRule("9333c5b3-11f9-423c-bbb5-7e5156430219", "00000000-e5f2-4bb2-bc90-f5612ea46648", [(0, 0), (1, 2), (2, 1), (3, 3)], [(0, 0)]);
    // This row and the next share a new id and the same two numbers. Only the old id differs.
    yield return Gh1MigrationRule.Identity("9bc98a1d-2ecc-407e-948a-09a09ed3e69d", "00000000-f2ff-4127-b855-a311524328fd", 3, 1);
    yield return Gh1MigrationRule.Identity("34493ef6-3dfb-47c0-b149-691d02a93588", "00000000-f2ff-4127-b855-a311524328fd", 3, 1);
    yield return Gh1MigrationRule.Identity("884646c3-0e70-4ad1-90c5-42601ee26450", "00000000-350f-4999-a3df-04b42681180b", 2, 2);
    yield return Gh1MigrationRule.Identity("42ad8dc1-b0c0-40df-91f5-2c46e589e6c2", "00000000-f1b1-4b80-bc96-832f52438027", 2, 1);
    yield return Gh1MigrationRule.Identity("2ad2a4d4-3de1-42f6-a4b8-f71835f35710", "00000000-808a-4862-ae81-785a8b4c959e", 2, 1);
    yield return new Gh1MigrationRule("922dc7e5-0f0e-4c21-ae4b-f6a8654e63f6", "00000000-ab6f-4c58-806d-0a44e5b73077", [(0, 0), (1, 2)], [(0, 0), (1, 1)]).AngleInput(2, 3);
    yield return Gh1MigrationRule.Identity("5c5fbc42-3e1d-4081-9cf1-148d0b1d9610", "00000000-b68e-4d01-95e9-6adfc001c609", 2, 1);
    yield return Gh1MigrationRule.Identity("429cbba9-55ee-4e84-98ea-876c44db879a", "00000000-8489-471e-a62b-5bb1b7f270fd", 2, 1);
    // Old output 2 has no pair and is not carried over. Old output 3 moves to new output 1, and
    // old output 1 moves to new output 2.
    yield return new Gh1MigrationRule("15128198-399d-4d6c-9586-1f65db3ce7bf", "00000000-89b3-4b4b-a125-3a363994d964", [(0, 0)], [(0, 0), (1, 2), (3, 1)]);
    yield return Gh1MigrationRule.Identity("ea0f0996-af7a-481d-8099-09c041e6c2d5", "00000000-f22f-41d8-816d-42e636b67e5b", 2, 2);
    yield return Gh1MigrationRule.Identity("d6d68c93-d00f-4cd5-ba89-903c7f6be64c", "00000000-18fe-4777-9017-69bbe30f901f", 2, 2);
    yield return Gh1MigrationRule.Identity("e0168047-c46a-48c6-8595-2fb3d8574f23", "00000000-9247-461a-8c01-6618d395fb11", 2, 2);
    yield return Gh1MigrationRule.Identity("dbe9fce4-b6b3-465f-9615-34833c4763bd", "00000000-ce42-4d4b-928d-c33da5ea3def", 2, 2);
    yield return Gh1MigrationRule.Identity("139619d2-8b18-47b6-b3b9-bf4fec0d6eb1", "00000000-4bf5-4cc2-83ca-dc65748b7ae6", 3, 1);
    // As with Point2Parameter above, the factory lambda gives each use its own Point3Parameter
    // instance.
    yield return new Gh1MigrationRule("aaa665bd-fd6e-4ccb-8d2c-c5b33072125d", "00000000-5148-4896-bbaf-29b99262cbe8", [(0, 0), (1, 1)], [(0, 0), (1, 1)]).ViaOutput(0, () => new Point3Parameter());
    // Shares its new id with an earlier Identity row. Here only old output 1 is paired, landing on
    // new output 0, so old output 0 is not carried over.
    yield return new Gh1MigrationRule("66d2a68e-2f1d-43d2-a53b-c6a4d17e627b", "00000000-fa22-4441-94cb-f8e625c38513", [(0, 0)], [(1, 0)]);
    yield return Gh1MigrationRule.Identity("46b5564d-d3eb-4bf1-ae16-15ed132cfd88", "00000000-13ee-463e-b333-6637209dd2d6", 3, 1);
    // Old inputs 0 and 1 stay in place. Old input 4 moves forward to new 2, and old inputs 2 and 3
    // shift up to new 3 and new 4.
    yield return new Gh1MigrationRule("5909dbcb-4950-4ce4-9433-7cf9e62ee011", "00000000-a6b0-4223-a2b5-0ab4e35e59dd", [(0, 0), (1, 1), (2, 3), (3, 4), (4, 2)], [(0, 0)]);
    // Old input 2 is missing from the pairs, and new inputs 1 and 3 receive none. Those are
    // exactly the indices named by the chained AngleInput(2, 3) and WithValue(1, 0).
    yield return new Gh1MigrationRule("2956d989-3599-476f-bc92-1d847aff98b6", "00000000-d5b8-4ac1-b718-f8e0e97a76fd", [(0, 0), (1, 2), (3, 4), (4, 5)], [(0, 0), (1, 1)]).AngleInput(2, 3).WithValue(1, 0);
    yield return Gh1MigrationRule.Identity("6b021f56-b194-4210-b9a1-6cef3b7d0848", "00000000-8ade-46bb-a617-f82c63fe3926", 3, 3).ViaOutput(2, ParameterFromLocusId, [(0, 0)]);
    // Targets the same new id as the previous row but pairs only index 0 on each side. The two
    // WithValue calls pass a double and a bool, so the method accepts values of different types.
    yield return new Gh1MigrationRule("ccc7b468-e743-4049-891f-299432545898", "00000000-8ade-46bb-a617-f82c63fe3926", [(0, 0)], [(0, 0)]).WithValue(1, 0.5).WithValue(2, true);
    // WithValue(3, 0) is applied to the inner rule before wrapping, and Requiring is then called
    // on the guard. New input 3 appears in no pair, so WithValue is its only source.
    yield return new Gh1GuardedMigrator(new Gh1MigrationRule("f73498c5-178b-4e09-ad61-73d172fa6e56", "00000000-9bfe-4eb8-a5f9-81b3e6816ffd", [(0, 0), (1, 1), (2, 2)], [(0, 0)]).WithValue(3, 0)).Requiring(3, 3);
  }
}
