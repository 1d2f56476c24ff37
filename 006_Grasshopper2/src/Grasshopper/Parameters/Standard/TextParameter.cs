/*
 * Text parameter that accepts any typed string as it is, and can force every output string to
 * lower or upper case after the base solution step. The casing choice is stored only when it
 * differs from None, and a missing key reads back as None. A separate upgrader maps the older
 * parameter id onto a new instance.
 */
using System;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-8449-47A1-BD31-A648532645EB")]
  public class TextParameter : Parameter<string>
  {
    public enum CasingBehaviour
    {
      None = 0,
      Lower,
      Upper,
    }

    public TextParameter()
     : base(
      new Nomen("Text", "Text. A sequence of textual characters with no additional formatting or type-setting.",
        "Params",
        "Data"))
    { }

    public TextParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TextParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      if (Casing != CasingBehaviour.None)
        writer.Integer32("Casing", (Int32)this.Casing);
    }
    public TextParameter(IReader reader)
    : base(reader)
    {
      if (reader.HasItem("Casing"))
        Casing = (CasingBehaviour)reader.Integer32("Casing");
      else
        Casing = CasingBehaviour.None;
    }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Text();
    #endregion

    #region Inputs
    /// <summary>
    /// Every string parses successfully and is passed through unchanged, including empty text.
    /// </summary>
    protected override bool TryParseTypedValue(string text, out string value)
    {
      value = text;
      return true;
    }
    #endregion

    #region Value models
    public CasingBehaviour Casing { get; set; }
    #endregion

    #region Values
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // The base result is taken first so that casing applies to the final tree. When Casing is
      // None, or the result is not a string tree, the data is returned as the base produced it.
      intermediateResult = base.ProcessResult(solution, intermediateResult);
      if (Casing != CasingBehaviour.None)
      if (intermediateResult.Tree() is not Tree<string> tree)
      { /* nothing to do. */ }
      else
      {
        // The casing uses invariant culture, so the output does not depend on the machine's
        // culture. For example, a Turkish culture would upper-case 'i' differently.
        tree = tree.ModifyTwigs(default, TwigCasing());
        intermediateResult.SetTree(tree);
      }
      return intermediateResult;
    }

    private Func<Twig<string>, Twig<string>> TwigCasing()
    {
      switch (Casing)
      {
        case CasingBehaviour.Lower:
          return twig => twig.Apply(t => t.ToLowerInvariant());
        case CasingBehaviour.Upper:
          return twig => twig.Apply(t => t.ToUpperInvariant());
        default:
          // Identity. ProcessResult skips None, so this branch is not reached from there.
          return twig => twig;
      }
    }
    #endregion

  }

  public sealed class TextParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");

    Doc.IDocumentObject
      Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      // The wrapper is not read, so the upgraded parameter starts with Casing None and default
      // settings.
      return new TextParameter();
    }
  }
}
