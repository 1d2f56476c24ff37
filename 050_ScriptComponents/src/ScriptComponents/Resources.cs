/*
 * Loads files embedded in this assembly as manifest resources and exposes them as bitmaps and as
 * UTF-8 text templates. Every property getter reads its resource again on each access, with no
 * caching. Each getter passes a fixed resource name to one of two private loaders, which open the
 * stream and convert it.
 */
using System.Drawing;
using System.IO;
using System.Text;

namespace ScriptComponents
{
  static class Resources
  {
    /// <summary>
    /// Leaves the resource stream open because a GDI+ Bitmap built from a stream needs that stream
    /// for the bitmap's whole life. Each call returns a new Bitmap that the caller owns. If the
    /// name matches no resource, GetManifestResourceStream returns null and the constructor throws.
    /// </summary>
    static Bitmap BitmapResource(string name)
    {
      return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(name));
    }

    /// <summary>
    /// Reads the whole resource as a single string. A missing name gives a null stream, which makes
    /// the StreamReader constructor throw.
    /// </summary>
    static string StringResource(string name)
    {
      // Disposing the reader also closes the underlying resource stream, so nothing stays open
      // after the text is returned.
      using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream(name), Encoding.UTF8))
      {
        return reader.ReadToEnd();
      }
    }


    /// <summary>
    /// Resource names are the assembly's root namespace, then the folder path with dots, then the
    /// file name. For example, Images/Copy_24x24.png becomes
    /// "ScriptComponents.Images.Copy_24x24.png". Renaming or moving a file breaks its getter only
    /// at run time.
    /// </summary>
    public static Bitmap Copy_24x24 { get { return BitmapResource("ScriptComponents.Images.Copy_24x24.png"); } }
    public static Bitmap CS_24x24 { get { return BitmapResource("ScriptComponents.Images.CS_24x24.png"); } }
    public static Bitmap LegacyCSComponent { get { return BitmapResource("ScriptComponents.Images.LegacyCSComponent.png"); } }
    public static Bitmap LegacyVBComponent { get { return BitmapResource("ScriptComponents.Images.LegacyVBComponent.png"); } }
    public static Bitmap RunScriptButton_24x24 { get { return BitmapResource("ScriptComponents.Images.RunScriptButton_24x24.png"); } }
    public static Bitmap ScriptComponentLibrary { get { return BitmapResource("ScriptComponents.Images.ScriptComponentLibrary.png"); } }
    public static Bitmap VB_24x24 { get { return BitmapResource("ScriptComponents.Images.VB_24x24.png"); } }

    /// <summary>
    /// Each access rereads and re-decodes the template. A caller that uses one often should keep
    /// the returned string.
    /// </summary>
    public static string CS_Edit_Template { get { return StringResource("ScriptComponents.Templates.CS_Edit_Template.cs"); } }
    public static string CS_InputParamItem_Template { get { return StringResource("ScriptComponents.Templates.CS_InputParamItem_Template.cs"); } }
    public static string CS_InputParamList_Template { get { return StringResource("ScriptComponents.Templates.CS_InputParamList_Template.cs"); } }
    public static string CS_InputParamTree_Template { get { return StringResource("ScriptComponents.Templates.CS_InputParamTree_Template.cs"); } }
    public static string CS_LanguageKeywords { get { return StringResource("ScriptComponents.Templates.CS_LanguageKeywords.txt"); } }
    public static string CS_OutputParam_Template { get { return StringResource("ScriptComponents.Templates.CS_OutputParam_Template.cs"); } }
    public static string CS_Script_Template { get { return StringResource("ScriptComponents.Templates.CS_Script_Template.cs"); } }

    public static string VB_Edit_Template { get { return StringResource("ScriptComponents.Templates.VB_Edit_Template.vb"); } }
    public static string VB_InputParamItem_Template { get { return StringResource("ScriptComponents.Templates.VB_InputParamItem_Template.vb"); } }
    public static string VB_InputParamList_Template { get { return StringResource("ScriptComponents.Templates.VB_InputParamList_Template.vb"); } }
    public static string VB_InputParamTree_Template { get { return StringResource("ScriptComponents.Templates.VB_InputParamTree_Template.vb"); } }
    public static string VB_LanguageKeywords { get { return StringResource("ScriptComponents.Templates.VB_LanguageKeywords.txt"); } }
    public static string VB_OutputParam_Template { get { return StringResource("ScriptComponents.Templates.VB_OutputParam_Template.vb"); } }
    public static string VB_Script_Template { get { return StringResource("ScriptComponents.Templates.VB_Script_Template.vb"); } }

    /// <summary>
    /// The Legacy subfolder adds another dot segment to the resource name, as in
    /// "ScriptComponents.Templates.Legacy.".
    /// </summary>
    public static string Legacy_CS_InputParam_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_CS_InputParam_Template.cs"); } }
    public static string Legacy_CS_InputParamList_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_CS_InputParamList_Template.cs"); } }
    public static string Legacy_CS_OutputParam_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_CS_OutputParam_Template.cs"); } }
    public static string Legacy_CS_Script_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_CS_Script_Template.cs"); } }

    public static string Legacy_VB_InputParam_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_VB_InputParam_Template.vb"); } }
    public static string Legacy_VB_InputParamList_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_VB_InputParamList_Template.vb"); } }
    public static string Legacy_VB_OutputParam_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_VB_OutputParam_Template.vb"); } }
    public static string Legacy_VB_Script_Template { get { return StringResource("ScriptComponents.Templates.Legacy.Legacy_VB_Script_Template.vb"); } }
  }
}
