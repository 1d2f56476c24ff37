/*
 * Converts a legacy toolbar file into the current RuiFile model. It walks each legacy group, the
 * group's child entries and each toolbar's items, and adds rebuilt copies to a new toolbar, group
 * and file. Items go through the item overload of Translate, and names go through FromLegacy.
 * Problems are logged on the new file with LogError and the faulty piece is skipped. So any
 * non-null legacy file returns true, even when pieces were dropped.
 */
using Rhino.Toolbars.IO;
using Rhino.Toolbars.IO.Legacy;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars
{
  internal partial class Translation
  {
    public static bool Translate(LegacyRuiFile legacyFile, out RuiFile newFile)
    {
      if (legacyFile == null)
      {
        newFile = null;
        return false;
      }
      newFile = new RuiFile(legacyFile.OriginalPath);

      foreach (var group in legacyFile.ToolbarGroupsRegister)
      {
        var newGroup = new ToolbarGroupData(group.Id)
        {
          Name = group.Name.FromLegacy(),
        };
        foreach (var child in group.Children)
        {
          if (child.Toolbar == null)
          {
            // A child whose Toolbar is null is logged and skipped. The group is still added with
            // its remaining toolbars.
            newFile.LogError($"Could not find Value for Toolbar {child.Name} / {child.Id}");
            continue;
          }
          var tb = child.Toolbar.Value;
          var newToolbar = new Rhino.Toolbars.IO.Structures.Toolbar(tb.Id);
          foreach (var item in tb)
          {
            var newItem = Translate(item);
            // A refused item is lost on its own; the rest of the toolbar is still translated.
            if (newToolbar.TryAdd(newItem) == false)
            {
              newFile.LogError($"Could not Add ToolbarItem {newItem.Name} / {newItem.Id}");
            }
          }

          if (newGroup.TryAdd(newToolbar) == false)
          {
            newFile.LogError($"Could not Add Toolbar {newToolbar.Name} / {newToolbar.Id}");
          }
        }

        if (newFile.TryAdd(newGroup) == false)
        {
          newFile.LogError($"Could add ToolbarGroup {newGroup.Name} / {newGroup.Id}");
        }
      }

      return true;
    }

    public static bool Translate(LegacyWorkspaceFile legacyFile, out WorkspaceData newFile)
    {
      newFile = new WorkspaceData();
      return false;
    }
  }

  internal static class TranslationExtensions
  {
    public static LocaleText FromLegacy(this LegacyLocaleText legacy)
    {
      var newLocale = new LocaleText();
      foreach (var kvp in legacy)
      {
        // The legacy key is cast straight to Locale, so each key must carry the numeric value of
        // the intended Locale member. The TryAddLocale result is ignored.
        newLocale.TryAddLocale((Locale)kvp.Key, kvp.Value);
      }

      return newLocale;
    }
  }
}
