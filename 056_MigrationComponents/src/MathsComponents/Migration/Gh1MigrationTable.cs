/*
 * Declares the migration rules for the maths components as a flat table of yielded entries. Each
 * entry pairs a source id string with a second id that starts with eight zeros, and the section
 * comments name groups by that second id. Several source ids often share one such id. Most entries
 * use Gh1MigrationRule.Identity with two counts. The rest build a rule from explicit index-pair
 * arrays, and some chain WithValue, WithExpression, Dropping, AngleOutput or WithSortedOutput onto
 * the rule before it is yielded. No rule exists until CreateMigrators is enumerated through the
 * IMigrationTable interface.
 */
using Grasshopper2.Doc.Migration;

namespace MathsComponents.Migration;

/// <summary>
/// Sealed and without fields. Every enumeration of CreateMigrators therefore builds fresh rule
/// objects, and any two instances of the table produce the same rules.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable
{
  /// <summary>
  /// Implemented explicitly, so it can only be called through an IMigrationTable reference. As an
  /// iterator it runs lazily. Nothing is constructed until the sequence is enumerated, and each
  /// enumeration restarts from the top and yields rules in source order. A consumer that stops
  /// early never constructs the later rules.
  /// </summary>
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    // Functions
    yield return Gh1MigrationRule.Identity("d18db32b-7099-4eea-85c4-8ba675ee8ec3", "00000000-a9e2-4ef6-a4d8-a8f87f93757f", 2, 1);
    // A second source id for the same Functions target, with the same counts as the line above.
    // Identity is called once per source id rather than once with a list of ids.
    yield return Gh1MigrationRule.Identity("cae37d1c-8146-4e0b-9cf1-14cb3e337b94", "00000000-a9e2-4ef6-a4d8-a8f87f93757f", 2, 1);

    // 00000000-4df7-44d6-b140-3ab347045980 - Sets
    yield return Gh1MigrationRule.Identity("2c56ab33-c7cc-4129-886c-d5856b714010", "00000000-4df7-44d6-b140-3ab347045980", 2, 1);
    // In these early groups the sources come in pairs per target, and each pair uses the same two
    // counts.
    yield return Gh1MigrationRule.Identity("f4a20a34-97e6-4ff5-9b26-7f7ed7a1e333", "00000000-4df7-44d6-b140-3ab347045980", 2, 1);

    // 00000000-e4fe-4f60-b2b5-28a52b3047ca - Relations
    yield return Gh1MigrationRule.Identity("b8963bb1-aa57-476e-a20e-ed6cf635a49c", "00000000-e4fe-4f60-b2b5-28a52b3047ca", 2, 1);
    // This Relations target also receives the two entries under More partials, and all four use
    // the counts 2 and 1.
    yield return Gh1MigrationRule.Identity("3e6383e9-af39-427b-801a-19ca916160fa", "00000000-e4fe-4f60-b2b5-28a52b3047ca", 2, 1);

    // 00000000-5c63-43e7-8740-9f9a14ed2a45 - BSP
    yield return Gh1MigrationRule.Identity("9c85271f-89fa-4e9f-9f4a-d75802120ccc", "00000000-5c63-43e7-8740-9f9a14ed2a45", 2, 1);
    // This BSP target is shared with the AABB entry and with the explicit rule near the end that
    // sets 1 at index 0. Several different kinds of rule therefore feed this one id.
    yield return Gh1MigrationRule.Identity("ec875825-61e4-4c1c-a343-0e0cee0b321b", "00000000-5c63-43e7-8740-9f9a14ed2a45", 2, 1);

    // 00000000-8326-4921-af0d-9ef0d0d062b9 - OOBB
    yield return Gh1MigrationRule.Identity("57308b30-772d-4919-ac67-e86c18f3a996", "00000000-8326-4921-af0d-9ef0d0d062b9", 2, 1);
    // Both OOBB sources are plain Identity rules with the counts 2 and 1 and no extra values.
    yield return Gh1MigrationRule.Identity("532b722d-9368-42ee-b99d-64a4732ee99a", "00000000-8326-4921-af0d-9ef0d0d062b9", 2, 1);

    // 00000000-0530-4079-a40a-45150236966d - UVW
    yield return Gh1MigrationRule.Identity("0d1e2027-f153-460d-84c0-f9af431b08cb", "00000000-0530-4079-a40a-45150236966d", 2, 1);
    // The UVW pair follows the same pattern: Identity with the counts 2 and 1 and no adjustments.
    yield return Gh1MigrationRule.Identity("e9b807a3-dd48-4c2c-bada-e4f8e0edbbdb", "00000000-0530-4079-a40a-45150236966d", 2, 1);

    // 00000000-5da1-4a1b-b604-d47d53adc413 - De/Composition
    yield return Gh1MigrationRule.Identity("431bc610-8ae1-4090-b217-1a9d9c519fe2", "00000000-5da1-4a1b-b604-d47d53adc413", 2, 1).WithValue(2, true);

    // 00000000-2946-4798-96f3-83d092f99fd0 - ADD/SUB/MUL/DIV/POW
    yield return Gh1MigrationRule.Identity("78fed580-851b-46fe-af2f-6519a9d378e0", "00000000-2946-4798-96f3-83d092f99fd0", 2, 1);
    // This line sits under the ADD/SUB/MUL/DIV/POW heading, but it targets the Functions id used
    // by the first two entries, not the heading's id.
    yield return Gh1MigrationRule.Identity("60327ca4-c548-40e6-a11f-3c6759582f13", "00000000-a9e2-4ef6-a4d8-a8f87f93757f", 2, 1);

    // 00000000-99c2-4fa8-89a5-c05f2a1314d3 - Abs
    yield return Gh1MigrationRule.Identity("7986486c-621a-48fb-8f27-a28a22c91cc9", "00000000-99c2-4fa8-89a5-c05f2a1314d3", 1, 1);

    // 00000000-c83f-4be9-86af-3c5e0bb47ca5 - Remap
    yield return Gh1MigrationRule.Identity("f44b92b0-3b5b-493a-86f4-fd7408c3daf3", "00000000-c83f-4be9-86af-3c5e0bb47ca5", 1, 1);

    // 00000000-a38d-4cef-9d60-4eba6139729c - Triangle (f(a,b) -> f(a,b,c))
    yield return Gh1MigrationRule.Identity("116df248-630e-4045-8c81-58693d1ff3a4", "00000000-a38d-4cef-9d60-4eba6139729c", 2, 1);

    // 00000000-3ce9-4742-abfc-f9d523a795ba - Decompose Geometry at [0]: C0, C1, G0, G1
    yield return new Gh1MigrationRule("be715e4c-d6d8-447b-a9c3-6fea700d0b83", "00000000-3ce9-4742-abfc-f9d523a795ba", new[] { (0, 0) }, Array.Empty<(int, int)>())
      .AngleOutput(0, 3);
    // This is the second source for the Decompose Geometry target. The explicit rule above has one
    // input pair, no output pairs and AngleOutput(0, 3). This one uses Identity with the counts 1
    // and 2 instead. A third source further down reaches the same target with output pair (0, 2).
    yield return Gh1MigrationRule.Identity("1f384257-b26b-4160-a6d3-1dcd89b64acd", "00000000-3ce9-4742-abfc-f9d523a795ba", 1, 2);

    // 00000000-e7c5-4f62-882a-ab544f7c2138 - Dimension
    yield return Gh1MigrationRule.Identity("7d2a6064-51f0-45b2-adc4-f417b30dcd15", "00000000-e7c5-4f62-882a-ab544f7c2138", 1, 1);

    // 00000000-3ce9-4742-abfc-f9d523a795ba - Decompose Geometry at [2]: Eval
    yield return new Gh1MigrationRule("88fb33f9-f467-452b-a0e3-44bdb78a9b06", "00000000-3ce9-4742-abfc-f9d523a795ba", new[] { (0, 0) }, new[] { (0, 2) });

    // 00000000-ad95-446e-92cd-7183a6a5f2a0 - m (4x4 Matrix) IDENTITY
    yield return Gh1MigrationRule.Identity("d1a28e95-cf96-4936-bf34-8bf142d731bf", "00000000-ad95-446e-92cd-7183a6a5f2a0", 2, 1);

    // 00000000-3c77-4e3c-aa83-d816ad6addef - xT (4x4 Matrix) TRANSPOSE
    yield return Gh1MigrationRule.Identity("63d12974-2915-4ccf-ac26-5d566c3bac92", "00000000-3c77-4e3c-aa83-d816ad6addef", 2, 1);

    // 00000000-cd12-404a-93fc-bfcdf6a95769 - <> ~
    yield return Gh1MigrationRule.Identity("825ea536-aebb-41e9-af32-8baeb2ecb590", "00000000-cd12-404a-93fc-bfcdf6a95769", 1, 2);

    // 00000000-5c63-43e7-8740-9f9a14ed2a45 - AABB
    yield return Gh1MigrationRule.Identity("310e1065-d03a-4858-bcd1-809d39c042af", "00000000-5c63-43e7-8740-9f9a14ed2a45", 2, 1);

    // 00000000-8c44-424b-baa6-104432354047 - Averages
    yield return Gh1MigrationRule.Identity("75ef4190-91a2-42d9-a245-32a7162b0384", "00000000-8c44-424b-baa6-104432354047", 2, 1);

    // 00000000-3524-4f8f-b188-30849a88316a - Sets
    yield return Gh1MigrationRule.Identity("5db0fb89-4f22-4f09-a777-fa5e55aed7ec", "00000000-3524-4f8f-b188-30849a88316a", 2, 1);

    // 00000000-93c5-4c8c-9192-45be22cf79c7 - Integer Test
    yield return Gh1MigrationRule.Identity("a0a38131-c5fc-4984-b05d-34cf57f0c018", "00000000-93c5-4c8c-9192-45be22cf79c7", 1, 1);
    // Both Integer Test sources use the counts 1 and 1.
    yield return Gh1MigrationRule.Identity("80da90e3-3ea9-4cfe-b7cc-2b6019f850e3", "00000000-93c5-4c8c-9192-45be22cf79c7", 1, 1);

    // 00000000-5651-4d0d-8b42-73d4d19d7a31 - Num Sqrt -> Sqrt
    yield return Gh1MigrationRule.Identity("0b5c7fad-0473-41aa-bf52-d7a861dcaa29", "00000000-5651-4d0d-8b42-73d4d19d7a31", 2, 2).Dropping(2);

    // 00000000-f1e6-4eac-9cae-785550da3a10 - Factorial
    yield return Gh1MigrationRule.Identity("78669f9c-4fea-44fd-ab12-2a69eeec58de", "00000000-f1e6-4eac-9cae-785550da3a10", 3, 1);

    // 00000000-90e3-47e6-a3f9-ff42fb93ce14 Weighted Averages (3)
    yield return Gh1MigrationRule.Identity("cb2c7d3c-41b4-4c6d-a6bd-9235bd2851bb", "00000000-90e3-47e6-a3f9-ff42fb93ce14", 1, 1);

    // 00000000-1459-4e13-8f4c-f17ac2967b7a Fuzzy Logic -> Fuzzy
    yield return new Gh1MigrationRule("f217f873-92f1-47ae-ad71-ca3c5a45c3f8", "00000000-1459-4e13-8f4c-f17ac2967b7a", new[] { (0, 1), (1, 0) }, new[] { (0, 0), (1, 1) });

    // 00000000-2e0d-4ab3-9ec6-a13cbff9a78f
    yield return Gh1MigrationRule.Identity("54db2568-3441-4ae2-bcef-92c4cc608e11", "00000000-2e0d-4ab3-9ec6-a13cbff9a78f", 2, 1);

    // 00000000-f2ff-4834-bdf6-5afb1b3a2d7b
    yield return Gh1MigrationRule.Identity("e168ff6b-e5c0-48f1-b831-f6996bf3b459", "00000000-f2ff-4834-bdf6-5afb1b3a2d7b", 2, 1);

    // 00000000-a7fe-4edf-b07f-c55602ce3c88
    yield return Gh1MigrationRule.Identity("30d58600-1aab-42db-80a3-f1ea6c4269a0", "00000000-a7fe-4edf-b07f-c55602ce3c88", 2, 2);

    // 00000000-f2e4-4549-b6ed-364dbf1d4e8d & 00000000-f2e4-4549-b6ed-364dbf1d4e8e -> Plane, Plane/Point
    yield return Gh1MigrationRule.Identity("27d6f724-a701-4585-992f-3897488abf08", "00000000-f2e4-4549-b6ed-364dbf1d4e8d", 1, 1);
    // This is the second source for the ...8d target. The two target ids in this group differ only
    // in their final character, d versus e, and that character decides the destination.
    yield return Gh1MigrationRule.Identity("d0787f37-d976-48c9-a4b0-29d6c4059cf3", "00000000-f2e4-4549-b6ed-364dbf1d4e8d", 1, 1);
    // This is the first of three sources mapped to the ...8e target, each with the counts 1 and 1.
    yield return Gh1MigrationRule.Identity("23afc7aa-2d2f-4ae7-b876-bf366246b826", "00000000-f2e4-4549-b6ed-364dbf1d4e8e", 1, 1);
    yield return Gh1MigrationRule.Identity("8b62751f-6fb4-4d03-a238-11ad6db7483e", "00000000-f2e4-4549-b6ed-364dbf1d4e8e", 1, 1);
    // This is the last ...8e source; the next line returns to the ...8d target.
    yield return Gh1MigrationRule.Identity("bc4a27fc-cbb9-4802-bd4a-17ab33ad1826", "00000000-f2e4-4549-b6ed-364dbf1d4e8e", 1, 1);
    // Back on the ...8d target, but with the counts 2 and 1, where the other two ...8d sources use
    // 1 and 1.
    yield return Gh1MigrationRule.Identity("7ab8d289-26a2-4dd4-b4ad-df5b477999d8", "00000000-f2e4-4549-b6ed-364dbf1d4e8d", 2, 1);

    // 00000000-5a28-4b8f-9e8a-f71e5b276064 - Line
    yield return Gh1MigrationRule.Identity("5b850221-b527-4bd6-8c62-e94168cd6efa", "00000000-5a28-4b8f-9e8a-f71e5b276064", 1, 1);
    // This Line source, its neighbours and the one under More line settings all use the counts 1
    // and 1.
    yield return Gh1MigrationRule.Identity("bb64b2fb-f87a-432f-86f8-393f4ee21310", "00000000-5a28-4b8f-9e8a-f71e5b276064", 1, 1);
    yield return Gh1MigrationRule.Identity("74d95062-0bec-4a4e-9026-5141fca954a6", "00000000-5a28-4b8f-9e8a-f71e5b276064", 1, 1);

    // 00000000-c5e0-4b5e-8be7-2bb438e99dbf - Line/Point
    yield return Gh1MigrationRule.Identity("e44c1bd7-72cc-4697-80c9-02787baf7bb4", "00000000-c5e0-4b5e-8be7-2bb438e99dbf", 1, 1);
    // The second Line/Point source uses the same counts as the first.
    yield return Gh1MigrationRule.Identity("921775f7-bf22-4cfc-a4db-c415a56069c4", "00000000-c5e0-4b5e-8be7-2bb438e99dbf", 1, 1);

    // More line settings
    yield return Gh1MigrationRule.Identity("d9a6fbd2-2e9f-472e-8147-33bf0233a115", "00000000-5a28-4b8f-9e8a-f71e5b276064", 1, 1);

    // More partials
    yield return Gh1MigrationRule.Identity("481e1f0d-a945-4662-809d-f49d1a8f40bd", "00000000-5da1-4a1b-b604-d47d53adc413", 2, 1).WithValue(2, true);
    // WithValue(2, true) is the same boolean adjustment as on the first De/Composition entry. All
    // three sources for that target carry it.
    yield return Gh1MigrationRule.Identity("9ebccbb4-f3e3-4ee1-af31-2f301f2516f0", "00000000-5da1-4a1b-b604-d47d53adc413", 2, 1).WithValue(2, true);
    // Relations target again, with the same counts as the earlier Relations pair.
    yield return Gh1MigrationRule.Identity("035bf8a7-b9e0-4e37-b031-4567bc60d047", "00000000-e4fe-4f60-b2b5-28a52b3047ca", 2, 1);
    yield return Gh1MigrationRule.Identity("63fff845-7c61-4dfb-ba12-44d481b4bf0f", "00000000-e4fe-4f60-b2b5-28a52b3047ca", 2, 1);

    // Normal deviation
    yield return Gh1MigrationRule.Identity("a3371040-e552-4bc8-b0ff-10a840258e88", "00000000-7c09-46f9-aa88-8c49817f7173", 1, 1);

    // Integration
    yield return Gh1MigrationRule.Identity("96c8c5f2-5f8e-4bb3-b19f-eb61d9cefa46", "00000000-2946-4798-96f3-83d092f99fd0", 2, 1);

    // Percentual (new domain start)
    yield return Gh1MigrationRule.Identity("dd17d442-3776-40b3-ad5b-5e188b56bd4c", "00000000-93bd-49e1-8eeb-e256dadb705e", 1, 1);

    // Various Vector transforms/angles
    yield return Gh1MigrationRule.Identity("9624aeeb-f2a1-49da-b1c7-8789db217177", "00000000-3aa6-4658-b743-b3f44e18d6a8", 3, 1);
    // Three sources share this vector target, each with the counts 3 and 1.
    yield return Gh1MigrationRule.Identity("fa314286-867b-41fa-a7f6-3f474197bb81", "00000000-3aa6-4658-b743-b3f44e18d6a8", 3, 1);
    yield return Gh1MigrationRule.Identity("2fcc2743-8339-4cdf-a046-a1f17439191d", "00000000-3aa6-4658-b743-b3f44e18d6a8", 3, 1);

    // Frames to Plane
    yield return Gh1MigrationRule.Identity("ae840986-cade-4e5a-96b0-570f007d4fc0", "00000000-741d-4a04-8f21-9f0eb4f41550", 2, 2);

    // Num Expression - Parameters are deprecated
    yield return Gh1MigrationRule.Identity("2280dde4-9fa2-4b4a-ae2f-37d554861367", "00000000-2946-4798-96f3-83d092f99fd0", 1, 1).WithValue(1, 2);
    // Sets the same value, 2, at index 1 as the line above.
    yield return Gh1MigrationRule.Identity("0b0f1203-2ea8-4250-a45a-cca7ad2e5b76", "00000000-2946-4798-96f3-83d092f99fd0", 1, 1).WithValue(1, 2);
    // Sets 3 at index 1 where the two lines above set 2. These three sources differ only in that
    // value.
    yield return Gh1MigrationRule.Identity("7e3185eb-a38c-4949-bcf2-0e80dee3a344", "00000000-2946-4798-96f3-83d092f99fd0", 1, 1).WithValue(1, 3);

    // 00000000-2946-4798-96f3-83d092f99fd0
    yield return new Gh1MigrationRule("c717f26f-e4a0-475c-8e1c-b8f77af1bc99", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, Math.E);

    // Same shape as the rule above: input pair (0, 1), output pair (0, 0), and a value at index 0,
    // here 2 instead of Math.E.
    yield return new Gh1MigrationRule("7a1e5fd7-b7da-4244-a261-f1da66614992", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, 2);

    // Value 10 at index 0; otherwise identical to the two rules above.
    yield return new Gh1MigrationRule("2ebb82ef-1f90-4ac9-9a71-1fe0f4ef7044", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, 10);

    // Starts a second run of the same three values, Math.E, 2 and 10, on the same target for three
    // more source ids. The six rules in this block differ only in source id and value.
    yield return new Gh1MigrationRule("5f212b16-82a0-4699-be4c-11529a9810ae", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, Math.E);

    // Value 2, matching the second rule of the first run.
    yield return new Gh1MigrationRule("a8bc9c24-1bce-4b92-b7ba-abced2457c22", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, 2);

    // Value 10, closing the second run.
    yield return new Gh1MigrationRule("ed766861-662d-4462-90f6-29f87f8529cf", "00000000-2946-4798-96f3-83d092f99fd0", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, 10);

    // Same pair layout as the block above, but it targets the BSP id and sets 1 at index 0.
    yield return new Gh1MigrationRule("797d922f-3a1d-46fe-9155-358b009b5997", "00000000-5c63-43e7-8740-9f9a14ed2a45", new[] { (0, 1) }, new[] { (0, 0) })
      .WithValue(0, 1);

    // Gh1-Hoopsnake: Vector Angle, Normal, NormalDeviation, Perpendicular(/Frame?) - Vectors-*
    yield return Gh1MigrationRule.Identity("ad476cb7-b6d1-41c8-986b-0df243a64146", "00000000-bf72-43fd-a5c1-505d47ac7983", 1, 1);
    // Second source for this vector target, with the counts 1 and 1.
    yield return Gh1MigrationRule.Identity("5a22dc1a-907c-4e2f-b8da-0e496c4e25bb", "00000000-bf72-43fd-a5c1-505d47ac7983", 1, 1);

    // Gh1-Hoopsnake: Is Vector Parallel -- Num-Contx
    yield return Gh1MigrationRule.Identity("5b0be57a-31f5-4446-a11a-ae0d348bca90", "00000000-a234-4a8b-8bf5-c1537e97bd67", 1, 1);

    // Gh1-Hoopsnake: Color Alpha - Color-Alpha
    yield return Gh1MigrationRule.Identity("28124995-cf99-4298-b6f4-c75a8e379f18", "00000000-b96e-4067-b718-fb04f1103e84", 1, 1);

    // 4x4 Matrix
    yield return Gh1MigrationRule.Identity("0c80d9c0-d8b3-4817-b8e1-6214d443704b", "00000000-4df7-44d6-b140-3ab347045980", 2, 1);

    // Two input pairs, (0, 0) and (1, 2), and one output pair. WithValue puts 5 at index 1, which
    // no pair here lists as its second number. WithExpression attaches "x/2" to index 2, the
    // second number of pair (1, 2). WithSortedOutput applies to output index 0. Each builder call
    // returns the rule, so the chained result is what gets yielded.
    yield return new Gh1MigrationRule("bd96f893-d57b-4f04-90d0-dca0d72ff2f9", "00000000-f4b2-4552-b600-1109c0ccafad", new[] { (0, 0), (1, 2) }, new[] { (0, 0) })
      .WithValue(1, 5)
      .WithExpression(2, "x/2")
      .WithSortedOutput(0);

    // MinMax Box Corner - (Corner, Maximum)
    yield return Gh1MigrationRule.Identity("338666eb-14c5-4d9b-82e2-2b5be60655df", "00000000-3e46-4b3b-a86d-aedb3e3e32ff", 2, 1);

    // Planar Object Parameter
    yield return new Gh1MigrationRule("40177d8a-a35c-4622-bca7-d150031fe427", "00000000-b4b3-4651-8c82-4df0c7f1b9ba", new[] { (0, 0), (1, 1), (2, 3) }, new[] { (0, 2) })
      .WithExpression(3, "x/100");

    // Logarithm
    yield return Gh1MigrationRule.Identity("e64c5fb1-845c-4ab1-8911-5f338516ba67", "00000000-06b1-4252-8a12-f9d56f03b469", 3, 1)
      .WithExpression(2, "x-1");
  }
}
