namespace DisplayComponents.Migration;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;
using System;
using _interop = Grasshopper2.Interop;

/// <summary>
///     Migrates the Grasshopper 1 Split ARGB component, dropping its alpha output. When the Grasshopper 1 component was
///     set to output integers, each colour channel is scaled to 0 to 255 and rounded.
/// </summary>
public sealed class Gh1SplitArgbMigrator : IMigrateComponent
{
    /// <summary>
    /// The same Grasshopper 1 id is used for the identity and for the rule built below.
    /// </summary>
    private const string Gh1Id = "350f7d03-a48f-4121-bcee-328cfe1ed9ef";

    Guid IMigrateBase.Grasshopper1Id => new(Gh1Id);

    IDocumentObject IMigrateComponent.Migrate(_interop.IGH_Component component)
    {
        // Old output 0, the alpha channel, has no entry and is dropped. Red, green and blue move
        // to new outputs 0 to 2.
        var rule = new Gh1MigrationRule(Gh1Id, "00000000-221b-4a84-93c2-e7f5f3297ebe",
            [(0, 0)], [(1, 0), (2, 1), (3, 2)]);

        // A missing field is read as true, so integer scaling is the default. For example, 0.5
        // becomes round(127.5).
        if (Gh1Fields.Read(component, "m_integers", true))
        {
            for (var output = 0; output < 3; output++)
            {
                rule = rule.WithOutputExpression(output, "round(x*255)");
            }
        }

        return ((IMigrateComponent)rule).Migrate(component);
    }
}
