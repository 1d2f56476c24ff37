/*
 * Lists rule-based migrators for a set of Grasshopper 1 components. Each rule pairs an old id with
 * a new id, gives index pairs for inputs and outputs, and may add fixed values, expressions,
 * dropped indices or a guarded requirement. Several old ids share a new id, so different old
 * components can become the same new component with different wiring. The iterator builds a fresh
 * set of migrators on each enumeration, and only as far as the caller reads.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;

namespace DisplayComponents.Migration
{
    public sealed class Gh1MigrationTable : IMigrationTable
    {
        /// <summary>
        /// Every entry is cast to IMigrateBase so that plain rules and guarded wrappers can share
        /// one sequence.
        /// </summary>
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "17af01a5-a846-4769-9478-de1df65a0afa",
                "00000000-93b6-4e50-b02b-081484c5b6e4",
                4,
                1);
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "31534405-6573-4be6-8bf8-262e55847a3a",
                "00000000-c648-4a8d-8aef-8671c811c0c0",
                2,
                1);
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "f151b0b9-cef8-4809-96fc-9b14f1c3a7b9",
                "00000000-4fb2-4915-ad70-4f7156a22d47",
                4,
                1);
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "595aded2-8916-402d-87a3-a825244bbe3d",
                "00000000-2c97-47af-8fbc-4e87070f1631",
                3,
                1);
            // This is one of two identity rules with a WithValue chained on; this one passes true
            // for index 1.
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "3fc08088-d75d-43bc-83cc-7a654f156cb7",
                "00000000-e564-4729-97ca-446c7a7e56d2",
                1,
                1).WithValue(1, true);
            // The pairs (0,1) and (1,0) swap the first two indices, while (0,0) keeps the single
            // output in place.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "33359c6d-984e-42f3-a869-0c3364ab33b6",
                "00000000-5cbd-497e-81b7-96a8fd72b391",
                new[]
                {
                    ValueTuple.Create(0, 1),
                    ValueTuple.Create(1, 0)
                },
                new[] { ValueTuple.Create(0, 0) });
            // This rule chains WithValue for index 1 with 0 and for index 2 with 2.
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "0ad9f1ab-2204-45bb-b282-474469e2fa7b",
                "00000000-6529-4e41-a3ae-7bf5b0e4beec",
                1,
                0).WithValue(1, 0).WithValue(2, 2);
            // Index 1 is absent from the pairs, which map 0 to 0 and 2 to 1, and Dropping(1) names
            // it; no output pairs are given. The expression Pow(2,(x-100)/2) gives 1 for x = 100,
            // 2 for x = 102 and 0.5 for x = 98.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "7376fe41-74ec-497e-b367-1ffe5072608b",
                "00000000-d09e-470d-99dc-9c51d87901b0",
                new[]
                {
                    ValueTuple.Create(0, 0),
                    ValueTuple.Create(2, 1)
                },
                System.Array.Empty<System.ValueTuple<int, int>>())
                .Dropping(1)
                .WithExpression(1, "Pow(2,(x-100)/2)");
            yield return (IMigrateBase)Gh1MigrationRule.Identity(
                "ebf4d987-09b9-4825-a735-cac3d4770c19",
                "00000000-e877-4626-abef-69587b640f6b",
                3,
                0);
            // Shares its new id with the entry above. Here old indices 0 to 2 keep their places
            // and old index 3 moves to 5.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "18564c36-5652-4c63-bb6f-f0e1273666dd",
                "00000000-e877-4626-abef-69587b640f6b",
                new[]
                {
                    ValueTuple.Create(0, 0),
                    ValueTuple.Create(1, 1),
                    ValueTuple.Create(2, 2),
                    ValueTuple.Create(3, 5)
                },
                System.Array.Empty<System.ValueTuple<int, int>>());
            // This entry and the next share a new id and the same swap of the first two indices.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "2a3f7078-2e25-4dd4-96f7-0efb491bd61c",
                "00000000-08e4-41b9-ab23-c36018777f94",
                new[]
                {
                    ValueTuple.Create(0, 1),
                    ValueTuple.Create(1, 0)
                },
                System.Array.Empty<System.ValueTuple<int, int>>());
            yield return (IMigrateBase)new Gh1MigrationRule(
                "11e95a7b-1e2c-4b66-bd95-fcad51f8662a",
                "00000000-08e4-41b9-ab23-c36018777f94",
                new[]
                {
                    ValueTuple.Create(0, 1),
                    ValueTuple.Create(1, 0)
                },
                System.Array.Empty<System.ValueTuple<int, int>>());
            // Uses the same new id as the identity rule with two WithValue calls, but maps only
            // index 0 and fixes only index 2, here to 0.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "cc14daa5-911a-4fcc-8b3b-1149bf7f2eeb",
                "00000000-6529-4e41-a3ae-7bf5b0e4beec",
                new[] { ValueTuple.Create(0, 0) },
                System.Array.Empty<System.ValueTuple<int, int>>()).WithValue(2, 0);
            // Old index 0 is left out of the pairs, which shift 1, 2 and 3 down to 0, 1 and 2.
            // Requiring names index 0 with 255. Each x/255 scales a value: 255 gives 1, and 128
            // gives about 0.502.
            yield return (IMigrateBase)new MigrationComponents.Core.Gh1GuardedMigrator(new Gh1MigrationRule(
                "49d2e200-b34e-4e1c-82a3-07feb4cb9378",
                "00000000-6106-4e61-b01b-beb122f6af46",
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                },
                new[] { ValueTuple.Create(0, 0) })
                .WithExpression(0, "x/255")
                .WithExpression(1, "x/255")
                .WithExpression(2, "x/255"))
                .Requiring(0, 255);
            // Same new id and pairs as the entry above, but with no expressions and 1.0 in place
            // of 255 for index 0.
            yield return (IMigrateBase)new MigrationComponents.Core.Gh1GuardedMigrator(new Gh1MigrationRule(
                "f35132c0-c298-4b9c-b446-42e960f52677",
                "00000000-6106-4e61-b01b-beb122f6af46",
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                },
                new[] { ValueTuple.Create(0, 0) }))
                .Requiring(0, 1.0);
            // The expression x*360 turns 0.25 into 90.
            yield return (IMigrateBase)new MigrationComponents.Core.Gh1GuardedMigrator(new Gh1MigrationRule(
                "5958a658-20c2-4a2b-86ba-4d1b81bf5348",
                "00000000-2f2f-4738-b195-91b4f3091271",
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                },
                new[] { ValueTuple.Create(0, 0) })
                .WithExpression(0, "x*360"))
                .Requiring(0, 1.0);
            // The reverse shape of the entry above: one input pair, and old outputs 1, 2 and 3
            // moved to 0, 1 and 2. The output expression x/360 maps 90 back to 0.25.
            yield return (IMigrateBase)new Gh1MigrationRule(
                "d84d2c2a-2813-4667-afb4-46642581e5f9",
                "00000000-a6b2-4669-880f-896e3160e236",
                new[] { ValueTuple.Create(0, 0) },
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                })
                .WithOutputExpression(0, "x/360");
            // Each x*100 multiplies by 100, so 0.25 becomes 25.
            yield return (IMigrateBase)new MigrationComponents.Core.Gh1GuardedMigrator(new Gh1MigrationRule(
                "77185dc2-2f18-469d-9686-00f5b6049195",
                "00000000-555e-4fdf-974b-7c86864685a1",
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                },
                new[] { ValueTuple.Create(0, 0) })
                .WithExpression(0, "x*100")
                .WithExpression(1, "x*100")
                .WithExpression(2, "x*100"))
                .Requiring(0, 1.0);
            // Same pairs, expressions and requirement as the entry above, with different ids.
            yield return (IMigrateBase)new MigrationComponents.Core.Gh1GuardedMigrator(new Gh1MigrationRule(
                "f922ed44-6e4a-44a0-8b4b-4b4a46bdfe29",
                "00000000-616e-41ec-b8d0-36c8c9403e20",
                new[]
                {
                    ValueTuple.Create(1, 0),
                    ValueTuple.Create(2, 1),
                    ValueTuple.Create(3, 2)
                },
                new[] { ValueTuple.Create(0, 0) })
                .WithExpression(0, "x*100")
                .WithExpression(1, "x*100")
                .WithExpression(2, "x*100"))
                .Requiring(0, 1.0);
        }
    }
}
