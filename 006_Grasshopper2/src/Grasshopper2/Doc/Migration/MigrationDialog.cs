/*
 * Lets the user pick how much of a Grasshopper 1 document to migrate. Ask first counts the
 * components and how many have a registered migrator, and may return a level without showing
 * anything. It then shows a one-time warning and opens a modal dialog. The dialog has four choice
 * regions: the first three carry choice values 0 to 2, which are cast straight to MigrationLevel,
 * and the fourth carries Abandon, which yields null. The label under the choices always shows the
 * detail text of the focused region.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Framework;
using Interop = Grasshopper2.Interop;
using OpenColor = Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.UI;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Asks how much of a Grasshopper 1 file to migrate, showing what each option means.
  /// </summary>
  sealed class MigrationDialog : Dialog<MigrationLevel?>
  {
    /// <summary>
    /// Used both as the cancel choice value and, passed as the component count, to tell Heading
    /// that the file could not be analysed.
    /// </summary>
    const int Abandon = -1;
    const int ContentWidth = 480;
    const int DetailLines = 5;
    const int Margin = 12;
    const int DetailInset = 8;

    readonly ChoiceRegions _levels;
    readonly Label _detail;

    /// <summary>
    /// The level chosen, or null when the command is abandoned or the dialog is dismissed.
    /// When nothing in the file can be migrated there is nothing to choose, and Total comes
    /// back without a dialog at all.
    /// </summary>
    public static MigrationLevel? Ask(Window owner, string subject, string verb, Interop.IGH_Document document)
    {
      // Becomes false if enumerating the document's objects throws; the counts gathered so far are
      // then not trusted.
      bool analysed = true;
      int components = 0;
      int convertible = 0;
      try
      {
        foreach (Interop.IGH_DocumentObject found in document.Objects)
        {
          if (!found.IsComponent) continue;
          components++;
          // A component counts as convertible when its ComponentId has an entry in the migrator
          // table.
          if (ObjectProxies._migrators.ContainsKey(found.ComponentId)) convertible++;
        }
      }
      catch (Exception ex)
      {
        analysed = false;
        Diagnostics.Logger.Add(ex, "MigrationDialog.Ask()");
      }
      // The shortcut is only taken after a successful analysis; a failed analysis always leads to
      // the dialog, even with convertible still at zero.
      if (analysed && convertible == 0) return MigrationLevel.Total;
      if (!Settings.MigrationWarningShown.Value)
      {
        MessageBox.Show(owner ?? Editor.ThisOrRhino, "Migrated files can behave differently" + Environment.NewLine +
                        Environment.NewLine + "A migrated file can give different results from the original, sometimes in ways that are hard to spot. Check the results before you rely on them and keep the original Grasshopper\u00A01 file.",
                        "File Migration Warning", MessageBoxType.Warning);
        // Stored right after the first display, so later migrations skip the message box.
        Settings.MigrationWarningShown.Value = true;
      }
      // Abandon replaces the component count when analysis failed, which selects Heading's generic
      // sentence.
      MigrationDialog dialog = new MigrationDialog(subject, verb, analysed ? components : Abandon, convertible);
      return dialog.ShowModal(owner ?? Editor.ThisOrRhino);
    }

    MigrationDialog(string subject, string verb, int components, int convertible)
    {
      Title = "Grasshopper 1 Migration";
      Padding = new Padding(Margin);
      Resizable = false;
      // 504 is ContentWidth 480 plus the 12 unit Margin on each side.
      MinimumSize = new Size(504, 0);

      Label heading = new Label
      {
        Text = Heading(subject, components, convertible),
        Font = SystemFonts.Bold(),
        Wrap = WrapMode.Word,
        UseMnemonic = false,
        Width = ContentWidth,
      };

      UI.ChoiceRegion[] regions = CreateRegions(verb);
      _levels = new ChoiceRegions(regions) { CancelChoice = Abandon };
      _levels.FocusedChanged += (s, e) => ShowDetail();
      _levels.Activated += OnActivated;

      // A fixed height, sized for the most lines any option's detail is ever shown in.
      // A label simply sized to its text has varying heights as the focused option changes,
      // which resizes the dialog to fit.
      _detail = new Label { Wrap = WrapMode.Word, UseMnemonic = false, Width = ContentWidth - 2 * DetailInset };
      // For example, a line height of 16 gives 16 × 5 + 2 × 6 = 92, which covers five lines plus
      // the panel's top and bottom padding of 6.
      Panel detail = new Panel
      {
        Content = _detail,
        Padding = new Padding(DetailInset, 6),
        Height = (int)Math.Ceiling(SystemFonts.Default().LineHeight * DetailLines) + 2 * 6,
      };

      StackLayout content = new StackLayout
      {
        Spacing = 8,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };
      content.Items.Add(heading);
      content.Items.Add(_levels);
      content.Items.Add(detail);
      Content = content;

      // Start on the recommended option.
      _levels.FocusOn(2);
      // Focus on the third region, "Migrate All", and fill the detail label before the dialog is
      // first laid out.
      ShowDetail();
      // Once the dialog is shown, keyboard focus moves to the choice list and the recommended
      // option is focused again, so the detail text matches it.
      Shown += (s, e) =>
      {
        _levels.Focus();
        _levels.FocusOn(2);
        ShowDetail();
      };
      // Enter closes with the focused option's level, or with no level when the focused option
      // is the abandon choice or nothing is focused.
      KeyDown += (s, e) =>
      {
        if (e.Key != Keys.Enter) return;
        e.Handled = true;
        // Regions 0 to 2 map to levels 0 to 2. Index 3 is the abandon region, and -1 means nothing
        // is focused; both give null.
        int index = Array.IndexOf(regions, _levels.Focused);
        Close(index >= 0 && index <= 2 ? (MigrationLevel)index : (MigrationLevel?)null);
      };
    }

    static string Heading(string subject, int components, int convertible)
    {
      // A negative count means analysis failed. For example, 5 components with 2 convertible gives
      // "… contains 5 Grasshopper 1 components." followed by "2 of which can be migrated."
      if (components < 0) return $"{subject} is Grasshopper\u00A01 content, which has to be converted before Grasshopper\u00A02 can make sense of it.";
      if (components == 0) return $"{subject} contains no Grasshopper\u00A01 components.";
      if (components == 1 && convertible == 0) return $"{subject} contains a single Grasshopper\u00A01 component which cannot be migrated.";
      if (components == 1 && convertible == 1) return $"{subject} contains a single Grasshopper\u00A01 component which can be migrated.";
      string text = $"{subject} contains {components} Grasshopper\u00A01 components." + Environment.NewLine;
      return convertible == components ? text + $"All of which can be migrated."
        : convertible == 0 ? text + $"None of which can be migrated."
        : convertible == 1 ? text + "Only one of which can be migrated."
        : text + $"{convertible} of which can be migrated.";
    }

    /// <summary>
    /// The first three regions' choice values are cast directly to MigrationLevel, so their order
    /// and values decide which level each option returns.
    /// </summary>
    static UI.ChoiceRegion[] CreateRegions(string verb) => new[]
    {
      new ChoiceRegion(0, "1", "Do Not Migrate", OpenColor.Family.Gray)
      {
        Tag = "Exact",
        Detail = "Every Grasshopper\u00A01 component is hosted inside an interop component, which relies on Grasshopper\u00A01 to compute the outputs. "
          + "This is as close to the original file's behaviour as Grasshopper\u00A02 can get, but it requires Grasshopper\u00A01 to be installed and running.",
      },
      new ChoiceRegion(1, "2", "Migrate Basic", OpenColor.Family.Blue)
      {
        Detail = "All Grasshopper\u00A01 components with an identical or very similar equivalent in Grasshopper\u00A02 are migrated. "
          + "Components which require multiple objects to reproduce the old behaviour remain hosted as interop components.",
      },
      new ChoiceRegion(2, "3", "Migrate All", OpenColor.Family.Lime)
      {
        Tag = "Recommended",
        Detail = "All known migration rules are applied, including those requiring multiple objects for an individual Grasshopper\u00A01 component, "
          + "and redundant objects created along the way are removed. Only objects without known migrations remain hosted as interop components.",
      },
      new ChoiceRegion(Abandon, " ", $"Don't {verb}", OpenColor.Family.Red)
      {
        Detail = $"Abort the {verb} command and do nothing.",
      },
    };

    void ShowDetail()
    {
      // Falls back to an empty text when no region is focused.
      _detail.Text = _levels.Focused?.Detail ?? string.Empty;
    }

    void OnActivated(object sender, UI.ChoiceEventArgs e)
    {
      // Abandoning closes with null, the same result as dismissing the dialog.
      if (e.Choice == Abandon)
      {
        Close(null);
        return;
      }
      Close((MigrationLevel)e.Choice);
    }
  }
}
