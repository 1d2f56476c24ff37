/*
 * Lists the rule based migrators for Grasshopper 1 vector components, one object per yield, each
 * pairing a Grasshopper 1 id with a Grasshopper 2 id. Most entries call Identity with two counts.
 * The rest pass explicit index pair lists, and some add AngleInput, AngleOutput or WithValue calls
 * on top. Several Grasshopper 2 ids are the target of more than one rule. The iterator is lazy, so
 * rules are built only as the caller walks the sequence.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using VectorComponents.Migration;

namespace VectorComponents.Migration
{
    /// <summary>
    /// Rule based migrations of Grasshopper 1 vector components onto their Grasshopper 2 counterparts.
    /// </summary>
    public sealed class Gh1MigrationTable : IMigrationTable
    {
        /// <summary>
        /// Across this table, an index handled by AngleInput or AngleOutput never also appears in
        /// the plain pair list, so each position is carried by one path only.
        /// </summary>
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return Gh1MigrationRule.Identity(
              "9ce34996-d8c6-40d3-b442-1a7c8c093614", "00000000-4bd3-431a-a150-063ba61f63fa", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "e76040ec-3b91-41e1-8e00-c74c23b89391", "00000000-a976-401e-84cd-b9a4e7194ccd", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "2318aee8-01fe-4ea8-9524-6966023fc622", "00000000-2afe-465f-8a4b-0941212a6c37", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "6ec39468-dae7-4ffa-a766-f2ab22a2c62e", "00000000-ddc3-47ff-a618-05404e9d7971", 2, 1);

            // The output list is empty, and both outputs are paired by AngleOutput instead: 0 with
            // 0 and 1 with 1.
            yield return new Gh1MigrationRule(
              "b464fccb-50e7-41bd-9789-8438db9bea9f", "00000000-cbdf-45df-8769-d015dcf6db92",
              new[] { (0, 0), (1, 1) }, Array.Empty<(int, int)>()).AngleOutput(0, 0).AngleOutput(1, 1);

            // A second Grasshopper 1 id with the identical rule and the same Grasshopper 2 target
            // as the entry above.
            yield return new Gh1MigrationRule(
              "152a264e-fc74-40e5-88cc-d1a681cd09c3", "00000000-cbdf-45df-8769-d015dcf6db92",
              new[] { (0, 0), (1, 1) }, Array.Empty<(int, int)>()).AngleOutput(0, 0).AngleOutput(1, 1);

            yield return Gh1MigrationRule.Identity(
              "571ca323-6e55-425a-bf9e-ee103c7ba4b9", "00000000-9e04-45d2-837d-e74c5520f5af", 2, 2);

            // Same Grasshopper 2 target as the entry above, but with a first count of three
            // instead of two.
            yield return Gh1MigrationRule.Identity(
              "446014c4-c11c-45a7-8839-c45dc60950d6", "00000000-9e04-45d2-837d-e74c5520f5af", 3, 2);

            yield return Gh1MigrationRule.Identity(
              "bc3e379e-7206-4e7b-b63a-ff61f4b38a3e", "00000000-f1a6-46d4-a196-520f0985cd4f", 3, 1);

            yield return Gh1MigrationRule.Identity(
              "3581f42a-9592-4549-bd6b-1c0fc39d067b", "00000000-b15a-45b0-bcc2-10631a570cc6", 3, 1);

            yield return Gh1MigrationRule.Identity(
              "8a5aae11-8775-4ee5-b4fc-db3a1bd89c2f", "00000000-abeb-4f0f-adfb-d01588988845", 4, 1);

            yield return Gh1MigrationRule.Identity(
              "6eaffbb2-3392-441a-8556-2dc126aa8910", "00000000-28a5-4b88-8621-446b45b53caf", 2, 3);

            yield return Gh1MigrationRule.Identity(
              "9abae6b7-fa1d-448c-9209-4a8155345841", "00000000-56a6-4f0c-bee7-d268169d91d2", 1, 3);

            yield return Gh1MigrationRule.Identity(
              "3cd2949b-4ea8-4ffb-a70c-5c380f9f46ea", "00000000-2198-4957-8e6a-3055d45f98e1", 1, 4);

            yield return Gh1MigrationRule.Identity(
              "670fcdba-da07-4eb4-b1c1-bfa0729d767d", "00000000-71c4-4fcb-bae8-e9b0213988f3", 2, 3);

            yield return Gh1MigrationRule.Identity(
              "a50fcd4a-cf42-4c3f-8616-022761e6cc93", "00000000-f2a4-416a-ac67-cd1348033314", 1, 3);

            yield return Gh1MigrationRule.Identity(
              "93b8e93d-f932-402c-b435-84be04d87666", "00000000-e9e2-4ab0-b3de-831b9afbe05a", 2, 1);

            // Inputs pair straight across while the outputs cross over, 0 with 1 and 1 with 0.
            yield return new Gh1MigrationRule(
              "a7c9f738-f8bd-4f64-8e7f-33341183e493", "00000000-25c7-414a-b6d4-ddd9789a33af",
              new[] { (0, 0), (1, 1) }, new[] { (0, 1), (1, 0) });

            yield return Gh1MigrationRule.Identity(
              "d788ad7f-6d68-4106-8b2f-9e55e6e107c0", "00000000-4b0e-4620-84b1-417496f41352", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "ccc3f2ff-c9f6-45f8-aa30-8a924a9bda36", "00000000-a16a-4f17-93fe-c4a094012b1e", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "c98a6015-7a2f-423c-bc66-bdc505249b45", "00000000-e116-4b8f-bbc7-667bf45feb1b", 3, 1);

            // Here the inputs cross over instead. The outputs pair 0 and 2 straight across, with 1
            // left out of the list.
            yield return new Gh1MigrationRule(
              "b075c065-efda-4c9f-9cc9-288362b1b4b9", "00000000-a95a-4c4a-9a26-6085c0bfa96e",
              new[] { (0, 1), (1, 0) }, new[] { (0, 0), (2, 2) });

            // Same Grasshopper 2 target and counts as an earlier Identity entry in this table.
            yield return Gh1MigrationRule.Identity(
              "5f127fa4-ca61-418e-bb2d-e3739d900f1f", "00000000-71c4-4fcb-bae8-e9b0213988f3", 2, 3);

            yield return Gh1MigrationRule.Identity(
              "33bfc73c-19b2-480b-81e6-f3523a012ea6", "00000000-d468-4bd8-b335-21a640bdd819", 1, 2);

            yield return Gh1MigrationRule.Identity(
              "cfb6b17f-ca82-4f5d-b604-d4f69f569de3", "00000000-b4aa-4290-b169-3cfb137644fd", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "3a0c7bda-3d22-4588-8bab-03f57a52a6ea", "00000000-5440-41de-b652-eab02452caa0", 2, 1);

            yield return Gh1MigrationRule.Identity(
              "75eec078-a905-47a1-b0d2-0934182b1e3d", "00000000-b59b-4322-b73c-41b82b9dd64f", 2, 1);

            // The plain pairs are 0 with 3, 2 with 1 and 3 with 2, and AngleInput adds 1 with 0,
            // so all four positions on each side are covered once.
            yield return new Gh1MigrationRule(
              "23603075-be64-4d86-9294-c3c125a12104", "00000000-bdeb-494d-97cf-1b6503c18908",
              new[] { (0, 3), (2, 1), (3, 2) }, new[] { (0, 0) }).AngleInput(1, 0);

            yield return Gh1MigrationRule.Identity(
              "81f6afc9-22d9-49f0-8579-1fd7e0df6fa6", "00000000-7239-45f1-908b-4605e3529f10", 2, 2);

            // Every input pair shifts by one position (0 with 3, 1 with 0, 2 with 1 and 3 with 2).
            // The target is the same as an earlier Identity entry with a first count of four.
            yield return new Gh1MigrationRule(
              "aa333235-5922-424c-9002-1e0b866a854b", "00000000-abeb-4f0f-adfb-d01588988845",
              new[] { (0, 3), (1, 0), (2, 1), (3, 2) }, new[] { (0, 0) });

            // Only 0 and 3 use the plain list; AngleInput pairs 1 with 0 and 2 with 1.
            yield return new Gh1MigrationRule(
              "a435f5c8-28a2-43e8-a52a-0b6e73c2e300", "00000000-86ed-4f7a-ae5f-ba1f550a3e52",
              new[] { (0, 3), (3, 2) }, new[] { (0, 0) }).AngleInput(1, 0).AngleInput(2, 1);

            // Three inputs pair straight across, while the outputs pair 0 with 0 and 1 with 2.
            yield return new Gh1MigrationRule(
              "5184b8cb-b71e-4def-a590-cd2c9bc58906", "00000000-97ed-4ebd-8b98-c3a3f8ec6714",
              new[] { (0, 0), (1, 1), (2, 2) }, new[] { (0, 0), (1, 2) });

            yield return Gh1MigrationRule.Identity(
              "902289da-28dc-454b-98d4-b8f8aa234516", "00000000-801d-43e6-a3e4-2d3bcd04aebb", 2, 3);

            yield return Gh1MigrationRule.Identity(
              "d5788074-d75d-4021-b1a3-0bf992928584", "00000000-1dff-45db-866d-8081830136cd", 1, 1);

            // AngleInput adds the pair 2 with 2, an index past the first count of two passed to
            // Identity.
            yield return Gh1MigrationRule.Identity(
              "b6d7ba20-cf74-4191-a756-2216a36e30a7", "00000000-2fa1-42a1-8cae-8de989277c44", 2, 1).AngleInput(2, 2);

            // The same pattern with a first count of one, where AngleInput pairs 1 with 1.
            yield return Gh1MigrationRule.Identity(
              "f6f14b09-6497-4564-8403-09e4eb5a6b82", "00000000-3d01-442e-b79c-c630a3741389", 1, 1).AngleInput(1, 1);

            yield return Gh1MigrationRule.Identity(
              "59aaebf8-6654-46b7-8386-89223c773978", "00000000-008c-4af8-8ef8-010b6311a901", 2, 2);

            yield return Gh1MigrationRule.Identity(
              "4e86ba36-05e2-4cc0-a0f5-3ad57c91f04e", "00000000-5868-4065-9c7f-78950fa2e4af", 1, 2);

            // Output 2 is the only plain pair; outputs 0 and 1 go through AngleOutput.
            yield return new Gh1MigrationRule(
              "61647ba2-31eb-4921-9632-df81e3286f7d", "00000000-cd71-4eab-87fd-21f831ab7e07",
              new[] { (0, 0), (1, 1) }, new[] { (2, 2) }).AngleOutput(0, 0).AngleOutput(1, 1);

            // WithValue attaches the array { 1.0 } at index 1, past the first count of one. The
            // target is shared with an earlier entry that uses a first count of two.
            yield return Gh1MigrationRule.Identity(
              "d2da1306-259a-4994-85a4-672d8a4c7805", "00000000-ddc3-47ff-a618-05404e9d7971", 1, 1)
              .WithValue(1, new object[] { 1.0 });

            yield return Gh1MigrationRule.Identity(
              "79f9fbb3-8f1d-4d9a-88a9-f7961b1012cd", "00000000-423d-4109-b2ac-8acb84e7a6e4", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "d3d195ea-2d59-4ffa-90b1-8b7ff3369f69", "00000000-704f-48c6-a251-78576e507179", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "9103c240-a6a9-4223-9b42-dbd19bf38e2b", "00000000-6a5e-44e1-b37f-fa3e473bb951", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "56b92eab-d121-43f7-94d3-6cd8f0ddead8", "00000000-2a71-4e16-b773-cd8282ff692d", 3, 1);

            yield return Gh1MigrationRule.Identity(
              "17b7152b-d30d-4d50-b9ef-c9fe25576fc2", "00000000-f398-4b41-83d3-8c849a45f7f7", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "8cc3a196-f6a0-49ea-9ed9-0cb343a3ae64", "00000000-4649-4a59-828f-28d8ebd1fa73", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "fad344bc-09b1-4855-a2e6-437ef5715fe3", "00000000-e1a5-4b19-9d20-710b88ac8f12", 1, 1);

            yield return Gh1MigrationRule.Identity(
              "f1ea5a4b-1a4f-4cf4-ad94-1ecfb9302b6e", "00000000-bdbc-4737-a6a1-06f1520caece", 3, 1);
        }
    }
}
