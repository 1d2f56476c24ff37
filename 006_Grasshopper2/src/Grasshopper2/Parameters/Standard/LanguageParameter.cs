/*
 * Defines a parameter holding cultural language specifiers, ranked obscure in the Data group, with
 * constructors from a Nomen, from name strings or from an IReader. Beyond those it adds only its
 * icon. A migrator maps the listed Grasshopper1Id to a new language parameter.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System;

namespace Grasshopper2.Parameters.Standard {

  [IoId("00000000-6fe4-4a58-bba9-86c460ab3c77")]
  [Author("JohnS")]
  public class LanguageParameter : Parameter<Language> {
    public LanguageParameter()
    : base(
        new Nomen(
          "Language",
          "Cultural language. A linguistic culture specifier, encoding text sorting rules as well as number, date and currency formatting.",
          "Params",
          "Data",
          1,
          Rank.Obscure))
    {
    }

    public LanguageParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public LanguageParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    public LanguageParameter(IReader reader) : base(reader) {
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Language;
  }

  public sealed class LanguageParameterMigrator : IMigrateParameter {
    Guid IMigrateBase.Grasshopper1Id
      => new("7FA15783-70DA-485C-98C0-A099E6988C3E");

    /// <summary>
    /// The wrapper is ignored; the result is always a default language parameter, so nothing from
    /// the old object carries over.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new LanguageParameter();
  }
}
