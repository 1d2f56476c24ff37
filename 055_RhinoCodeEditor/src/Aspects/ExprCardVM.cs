/*
 * A card view model that shows one executed-expression item at a screen location. Show stores the
 * item and then makes the card visible through CardVM. Hide cancels any pending timed job and
 * hides it.
 */
using Eto.Drawing;

using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

public class ExprCardVM : CardVM, IEditorExprCard
{
  protected string m_header = string.Empty;
  protected IExecExprItem? m_item;

  public string Header
  {
    get => m_header;
    protected set
    {
      var header = value ?? string.Empty;

      if (m_header != header)
      {
        m_header = header;
        OnPropertyChanged();
      }
    }
  }
  public IExecExprItem? ExprItem
  {
    get => m_item;
    protected set
    {
      // This is a reference comparison, so the same item set again raises no notification.
      if (m_item == value) return;
      
      m_item = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Shows
  /// </summary>
  public void Show(Point location, IExecExprItem item)
  {
    // The item is stored before the card is shown, so the view has it when it becomes visible.
    ExprItem = item;

    ShowCard(location);
  }

  /// <summary>
  /// Hides
  /// </summary>
  public void Hide()
  {
    HideCard();
  }
}
