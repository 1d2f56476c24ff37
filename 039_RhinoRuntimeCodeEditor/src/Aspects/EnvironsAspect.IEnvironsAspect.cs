namespace Rhino.Runtime.Code.Editor.Aspects {
  using Rhino.Runtime.Code.Languages;

  public interface IEnvironsAspect : ISelectListAspect<IEnvironsItem> {
    LanguageSpec LanguageSpec { get; set;}
  }
}
