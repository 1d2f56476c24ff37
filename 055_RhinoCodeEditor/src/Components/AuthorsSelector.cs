/*
 * Shows a header over either an authors grid or an empty-state message, depending on the model's
 * HasItems. Header buttons call AddNew and RemoveCurrent on the model from GetModel, and a tip dot
 * shows the model's Tip. The grid, message pad and buttons all take this panel's Theme through
 * bindings.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using System;

namespace RhinoCodeEditor.Components
{
  public class AuthorsSelector<TModel> : EditorHeaderedPanel<TModel> where TModel : class, IMainAuthorsEditor
  {
    protected readonly AuthorsGridView<TModel> m_authorsGrid;
    protected readonly SimpleMessagePad m_msgbox;

    public AuthorsSelector() : base()
    {
      m_authorsGrid = new AuthorsGridView<TModel>();
      m_msgbox = new SimpleMessagePad
          {
          };
      m_header.Height = Ruler.HeaderHeight;
      m_header.BorderTop = 1;
      m_header.BorderLeft = 1;
      m_header.BorderRight = 1;

      #region Header items

      #region Add

      var btnAdd = new IconButton(Icons.Add)
          {
            }
          .Apply(b => b.ThemeBinding.Bind(this, c => c.Theme));

      btnAdd.Click += (s, e) =>
          {
              // The null-conditional call makes a click do nothing while GetModel returns null.
              GetModel()?.AddNew();
          };
      m_header.RightTray.AddToTray(btnAdd);

      #endregion

      #region Remove

      var btnRemove = new IconButton(Icons.Remove)
          {
            }
          .Apply(b => b.ThemeBinding.Bind(this, c => c.Theme));

      btnRemove.Click += (s, e) =>
      {
          GetModel()?.RemoveCurrent();
      };
      m_header.RightTray.AddToTray(btnRemove);

      #endregion

      #region Tip

      var tipIndicator = new TipDot
          {
            }
          .Apply(b =>
          {
              b.CardBinding.Bind(this, c => c.Card);
              b.TipBinding.BindDataContext((TModel m) => m.Tip);
              b.ShowDotBinding.Bind(this, c => c.ShowTipDots);
              b.ThemeBinding.Bind(this, c => c.Theme);
          });

      m_header.LeftTray.AddToTray(tipIndicator);

      #endregion

      #endregion

      #region Content

      #region Grid

      m_authorsGrid
          .Apply(b =>
          {
              b.VisibleBinding.BindDataContext((TModel m) => m.HasItems);
              b.ThemeBinding.Bind(this, c => c.Theme);
          });

      #endregion

      #region Message pad

      m_msgbox
          .Apply(b =>
          {
              b.MessageBinding.BindDataContext(
                  (TModel m) => m.AuthorsSelectorEmptyMessage
                  );
              // Inverse makes the pad visible exactly when HasItems is false, the opposite of the
              // grid.
              b.VisibleBinding.Inverse()
                  .BindDataContext((TModel m) => m.HasItems);
              b.ThemeBinding.Bind(this, c => c.Theme);
          });

      #endregion

      // The getter is null, so the value only flows from the model into this delegate. Each
      // HasItems change swaps the container's content.
      var itemsBinding = Binding.Delegate<AuthorsSelector<TModel>, bool>(
          null,
          (c, hasItems) =>
          {
              // AsyncInvoke queues the swap on the UI thread rather than setting Content inside
              // the binding callback.
              Eto.Forms.Application.Instance.AsyncInvoke(
                  () => m_container.Content = hasItems ? (Control)m_authorsGrid : m_msgbox
                  );
          }
          );
      this.BindDataContext(
          itemsBinding,
          Binding.Property((TModel m) => m.HasItems)
          );

      #endregion

      TitleBinding.BindDataContext((TModel m) => m.AuthorsSelectorTitle);

      // Sizes the panel for the header plus four item rows and one spacing gap.
      this.Height = Ruler.HeaderHeight + Ruler.ItemHeight * 4 + Ruler.Spacing;
    }
  }
}
