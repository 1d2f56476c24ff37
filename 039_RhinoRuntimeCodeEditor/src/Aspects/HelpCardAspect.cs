/*
 * Turns an editor library card into help text: setting Card to a card fills Text with its title
 * and documentation on two lines, and setting it to null clears Text. Title and Text turn null
 * into empty and notify only on a real change.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class HelpCardAspect : AspectWithPrefs, IHelpCardAspect
  {
    protected string m_title = string.Empty;
    protected string m_text = string.Empty;

    public bool HasCard =>
      m_card != null;

    public string Title
    {
      get => m_title;
      protected set
      {
        var title = value ?? string.Empty;
        if (m_title != title)
        {
          m_title = title;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    protected EditorLibraryCard? m_card;
    public EditorLibraryCard? Card
    {
      get => m_card;
      set
      {
        if (m_card == value)
          return;

        // The field is stored before ShowCard or HideCard run, so the HasCard notice they raise
        // already reads the new card.
        m_card = value;
        if (m_card == null)
          HideCard();
        else
          ShowCard(m_card);
        OnPropertyChanged(nameof(Card));
      }
    }

    public string Text
    {
      get => m_text;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_text != text)
        {
          m_text = text;
          OnPropertyChanged(nameof(Text));
        }
      }
    }

    protected virtual void ShowCard(EditorLibraryCard card)
    {
      Text = $"{card.Title}\n{card.Documentation}";
      OnPropertyChanged(nameof(HasCard));
    }

    protected virtual void HideCard()
    {
      Text = string.Empty;
      OnPropertyChanged(nameof(HasCard));
    }
  }
}
