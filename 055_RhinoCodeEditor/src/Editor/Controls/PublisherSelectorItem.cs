/*
 * List entry that wraps a publisher, keyed by its email and labelled with the name and email, the
 * email alone, or "No Author" for the empty publisher.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Item for <see cref="ProjectPublisherSelector"/>.
/// </summary>
internal sealed class PublisherSelectorItem : ListItem
{
  public PublisherIdentity Publisher { get; }

  public PublisherSelectorItem(PublisherIdentity publisher)
  {
    Key = publisher.Email;
    if (publisher == PublisherIdentity.Empty) Text = Localization.LocalizeString("No Author", 474);
    else if (publisher.HasName) Text = string.Format(Localization.LocalizeString("{0} ({1})", 475), publisher.Name, publisher.Email);
    else Text = string.Format(Localization.LocalizeString("({0})", 476), publisher.Email);
    Publisher = publisher;
  }

  /// <summary>
  /// Shared placeholder whose initializer replaces the constructor's localized text and key with an
  /// unlocalized "No Author" and an empty key.
  /// </summary>
  public static PublisherSelectorItem Empty { get; } = new PublisherSelectorItem(PublisherIdentity.Empty){Key = string.Empty, Text = "No Author"};
}
