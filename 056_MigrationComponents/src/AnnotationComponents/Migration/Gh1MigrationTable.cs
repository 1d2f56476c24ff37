/*
 * Yields ten identity rules, each pairing a Grasshopper 1 id with one of three target ids declared
 * below, and builds them afresh on every enumeration.
 */
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;

namespace AnnotationComponents.Migration
{
  /// <summary>
  /// Maps the annotation components' Grasshopper 1 persistent identities onto those of their
  /// Grasshopper 2 counterparts, preserving connections across the migration.
  /// </summary>
  public sealed class Gh1MigrationTable : IMigrationTable
  {
    /// <inheritdoc/>
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators ()
    {
      // Each target id is shared by several Grasshopper 1 ids: four rules use ComponentId, four
      // use ParameterId and two use ListParamId.
      const string ComponentId = "00000000-32CF-47E5-881E-01EB9251B548";
      const string ParameterId = "00000000-6A1E-41E2-8123-49F7A41E205C";
      const string ListParamId = "00000000-A938-44E4-94E4-C3A24910B005";

      // These four rules all map onto ComponentId with the same trailing arguments 1 and 2.
      yield return Gh1MigrationRule.Identity ("2E205F24-9279-47B2-B414-D06DCD0B21A7", ComponentId, 1, 2);
      yield return Gh1MigrationRule.Identity ("C98C1666-5F29-4BB8-AAFD-BB5A708E8A95", ComponentId, 1, 2);
      yield return Gh1MigrationRule.Identity ("AB766B01-A3F5-4257-831A-FC84D7B288B4", ComponentId, 1, 2);
      yield return Gh1MigrationRule.Identity ("5D2FB801-2905-4A55-9D48-BBB22C73AD13", ComponentId, 1, 2);
      yield return Gh1MigrationRule.Identity ("C72D0184-BB99-4AF4-A629-4662E1C3D428", ParameterId, 1, 2);
      yield return Gh1MigrationRule.Identity ("FFDFCFC5-3933-4C38-B680-8BB530E243FF", ParameterId, 1, 2);

      // Only these two rules pass 1 and 1 as their trailing arguments, where every other rule
      // passes 1 and 2.
      yield return Gh1MigrationRule.Identity ("C75B62FA-0A33-4DA7-A5BD-03FD0068FD93", ListParamId, 1, 1);
      yield return Gh1MigrationRule.Identity ("675E31BF-1775-48D7-BB8D-76B77786DD53", ListParamId, 1, 1);

      // These two rules bring ParameterId's Grasshopper 1 sources to four, alongside the two
      // above.
      yield return Gh1MigrationRule.Identity ("224F7648-5956-4B26-80D9-8D771F3DFD5D", ParameterId, 1, 2);
      yield return Gh1MigrationRule.Identity ("4B5F79E1-C2B3-4B9C-B97D-470145A3CA74", ParameterId, 1, 2);
    }
  }
}
