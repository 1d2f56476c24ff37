namespace Grasshopper2.UI.ContentBrowser;

///<summary>Descriptive name for getting the right size icons in the content manager</summary>
public enum ContentGridIconSize {
  ///<summary>Square pixel sizes.</summary>
  Small = 24,

  ///<summary>Square pixel sizes.</summary>
  Medium = 32,

  ///<summary>Square pixel sizes.</summary>
  Large = 48,
}
