/*
 * Localizes text through a replaceable delegate that by default returns the English text.
 */
namespace RhinoCodePlatform.Projects.UI
{
  public static class Localization
  {
    public static string LocalizeString(string english, int contextId)
    {
      // If Localizer is set to null, this returns null.
      return Localizer?.Invoke(english, contextId);
    }

    public static LocalizeString Localizer = (string english, int _) => english;
  }
}
