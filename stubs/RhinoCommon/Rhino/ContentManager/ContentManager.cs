// Stand-in for the host SDK: Rhino.ContentManager.ContentManager, the host's installer of content such as
// the standard templates. The host example restores no content: nothing is ever being restored, and
// content lives in its default folder.
using System;
using Rhino.ApplicationSettings;

namespace Rhino.ContentManager
{
  public class ContentManager
  {
    public ContentManagerType Type { get; set; }

    /// <summary>The folder the content of this type is installed to.</summary>
    public string TargetContentPath => FileSettings.DefaultTemplateFolderForLanguageID(AppearanceSettings.LanguageIdentifier);

    public static bool HasRestoredContent(ContentManagerType type) => true;
    public static bool IsRestoringContent(ContentManagerType type) => false;

    public static event Action<ContentManagerType> EndRestoreContent;
  }
}
