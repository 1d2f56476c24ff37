/*
 * Lists the rules that replace Grasshopper 1 components with Grasshopper 2 ones, as a sequence the
 * migration system reads through IMigrationTable. Each rule pairs a Grasshopper 1 id with a
 * Grasshopper 2 id. Explicit rules then list (Grasshopper 1 index, Grasshopper 2 index) pairs,
 * first for inputs and then for outputs, so an index missing from a list is not carried over. Some
 * rules are refined with chained calls that route an output through an extra object, fix an input
 * value or guard on an empty input. Several Grasshopper 1 components share one Grasshopper 2
 * target.
 */
namespace IntersectComponents.Migration;

using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using System;
using System.Collections.Generic;

/// <summary>
///     Maps Grasshopper 1 components to their Grasshopper 2 equivalents.
/// </summary>
public sealed class Gh1MigrationTable : IMigrationTable
{
    /// <summary>
    /// Id passed to every ViaOutput call that takes a Guid, so those routes all build the same kind
    /// of object.
    /// </summary>
    private static readonly Guid ParameterFromLocusId = new("00000000-909c-4f13-82d0-f628766a3372");

    /// <summary>
    /// As an iterator, this creates every rule afresh each time the sequence is enumerated, in the
    /// order written, and caches nothing.
    /// </summary>
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
        // Identity rules give only the two ids and two integers, in place of index pairs.
        yield return Gh1MigrationRule.Identity("b57bf805-046a-4360-ad76-51aeddfe9720", "00000000-497a-49a9-baf6-4c6fa9831368", 1, 1);

        yield return new Gh1MigrationRule(
            "904e4b56-484a-4814-b35f-aa4baf362117", "00000000-c339-491f-916b-9e4ba02bf584",
            [(0, 0), (1, 1)], [(0, 1)]);
        // The inputs cross over: Grasshopper 1 input 0 feeds Grasshopper 2 input 1, and input 1
        // feeds input 0. Outputs 0 and 1 move to 2 and 1.
        yield return new Gh1MigrationRule(
            "20ef81e8-df15-4a0c-acf1-993a7607cafb", "00000000-2f2e-46e1-af6e-6d791994b596",
            [(0, 1), (1, 0)], [(0, 2), (1, 1)]);
        // Shares its Grasshopper 2 target with the a834e823 rule further down, which adds a third
        // output routed through a Point2Parameter.
        yield return new Gh1MigrationRule(
            "ed0742f9-6647-4d95-9dfd-9ad17080ae9c", "00000000-b3a0-41fe-ba86-de42b04a6794",
            [(0, 0), (1, 1)], [(0, 2), (1, 1)]);
        yield return Gh1MigrationRule.Identity("4fe828e8-fa95-4cc5-9a8c-c33856ecc783", "00000000-845c-4944-941b-b539f5a01807", 2, 1);
        yield return Gh1MigrationRule.Identity("4439a51b-8d24-4924-b8e2-f77e7f8f5bec", "00000000-c906-401c-8898-c0bab8f7ec41", 4, 5);
        yield return Gh1MigrationRule.Identity("2168853c-acd8-4a63-9c9b-ecde9e239eae", "00000000-df9e-4d89-823b-66cd2c1c06fc", 1, 1);
        yield return Gh1MigrationRule.Identity("bb6c6501-0500-4678-859b-b838348981d1", "00000000-1790-4f37-9fc9-2d794f11b66a", 2, 1);
        yield return Gh1MigrationRule.Identity("88cff285-7f5e-41b3-96d5-9588ff9a52b1", "00000000-2bc7-4e0e-9515-20e2c9a67688", 4, 1);
        // Grasshopper 1 outputs 1 and 2 land on Grasshopper 2 outputs 2 and 3. The ViaOutput calls
        // then route outputs 1 and 2 through objects made from ParameterFromLocusId, with index
        // pair (0, 0) for one and (1, 0) for the other.
        yield return new Gh1MigrationRule(
            "84627490-0fb2-4498-8138-ad134ee4cb36", "00000000-9380-4952-85d2-2895b72008ff",
            [(0, 0), (1, 1)], [(0, 1), (1, 2), (2, 3)])
            .ViaOutput(1, ParameterFromLocusId, [(0, 0)])
            .ViaOutput(2, ParameterFromLocusId, [(1, 0)]);

        // This rule and the next map two Grasshopper 1 components to the same Grasshopper 2 target
        // with the same integers.
        yield return Gh1MigrationRule.Identity("0e3173b6-91c6-4845-a748-e45d4fdbc262", "00000000-525a-40fb-bbc2-8fe0723b4ca2", 2, 1);
        yield return Gh1MigrationRule.Identity("9396be03-8159-43bf-b3e7-2c86c8d04fc0", "00000000-525a-40fb-bbc2-8fe0723b4ca2", 2, 1);
        // Grasshopper 1 output 1 has no pair, so only outputs 0 and 2 are carried across.
        yield return new Gh1MigrationRule(
            "b7c12ed1-b09a-4e15-996f-3fa9f3f16b1c", "00000000-dd7f-42f8-9802-62a60efe4259",
            [(0, 0), (1, 1)], [(0, 0), (2, 2)]);
        // WithValue sets index 4, past the four mapped inputs, to 0. The next rule does the same
        // at index 3 after its three mapped inputs.
        yield return new Gh1MigrationRule(
            "cab92254-1c79-4e5a-9972-0a4412b35c88", "00000000-3f6c-4d21-9b8a-1c7e5a2d0e44",
            [(0, 0), (1, 1), (2, 2), (3, 3)], [(0, 0), (1, 2), (2, 3)])
            .WithValue(4, [0]);
        yield return new Gh1MigrationRule(
            "93d0dcbc-6207-4745-aaf7-fe57a880f959", "00000000-5b81-4e7a-8c2f-9d3a6f1b08c5",
            [(0, 0), (1, 1), (2, 2)], [(0, 0), (1, 2), (2, 3)])
            .WithValue(3, [0]);
        yield return Gh1MigrationRule.Identity("75d0442c-1aa3-47cf-bd94-457b42c16e9f", "00000000-74e3-4a6d-b70c-579d8b314135", 2, 3);
        yield return Gh1MigrationRule.Identity("4f3147f4-9fcd-4a7e-be0e-b1841caa5f97", "00000000-a666-4398-9a29-978ae0c50c1c", 2, 1);
        yield return Gh1MigrationRule.Identity("01e3991d-18bd-474f-9fbd-076a8700159f", "00000000-fd78-443b-b3ef-142ddab7c232", 3, 1);
        yield return Gh1MigrationRule.Identity("95aef4f6-66fc-477e-b8f8-32395a837831", "00000000-50f6-4e22-b08e-9f6a35f22d1c", 2, 1);
        yield return Gh1MigrationRule.Identity("afbf2fe0-4965-48d2-8470-9e991540093b", "00000000-0146-41b5-8957-a2d34e3b1c77", 2, 1);
        // Has the same Grasshopper 2 target as the next rule, but a different second integer.
        yield return Gh1MigrationRule.Identity("19632848-4b95-4e5e-9e86-b79b47987a46", "00000000-7970-4be1-8af5-141bed3084ec", 2, 2);
        yield return Gh1MigrationRule.Identity("0db45028-8e18-4f3b-9b11-3d5ca90e81f4", "00000000-7970-4be1-8af5-141bed3084ec", 2, 1);
        yield return Gh1MigrationRule.Identity("3b1ae469-0e9b-461d-8c30-fa5a7de8b7a9", "00000000-4bc5-44a0-b6d6-34d803fbd1f9", 2, 1);
        yield return Gh1MigrationRule.Identity("931e6030-ccb3-4a7b-a89a-99dcce8770cd", "00000000-aedb-464a-9732-b942a3e3051c", 1, 3);
        yield return Gh1MigrationRule.Identity("80e3614a-25ae-43e7-bb0a-760e68ade864", "00000000-246e-4a5a-9752-9d8eb887bd91", 2, 1);
        yield return Gh1MigrationRule.Identity("e03561f8-0e66-41d3-afde-62049f152443", "00000000-9d2a-4533-9248-aaf13ed57f66", 3, 1);
        yield return Gh1MigrationRule.Identity("859daa86-3ab7-49cb-9eda-f2811c984070", "00000000-9d2a-4533-9248-aaf13ed57f66", 3, 2);
        // The output list is empty, so no Grasshopper 1 output is carried over, while the two
        // inputs swap places.
        yield return new Gh1MigrationRule(
            "a72b0bd3-c7a7-458e-875d-09ae1624638c", "00000000-f3d5-492c-9de5-23b4a6a92b40",
            [(0, 1), (1, 0)], []);
        yield return Gh1MigrationRule.Identity("2ba64356-be21-4c12-bbd4-ced54f04c8ef", "00000000-7c4e-4b91-a83d-6f2e91d40a17", 2, 1);
        yield return Gh1MigrationRule.Identity("fab11c30-2d9c-4d15-ab3c-2289f1ae5c21", "00000000-29da-45c5-855f-259ec4fc1fac", 2, 1);
        yield return Gh1MigrationRule.Identity("5723c845-cafc-442d-a667-8c76532845e6", "00000000-ebe9-43ca-9a01-ac1091561392", 2, 1);
        yield return Gh1MigrationRule.Identity("ef6b26f4-f820-48d6-b0c5-85898ef8888b", "00000000-2c88-4dd8-b079-2bd5ec90f573", 2, 1);
        yield return Gh1MigrationRule.Identity("03f22640-ff80-484e-bb53-a4025c5faa07", "00000000-2c88-4dd8-b079-2bd5ec90f573", 2, 1);
        yield return Gh1MigrationRule.Identity("4bdc2eb0-24ed-4c90-a27b-a32db069eaef", "00000000-70e6-44dc-aa47-25761f1200eb", 2, 2);
        yield return Gh1MigrationRule.Identity("5b742537-9bcb-4f06-9613-866da5bf845e", "00000000-70e6-44dc-aa47-25761f1200eb", 2, 2);
        yield return Gh1MigrationRule.Identity("7db14002-c09c-4d7b-9f80-e4e2b00dfa1d", "00000000-72da-4b90-883c-b48bbfe768fa", 2, 1);
        yield return Gh1MigrationRule.Identity("f0b70e8e-7337-4ce4-a7bb-317fc971f918", "00000000-3c5f-481e-a97b-51e9b6fc131b", 2, 1);
        // This rule and the next are identical apart from the Grasshopper 1 id, and both swap
        // outputs 0 and 1.
        yield return new Gh1MigrationRule(
            "3eba04bc-00e8-416d-b58f-a3dc8b3e22e2", "00000000-2905-438a-b0c0-cb812b23d3aa",
            [(0, 0), (1, 1)], [(0, 1), (1, 0)]);
        yield return new Gh1MigrationRule(
            "916e7ebc-524c-47ce-8936-e50a09a7b43c", "00000000-2905-438a-b0c0-cb812b23d3aa",
            [(0, 0), (1, 1)], [(0, 1), (1, 0)]);
        // Inputs 0 and 1 swap. Grasshopper 1 output 0 is dropped, and outputs 1 and 2 shift down
        // to 0 and 1.
        yield return new Gh1MigrationRule(
            "bb2e13da-09ca-43fd-bef8-8d71f3653af9", "00000000-a578-44d2-a752-a514266f8155",
            [(0, 1), (1, 0), (2, 2)], [(1, 0), (2, 1)]);
        // The outputs rotate: 0 goes to 1, 1 goes to 2, and 2 goes back to 0.
        yield return new Gh1MigrationRule(
            "6d4b82a7-8c1d-4bec-af7b-ca321ba4beb1", "00000000-eb4b-43e5-ada1-c49bbc2712a0",
            [(0, 0), (1, 1)], [(0, 1), (1, 2), (2, 0)]);

        // Gh1GuardedMigrator wraps the rule so that migration also depends on index 2 being empty.
        // That is the one input the pairs skip, much as Gh1RegionMigrator checks its plane input
        // by hand.
        yield return new Gh1GuardedMigrator(new Gh1MigrationRule(
            "3092caf0-7cf9-4885-bcc0-e635d878832a", "00000000-3abb-4715-9429-dbb63b4abd59",
            [(0, 0), (1, 1)], [(0, 1), (1, 0)])).RequiringEmpty(2);
        // ViaOutput also accepts a factory, and this static lambda makes a new Point2Parameter
        // each time it is called, without capturing state.
        yield return new Gh1MigrationRule(
            "a834e823-ae01-44d8-9066-c138eeb6f391", "00000000-b3a0-41fe-ba86-de42b04a6794",
            [(0, 0), (1, 1)], [(0, 2), (1, 1), (2, 3)])
            .ViaOutput(2, static () => new Point2Parameter());

        // Combines both ViaOutput forms. The output pairs skip Grasshopper 1 output 3 and target
        // Grasshopper 2 outputs 1 to 4.
        yield return new Gh1MigrationRule(
            "68546dd0-aa82-471c-87e9-81cb16ac50ed", "00000000-2f2e-46e1-af6e-6d791994b596",
            [(0, 1), (1, 0)], [(0, 2), (1, 1), (2, 4), (4, 3)])
            .ViaOutput(2, static () => new Point2Parameter())
            .ViaOutput(4, ParameterFromLocusId, [(1, 0)]);

        // Keeps only Grasshopper 1 output 0, which moves to output 1.
        yield return new Gh1MigrationRule(
            "21b6a605-9568-4bf8-acc1-631565d609d7", "00000000-c617-4be6-bc1e-5e9a0c910cfa",
            [(0, 0), (1, 1)], [(0, 1)]);
        yield return Gh1MigrationRule.Identity("10434a15-da85-4281-bb64-a2b3a995b9c6", "00000000-8230-48da-99e4-642c8db832b0", 1, 1);
        yield return Gh1MigrationRule.Identity("88060a82-0bf7-46bb-9af8-bdc860cf7e1d", "00000000-6cdc-4c2e-b401-94190a544682", 1, 1);
    }
}
