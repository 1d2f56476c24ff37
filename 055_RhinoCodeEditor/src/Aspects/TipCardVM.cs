/*
 * A card view model that shows one tip at a location, either at once or after the inherited delay.
 * The location and tip are set immediately in both cases, and only visibility waits. HideLater
 * uses the same delay to hide.
 */
using System.Threading.Tasks;

using Eto.Drawing;

using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Provides BaseVM for any Card.
/// </summary>
public class TipCardVM : CardVM, IEditorTipCard
{
  protected ITipAspect? m_tip;
  public ITipAspect? Tip
  {
    get => m_tip;
    protected set
    {
      if (m_tip == value) return;

      m_tip = value;

      OnPropertyChanged();
    }
  }

  public Task ShowLater(Point location, ITipAspect tip)
  {
    // Set before the wait, so a visible card moves and changes its content at once.
    Location = location;
    Tip      = tip;

    // m_delay defaults to 1000 milliseconds, and a newer show or hide call cancels this pending
    // show.
    return ShowCardLater(location, m_delay);
  }
  public Task HideLater()
  {
    return HideCardLater(m_delay);
  }

  public void Show(Point location, ITipAspect? tip)
  {
    Location = location;
    Tip      = tip;

    ShowCard(location);
  }
  public void Hide()
  {
    HideCard();
  }
}
