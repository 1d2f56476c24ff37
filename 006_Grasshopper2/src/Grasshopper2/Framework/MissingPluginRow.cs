/*
 * Shows one missing plugin as an icon beside a text block: a bold name with the author at its
 * right, and a description below. It shows placeholder text until Publish receives the server's
 * offer. Publish fills in the author and icon, then chooses the description: first a blocked
 * offer's obstacle, then the published description, otherwise a fallback line. Icon bytes are
 * decoded into a bitmap; if decoding fails, this is logged and the icon is left empty.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// One missing plugin's name, author, icon and published description.
  /// </summary>
  internal sealed class MissingPluginRow : Panel
  {
    const int IconSize = 32;

    readonly Label _author;
    readonly Label _description;
    readonly ImageView _icon;

    public MissingPluginRow(PluginRequirement requirement)
    {
      // A null requirement throws, so the dialog cannot build a row for a null entry.
      Requirement = requirement ?? throw new ArgumentNullException(nameof(requirement));

      var title = new Label
      {
        Text = requirement.Name,
        Font = SystemFonts.Bold(),
        Wrap = WrapMode.Word,
        UseMnemonic = false,
      };
      _author = new Label { UseMnemonic = false, TextColor = SystemColors.DisabledText, Text = "…" };

      var attribution = new TableLayout
      {
        Spacing = new Size(8, 0),
        Rows = { new TableRow(new TableCell(title, scaleWidth: true), new TableCell(_author)) },
      };

      _description = new Label
      {
        Text = "Checking the package server…",
        Wrap = WrapMode.Word,
        UseMnemonic = false,
        TextColor = SystemColors.DisabledText,
      };

      var text = new StackLayout
      {
        Spacing = 2,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items = { attribution, _description },
      };

      _icon = new ImageView { Size = new Size(IconSize, IconSize) };

      Content = new TableLayout
      {
        Spacing = new Size(12, 0),
        Padding = new Padding(4, 6),
        Rows =
        {
          new TableRow(
            new TableCell(_icon),
            new TableCell(text, scaleWidth: true)),
        },
      };
    }

    public PluginRequirement Requirement { get; }

    /// <summary>Renders whatever the offer carried, or what its absence means.</summary>
    public void Publish(PackageOffer offer)
    {
      // A null offer is accepted: the author becomes "Unknown Author", the icon is cleared, and
      // the description falls through to "No description published".
      _author.Text = string.IsNullOrWhiteSpace(offer?.Authors) ? "Unknown Author" : offer.Authors!;
      _icon.Image = Decode(offer?.Icon);

      /// A blocked offer is explanatory rather than absent, and says why.
      if (offer is not null && !offer.IsAvailable)
      {
        // The obstacle is shown in normal text colour, so a blocked plugin reads as an explanation
        // rather than a placeholder.
        _description.Text = offer.Obstacle;
        _description.TextColor = SystemColors.ControlText;
        return;
      }

      if (!string.IsNullOrWhiteSpace(offer?.Description))
      {
        _description.Text = offer.Description;
        _description.TextColor = SystemColors.ControlText;
        // The homepage tooltip is set only when a published description is shown.
        _description.ToolTip = offer.Homepage;
        return;
      }

      _description.Text = "No description published.";
      _description.TextColor = SystemColors.DisabledText;
    }

    static Bitmap? Decode(byte[]? icon)
    {
      // Null or empty bytes yield no image, which clears any icon shown before.
      if (icon is null || icon.Length == 0) return null;
      try
      {
        using var stream = new MemoryStream(icon);
        return new Bitmap(stream);
      }
      catch (Exception ex)
      {
        /// A malformed icon is not worth failing the row over.
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"A package icon could not be decoded ({ex.GetType().Name}).");
        // Returning null leaves the row without an icon but otherwise intact.
        return null;
      }
    }
  }
}
