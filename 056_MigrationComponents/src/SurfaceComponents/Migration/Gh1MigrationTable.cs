/*
 * Supplies Grasshopper 1 to Grasshopper 2 migration rules for surface components, yielded lazily
 * as IMigrateBase objects through the IMigrationTable interface. Each rule pairs a GH1 component
 * id with a GH2 target id. Plain rules come from Gh1MigrationRule.Identity with input and output
 * counts. Rules built with the constructor give explicit (GH1 index, GH2 index) pairs, inputs
 * first and outputs second. Fluent calls then add fixed values, value expressions, angle inputs or
 * parameter factories. Several GH1 ids share one GH2 target, so their rules differ only in how the
 * ports line up.
 */
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;

namespace SurfaceComponents.Migration;

/// <summary>
/// GH1 to GH2 migration rules for the surface components.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable
{
  /// <summary>
  /// Being an iterator, every enumeration builds fresh rule objects, so no rule instance is shared
  /// between callers.
  /// </summary>
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    // The two counts are the number of inputs and outputs carried over at unchanged positions;
    // here that is four inputs and one output.
    yield return Gh1MigrationRule.Identity("c77a8b3b-c569-4d81-9b59-1c27299a1c45", "00000000-bde0-43e0-8dbb-fd45d857402c", 4, 1);
    yield return Gh1MigrationRule.Identity("d51e9b65-aa4e-4fd6-976c-cef35d421d05", "00000000-1257-487f-b0ad-348766cd923a", 1, 1);
    // This and the next rule both target the same GH2 component and differ only in how many inputs
    // they carry.
    yield return Gh1MigrationRule.Identity("0bb3d234-9097-45db-9998-621639c87d3b", "00000000-2327-4de6-a9a0-64ee73dcf7dc", 2, 1);
    yield return Gh1MigrationRule.Identity("9d375779-649d-49f1-baaf-04560a51cd3d", "00000000-2327-4de6-a9a0-64ee73dcf7dc", 1, 1);
    // A single input feeding eight outputs.
    yield return Gh1MigrationRule.Identity("a10e8cdf-7c7a-4aac-aa70-ddb7010ab231", "00000000-8209-4842-90cc-64cb8865f014", 1, 8);
    yield return Gh1MigrationRule.Identity("af9cdb9d-9617-4827-bb3c-9efd88c76a70", "00000000-b8d3-41ef-895f-68fbb2a59923", 1, 1);
    yield return Gh1MigrationRule.Identity("d0a56c9e-2483-45e7-ab98-a450b97f1bc0", "00000000-a8c7-4230-84b4-da8dc07bcd89", 2, 1);
    // The pairs are (GH1 index, GH2 index): inputs 0 and 1 swap places, GH1 output 0 stays at 0,
    // and GH1 output 1 lands on GH2 output 2, so GH2 output 1 has no GH1 counterpart.
    yield return new Gh1MigrationRule("cdd5d441-3bad-4f19-a370-6cf180b6f0fa", "00000000-ea9d-4b7f-b3f5-90a29578c5d2", new[] { (0, 1), (1, 0) }, new[] { (0, 0), (1, 2) });
    yield return Gh1MigrationRule.Identity("1addcc85-b04e-46e6-bd4a-6f6c93bf7efd", "00000000-68e7-5aa0-5664-7bbfd7b168d4", 1, 1);
    yield return Gh1MigrationRule.Identity("ac750e41-2450-4f98-9658-98fef97b01b2", "00000000-d2c0-405a-86f7-0e641de5be5a", 1, 1);
    // This rule and the next map two different GH1 ids onto the same GH2 target with the same
    // shape.
    yield return Gh1MigrationRule.Identity("b648d933-ddea-4e75-834c-8f6f3793e311", "00000000-acbc-44e7-a69d-d2dda5760169", 1, 1);
    yield return Gh1MigrationRule.Identity("f6409a9c-3d2a-4b14-9f2c-e3c3f2cb72f8", "00000000-acbc-44e7-a69d-d2dda5760169", 1, 1);
    // The expression x is the migrated value of each input, so on inputs 1 to 3 a stored 0.5
    // becomes 1.0; input 0 is carried without change.
    yield return Gh1MigrationRule.Identity("28061aae-04fb-4cb5-ac45-16f3b66bc0a4", "00000000-162b-40a5-aabc-ce83488519f8", 4, 1)
      .WithExpression(1, "2*x").WithExpression(2, "2*x").WithExpression(3, "2*x");
    yield return Gh1MigrationRule.Identity("5c270622-ee80-45a4-b07a-bd8ffede92a2", "00000000-ea5e-4c16-beed-f5f02eaa9b78", 2, 1);
    // One input, three outputs.
    yield return Gh1MigrationRule.Identity("8248da39-0729-4e04-8395-267b3259bc2f", "00000000-3868-4372-b007-d4189cff65bc", 1, 3);
    yield return Gh1MigrationRule.Identity("5d192b90-1ae3-4439-bbde-b05976fc4ac3", "00000000-7989-00d8-dfee-80cd9c976d8d", 2, 1);
    yield return Gh1MigrationRule.Identity("db7d83b1-2898-4ef9-9be5-4e94b4e2048d", "00000000-9ba4-47d3-b456-17c6881d0795", 1, 4);
    // As in the next rule, two GH1 ids share this GH2 target with one input and two outputs.
    yield return Gh1MigrationRule.Identity("750520b2-c535-4763-90ed-099ab4784ca9", "00000000-9726-434c-84d6-c082cf8ed817", 1, 2);
    yield return Gh1MigrationRule.Identity("8d372bdc-9800-45e9-8a26-6e33c5253e21", "00000000-9726-434c-84d6-c082cf8ed817", 1, 2);
    // Outputs 0 and 1 keep their positions while GH1 output 2 moves to GH2 output 3. A static
    // lambda creates a Point2Parameter for output 2, and output 1 is marked to be shown.
    yield return new Gh1MigrationRule("5106bafc-d5d4-4983-83e7-7be3ed07f502", "00000000-506d-4f8c-8b37-587e793c4971", new[] { (0, 0), (1, 1), (2, 2) }, new[] { (0, 0), (1, 1), (2, 3) })
      .ViaOutput(2, static () => new Point2Parameter()).ShowingOutput(1);
    // Same mappings and output settings as the rule above, under a different GH1 id.
    yield return new Gh1MigrationRule("082976f0-c741-4df8-a1d4-89891bf8619f", "00000000-506d-4f8c-8b37-587e793c4971", new[] { (0, 0), (1, 1), (2, 2) }, new[] { (0, 0), (1, 1), (2, 3) })
      .ViaOutput(2, static () => new Point2Parameter()).ShowingOutput(1);
    // Only two outputs are carried, GH1 outputs 0 and 1 onto GH2 outputs 2 and 3. Output 0 is
    // hidden, output 2 is shown, and output 1 gets a Point2Parameter factory.
    yield return new Gh1MigrationRule("332378f4-acb2-43fe-8593-ed22bfeb2721", "00000000-506d-4f8c-8b37-587e793c4971", new[] { (0, 0), (1, 1), (2, 2) }, new[] { (0, 2), (1, 3) })
      .ViaOutput(1, static () => new Point2Parameter()).HidingOutput(0).ShowingOutput(2);
    yield return Gh1MigrationRule.Identity("79aa7f47-397c-4d3f-9761-aaf421bb7f5f", "00000000-96f6-4622-bc12-ca4fa0853182", 4, 1);
    yield return Gh1MigrationRule.Identity("36132830-e2ef-4476-8ea1-6a43922344f0", "00000000-f4a2-457b-bc35-81f917eda281", 4, 1);
    // Identity carries only inputs 0 to 2, so GH1 input 3 reaches GH2 input 3 only through
    // AngleInput, whose arguments are the GH1 and GH2 indices.
    yield return Gh1MigrationRule.Identity("64ff9813-8fe8-4708-ac9f-61b825213e83", "00000000-22ad-4f4d-be39-1e6d7cef96b0", 3, 2).AngleInput(3, 3);
    yield return Gh1MigrationRule.Identity("ff187e6a-84bc-4bb9-a572-b39006a0576d", "00000000-94f7-40b0-8d06-e7aeada00338", 3, 2);
    yield return Gh1MigrationRule.Identity("e4ff8101-73c9-4802-8c5d-704d8721b909", "00000000-77b7-42aa-9bd8-dbc718ebeb7e", 3, 2);
    yield return Gh1MigrationRule.Identity("13b40e9c-3aed-4669-b2e8-60bd02091421", "00000000-3f7b-426e-99db-a76813872b82", 4, 1);
    // WithValue sets a fixed false on GH2 input 2, which lies just past the two carried inputs;
    // the next two rules do the same.
    yield return Gh1MigrationRule.Identity("962034e9-cc27-4394-afc4-5c16e3447cf9", "00000000-3e59-4631-9ba2-38a49431d197", 2, 1).WithValue(2, false);
    yield return Gh1MigrationRule.Identity("38a5638b-6d01-4417-bf11-976d925f8a71", "00000000-fac6-4964-8e92-89b23d58bf56", 2, 1).WithValue(2, false);
    yield return Gh1MigrationRule.Identity("be6636b2-2f1a-4d42-897b-fdef429b6f17", "00000000-b660-4125-933f-48596ca862d1", 2, 1).WithValue(2, false);
    yield return Gh1MigrationRule.Identity("c3d1f2b8-8596-4e8d-8861-c28ba8ffb4f4", "00000000-cfea-4611-9f1c-9710eff45220", 2, 2);
    yield return Gh1MigrationRule.Identity("ce5963b4-1cea-4f71-acd2-a3c28ab85662", "00000000-5aae-471b-9ba6-e098bf15a15c", 3, 1);
    yield return Gh1MigrationRule.Identity("d4bc9653-c770-4bee-a31d-d120cbb75b39", "00000000-ea67-460a-a3ae-c859b75cd619", 1, 2);
    // Input 1 gets a Point2Parameter factory; the next rule does the same under another GH1 id
    // with the same GH2 target.
    yield return Gh1MigrationRule.Identity("d1d57181-d594-41e8-8efb-041e29f8a5ca", "00000000-2787-4703-8b0d-9b6d5123a7c6", 2, 2).ViaInput(1, static () => new Point2Parameter());
    yield return Gh1MigrationRule.Identity("21ca41ee-bc18-4ac8-ba20-713e7edf541e", "00000000-2787-4703-8b0d-9b6d5123a7c6", 2, 2).ViaInput(1, static () => new Point2Parameter());
    yield return Gh1MigrationRule.Identity("a7a41d0a-2188-4f7a-82cc-1a2c4e4ec850", "00000000-a57b-406c-bf41-a214df0ea382", 1, 1);
    yield return Gh1MigrationRule.Identity("d6b43673-55dd-4e2f-95c4-6c69a14513a6", "00000000-5c80-03f8-b180-5203a7c08fc8", 1, 3);
    // A stored zero on input 1 becomes -1 and any other value passes unchanged, so 0 turns into -1
    // while 3 stays 3.
    yield return Gh1MigrationRule.Identity("c0b3c6e9-d05d-4c51-a0df-1ce2678c7a33", "00000000-595e-42cd-97be-d8964eb1fc0e", 2, 1).WithExpression(1, "x == 0 ? -1 : x");
    yield return Gh1MigrationRule.Identity("71506fa8-9bf0-432d-b897-b2e0c5ac316c", "00000000-547b-451e-b037-f0c0edd817fb", 3, 1);
    yield return Gh1MigrationRule.Identity("b25c5762-f90e-4839-9fc5-74b74ab42b1e", "00000000-3622-4737-803b-8ab1c4144539", 2, 1);
    // GH2 output 0 has no source because GH1 outputs 1 and 2 shift down to GH2 outputs 0 and 1,
    // and GH1 output 0 is dropped.
    yield return new Gh1MigrationRule("b799b7c0-76df-4bdb-b3cc-401b1d021aa5", "00000000-ec9f-4e28-96d3-222c57c344cc", new[] { (0, 0), (1, 1) }, new[] { (1, 0), (2, 1) }).ViaInput(1, static () => new Point2Parameter());
    // Inputs 2 and 3 trade places; the rest stay in position.
    yield return new Gh1MigrationRule("adeadd58-4e28-46ed-853a-b590507d892e", "00000000-0b04-4c6d-a90e-22c06efd1f1a", new[] { (0, 0), (1, 1), (2, 3), (3, 2) }, new[] { (0, 0) });
    // Output 0 gets a SurfaceParameter factory instead of a point parameter.
    yield return Gh1MigrationRule.Identity("439a55a5-2f9e-4f66-9de2-32f24fec2ef5", "00000000-c0ce-457b-9911-584a63c3a1ee", 3, 1).ViaOutput(0, static () => new SurfaceParameter());
    // Inputs 0 and 1 swap and input 2 stays.
    yield return new Gh1MigrationRule("d8698126-0e91-4ae7-ba05-2490258573ea", "00000000-774c-40c0-ae54-a8d4f1474c21", new[] { (0, 1), (1, 0), (2, 2) }, new[] { (0, 0) });
    // GH1 output 0 is dropped and outputs 1 to 4 each move down by one.
    yield return new Gh1MigrationRule("404f75ac-5594-4c48-ad8a-7d0f472bbf8a", "00000000-94f7-4b4d-8615-bb44b2db54e9", new[] { (0, 0), (1, 1) }, new[] { (1, 0), (2, 1), (3, 2), (4, 3) }).ViaInput(1, static () => new Point2Parameter());
    yield return Gh1MigrationRule.Identity("d8d68c35-f869-486d-adf3-69ee3cc2d501", "00000000-573d-4510-bf08-3bdb7529a128", 4, 1);
    // Shares its target with the rule for 5d192b90 but also writes the value 1 to GH2 input 2.
    yield return Gh1MigrationRule.Identity("a1da39b7-6387-4522-bf2b-2eaee6b14072", "00000000-7989-00d8-dfee-80cd9c976d8d", 2, 1).WithValue(2, 1);
    yield return Gh1MigrationRule.Identity("847cf05e-e195-4bc7-b472-e05459b9792b", "00000000-471a-4e1b-8f99-0f97b461e4bb", 4, 1);
    yield return Gh1MigrationRule.Identity("6e5de495-ba76-42d0-9985-a5c265e9aeca", "00000000-b30b-4e1f-85b6-b1919e0d4076", 2, 1);
    yield return Gh1MigrationRule.Identity("dabc854d-f50e-408a-b001-d043c7de151d", "00000000-1f91-4999-b83c-03309ecd79f9", 2, 1);
    // Of the GH1 outputs, only output 2 is kept, becoming the single GH2 output 0.
    yield return new Gh1MigrationRule("b083c06d-9a71-4f40-b354-1d80bba1e858", "00000000-b758-4899-bdec-7d1d1dc49edb", new[] { (0, 0), (1, 1), (2, 2), (3, 3) }, new[] { (2, 0) });
    yield return new Gh1MigrationRule("e7ffb3af-2d77-4804-a260-755308bf8285", "00000000-3aab-4565-9a2e-56f1317ddc45", new[] { (0, 0) }, new[] { (2, 0) });
    yield return Gh1MigrationRule.Identity("c1a57c2a-11c5-4f77-851e-0a7dffef848e", "00000000-2edf-47ce-8cba-314b04068ae1", 1, 1);
    // GH1 output 0 goes to GH2 output 3. The next rule reaches the same target by carrying one
    // input and three outputs at unchanged positions.
    yield return new Gh1MigrationRule("7b5a1f3c-9d62-4e18-8c4a-1f0e6b2d93a7", "00000000-815a-4608-ada1-4f8b8e601f44", new[] { (0, 0) }, new[] { (0, 3) });
    yield return Gh1MigrationRule.Identity("2183c4c6-b5b3-45d2-9261-2096c9357f92", "00000000-815a-4608-ada1-4f8b8e601f44", 1, 3);
    yield return Gh1MigrationRule.Identity("f7486a8b-a1ed-4460-af15-1edd89506ec7", "00000000-bd46-4cab-a5dd-3beeb4553430", 3, 1);
    // This rule and the next target the same component; the next one also carries GH1 output 2 to
    // GH2 output 2.
    yield return new Gh1MigrationRule("cd9efa8f-0084-4d52-ab13-ad88ff22dc46", "00000000-1d7f-437f-9929-140c5c161de3", new[] { (0, 0) }, new[] { (0, 0) });
    yield return new Gh1MigrationRule("fc8ad805-2cbf-4447-b41b-50c0be591fcd", "00000000-1d7f-437f-9929-140c5c161de3", new[] { (0, 0) }, new[] { (0, 0), (2, 2) });
    yield return Gh1MigrationRule.Identity("5e33c760-adcd-4235-b1dd-05cf72eb7a38", "00000000-2435-479f-90bc-fb017ca41689", 2, 1);
    // Shares its target and input swap with the rule for cdd5d441, but all three outputs keep
    // their positions and output 1 gets a Point2Parameter factory.
    yield return new Gh1MigrationRule("4a9e9a8e-0943-4438-b360-129c30f2bb0f", "00000000-ea9d-4b7f-b3f5-90a29578c5d2", new[] { (0, 1), (1, 0) }, new[] { (0, 0), (1, 1), (2, 2) }).ViaOutput(1, static () => new Point2Parameter());
    yield return new Gh1MigrationRule("4139f3a3-cf93-4fc0-b5e0-18a3acd0b003", "00000000-1ff2-4d49-977b-0919b5d0375a", new[] { (0, 0), (1, 1) }, new[] { (1, 0), (2, 1) }).ViaInput(1, static () => new Point2Parameter());
    // Inputs rotate: GH1 input 0 goes to 1, 1 to 2 and 2 to 0, while input 3 stays.
    yield return new Gh1MigrationRule("75164624-395a-4d24-b60b-6bf91cab0194", "00000000-f7c2-4ec5-abf4-9363910318b6", new[] { (0, 1), (1, 2), (2, 0), (3, 3) }, new[] { (0, 0) });
    // Shares its target with the rule for 847cf05e but carries one input and sets GH2 input 4 to
    // true.
    yield return Gh1MigrationRule.Identity("f0e090d5-7c99-4bce-8830-6a0f1b311e63", "00000000-471a-4e1b-8f99-0f97b461e4bb", 1, 1).WithValue(4, true);
    yield return Gh1MigrationRule.Identity("fa92858a-a180-4545-ad4d-0dc644b3a2a8", "00000000-7890-6690-7b38-e1d28dd3f635", 1, 1);
    // Outputs 0 and 1 stay, and GH1 output 4 becomes GH2 output 2.
    yield return new Gh1MigrationRule("353b206e-bde5-4f02-a913-b3b8a977d4b9", "00000000-1551-43e1-956b-532bbf00ab79", new[] { (0, 0), (1, 1) }, new[] { (0, 0), (1, 1), (4, 2) }).ViaInput(1, static () => new Point2Parameter());
    yield return Gh1MigrationRule.Identity("f881810b-96de-4668-a95a-f9a6d683e65c", "00000000-f251-4329-a008-89e5d4616a42", 2, 1).ViaInput(1, static () => new Point2Parameter());

    // The identity rule is wrapped in Gh1GuardedMigrator, and Requiring(4, true) is set on the
    // wrapper, so the table yields the wrapper and not the bare rule.
    yield return new Gh1GuardedMigrator(Gh1MigrationRule.Identity("57b2184c-8931-4e70-9220-612ec5b3809a", "00000000-85ed-4a40-a698-ee89c3e42a68", 4, 1)).Requiring(4, true);
    // Same target as the rule for 353b206e, but it carries two inputs and three outputs at
    // unchanged positions.
    yield return Gh1MigrationRule.Identity("aa1dc107-70de-473e-9636-836030160fc3", "00000000-1551-43e1-956b-532bbf00ab79", 2, 3).ViaInput(1, static () => new Point2Parameter());
  }
}
