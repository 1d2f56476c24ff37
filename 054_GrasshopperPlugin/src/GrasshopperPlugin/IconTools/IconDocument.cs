/*
 * Stores icon settings for a Rhino document as prefixed key/value pairs in the document's string
 * table. Booleans are kept as "Yes"/"No" text and integers as their decimal text. The getters and
 * setters turn a short key such as "Width" into "GrasshopperIcon.Width" before they touch the
 * table. The public readers wrap them so that missing entries come back as false or zero.
 * IconState calls OnDocumentStringsUpdated after it writes, so subscribers such as
 * IconPropertiesDisplay re-read the values.
 */
namespace GrasshopperPlugin.IconTools {
  using System;

  using Grasshopper2;

  using Rhino;

  public static class IconDocument {
    /// <summary>
    /// Shared prefix of every key here; HasIconData treats any key that begins with it as a sign
    /// that the document carries icon settings.
    /// </summary>
    internal const string Prefix = "GrasshopperIcon.";

    /// <summary>
    /// Boolean: Document has been nominated as an icon
    /// </summary>
    internal const string KeyFrame = "GrasshopperIcon.Frame";

    /// <summary>
    /// Boolean: Document has icon guides in it
    /// </summary>
    internal const string KeyGuide = "GrasshopperIcon.Guides";

    /// <summary>
    /// String: Project base folder in which file resides
    /// </summary>
    internal const string KeyFolder = "GrasshopperIcon.Folder";

    /// <summary>
    /// String: Project-relative path to file
    /// </summary>
    internal const string KeyFile = "GrasshopperIcon.File";

    /// <summary>
    /// Integer: Width of the output icon
    /// </summary>
    internal const string KeyWidth = "GrasshopperIcon.Width";

    /// <summary>
    /// Integer: Height of the output icon
    /// </summary>
    internal const string KeyHeight = "GrasshopperIcon.Height";

    /// <summary>
    /// Text forms of true and false in the string table; reads compare them ignoring case, and
    /// writes use these exact spellings.
    /// </summary>
    internal const string Enabled = "Yes";
    internal const string Disabled = "No";

    internal const string GuideLayer = "Icon Guides";
    internal const string GuideObject = "Icon Guide";

    /// <summary>
    /// This event is raised in response to a call to <see cref="OnDocumentStringsUpdated"/>.
    /// </summary>
    public static event EventHandler DocumentStringsUpdated;

    /// <summary>
    /// Raises the <see cref="DocumentStringsUpdated"/> event for a document.
    /// </summary>
    public static void OnDocumentStringsUpdated(RhinoDoc doc) {
      // The document is passed as the sender, so handlers can tell whose strings changed; with no
      // subscribers nothing happens.
      DocumentStringsUpdated?.Invoke(doc, EventArgs.Empty);
    }


    /// <summary>
    /// Scans every key instead of checking one fixed key, so a document holding only a width entry
    /// still counts as having icon data.
    /// </summary>
    public static bool HasIconData(RhinoDoc doc) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      for (int i = 0; i < doc.Strings.Count; i++) {
        if (doc.Strings.GetKey(i).StartsWith(Prefix)) return true;
      }
      return false;
    }

    internal static bool GetBool(RhinoDoc doc, string key, out bool value) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      // The prefix is added only when the key doesn't already start with it in exact case, so
      // "Frame" and "GrasshopperIcon.Frame" address the same entry.
      if (!key.StartsWith(Prefix, StringComparison.Ordinal)) key = Prefix + key;
      value = false;
      for (int i = 0; i < doc.Strings.Count; i++) {
        // The key match ignores case; the loop only confirms that the entry exists, and the value
        // is then fetched by the normalised key.
        if (!string.Equals(doc.Strings.GetKey(i), key, StringComparison.OrdinalIgnoreCase)) continue;
        string v = doc.Strings.GetValue(key);
        if (string.Equals(v, Enabled, StringComparison.OrdinalIgnoreCase)) {
          value = true;
          return true;
        } else if (string.Equals(v, Disabled, StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
        // Reset the key, it's badly formed.
        doc.Strings.SetString(key, Disabled);
        // On this path the caller gets false both as the result and as the value, and later reads
        // find a valid "No".
        return false;
      }
      return false;
    }

    internal static void SetBool(RhinoDoc doc, string key, bool value) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      if (!key.StartsWith(Prefix, StringComparison.Ordinal)) key = Prefix + key;
      doc.Strings.SetString(key, value ? Enabled : Disabled);
    }

    internal static bool GetInteger(RhinoDoc doc, string key, out int value) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      if (!key.StartsWith(Prefix, StringComparison.Ordinal)) key = Prefix + key;
      value = 0;
      for (int i = 0; i < doc.Strings.Count; i++) {
        if (!string.Equals(doc.Strings.GetKey(i), key, StringComparison.OrdinalIgnoreCase)) continue;
        // Success and the parsed value come from Maths.Parse; a missing key leaves value at 0 and
        // returns false.
        return Maths.Parse(doc.Strings.GetValue(key), out value);
      }
      return false;
    }

    internal static void SetInteger(RhinoDoc doc, string key, int value) {
      if (doc == null) throw new ArgumentNullException(nameof(doc));
      if (!key.StartsWith(Prefix, StringComparison.Ordinal)) key = Prefix + key;
      doc.Strings.SetString(key, value.ToString());
    }

    public static bool IsFrame(RhinoDoc doc) {
      // A missing or malformed flag reads as false, and a malformed one is also rewritten to "No"
      // as a side effect of the read.
      GetBool(doc, KeyFrame, out bool v);
      return v;
    }

    /// <summary>
    /// Takes the document name up to its first dot, so "My Icon.v2.gh" becomes "My Icon" before
    /// Prose.ToVariableName runs; a null name, or a converted name that is blank, yields "Unnamed".
    /// </summary>
    public static string IconName(RhinoDoc doc) {
      string name = doc.Name;
      if (name == null) name = string.Empty;
      int sep = name.IndexOf('.');
      if (sep >= 0) name = name.Substring(0, sep);
      name = Prose.ToVariableName(name);
      if (string.IsNullOrWhiteSpace(name)) name = "Unnamed";
      return name;
    }

    public static int IconWidth(RhinoDoc doc) {
      GetInteger(doc, KeyWidth, out int value);
      // Clamps the result so that a missing key and a negative stored value both give a width of
      // 0.
      return Math.Max(value, 0);
    }

    public static int IconHeight(RhinoDoc doc) {
      GetInteger(doc, KeyHeight, out int value);
      return Math.Max(value, 0);
    }
  }
}
