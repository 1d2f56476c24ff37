/*
 * Defines plain-text languages for git dot files, INI, JSON and Markdown. Each language stores the
 * identity, capabilities and specifiers it is given. Its CreateCode returns a text code with a
 * starting title. Git codes start as '.gitignore'. The others use the default code title plus
 * '.ini', '.json' or '.md'. GitCode differs from plain TextCode only in choosing its syntax
 * language from its title.
 */
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa.Languages.Text;

namespace RhinoCodePlatform.PriviZa.Languages.Text
{
  public sealed partial class GitDotFileLanguage : Language<GitCode>
  {
    public override LanguageIdentity Id { get; }
    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }
    public GitDotFileLanguage(LanguageIdentity id,
        LanguageCapabilities capabilities,
        IEnumerable<ILanguageSpecifier> specifiers)
    {
      // The values are stored as given, with no null checks.
      Id = id;
      Capabilities = capabilities;
      Specifiers = specifiers;
    }

    public override GitCode CreateCode()
    {
      // New git codes start as '.gitignore', so they use the git syntax until their title becomes
      // '.gitconfig'.
      return new GitCode(this)
      {
        Title = @".gitignore"
      };
    }
  }

  public sealed class GitCode : TextCode
  {
    public GitCode(ILanguage lang)
      : base(lang)
    { }

    public override LanguageSpec GetSyntaxLanguageSpec()
    {
      // The title must match '.gitconfig' exactly; any other title, including a renamed one, falls
      // back to the language's own id.
      if(Title == ".gitconfig")
      {
        return LanguageSpec.Ini;
      }
      return Language.Id;
    }
  }

  public sealed partial class IniLanguage : Language<TextCode>
  {
    public override LanguageIdentity Id { get; }
    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }
    public IniLanguage(LanguageIdentity id,
        LanguageCapabilities capabilities,
        IEnumerable<ILanguageSpecifier> specifiers)
    {
      Id = id;
      Capabilities = capabilities;
      Specifiers = specifiers;
    }

    public override TextCode CreateCode()
    {
      // The suffix only shapes the starting title; the language identity comes from the
      // constructor.
      return new TextCode(this)
      {
        Title = Code.DefaultTitle + @".ini"
      };
    }
  }

  public sealed partial class JsonLanguage : Language<TextCode>
  {
    public override LanguageIdentity Id { get; }
    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }
    public JsonLanguage(LanguageIdentity id,
        LanguageCapabilities capabilities,
        IEnumerable<ILanguageSpecifier> specifiers)
    {
      Id = id;
      Capabilities = capabilities;
      Specifiers = specifiers;
    }

    public override TextCode CreateCode()
    {
      // The starting title is the shared default title with a '.json' suffix.
      return new TextCode(this)
      {
        Title = Code.DefaultTitle + @".json"
      };
    }
  }

  internal sealed partial class MarkdownLanguage : Language<TextCode>
  {
    public override LanguageIdentity Id { get; }
    public override LanguageCapabilities Capabilities { get; }
    public override sealed IEnumerable<ILanguageSpecifier> Specifiers { get; }
    public MarkdownLanguage(LanguageIdentity id,
        LanguageCapabilities capabilities,
        IEnumerable<ILanguageSpecifier> specifiers)
    {
      Id = id;
      Capabilities = capabilities;
      Specifiers = specifiers;
    }

    public override TextCode CreateCode()
    {
      // The starting title is the shared default title with a '.md' suffix.
      return new TextCode(this)
      {
        Title = Code.DefaultTitle + @".md"
      };
    }
  }
}
