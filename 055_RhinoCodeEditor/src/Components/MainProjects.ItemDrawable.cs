/*
 * Draws one row of the projects tree and turns pointer input on that row into item commands.
 * ItemCell pushes four item commands and the icon flag into each drawable from the owning
 * MainProjects panel. QueryTwoCommands keeps the first two of those commands that can run on the
 * current item, in the order modify, browse, reveal, remove. Mouse moves set the hover flags
 * against the two button hitboxes, a press over a button is swallowed, and the release runs the
 * matching command through TryExecuteCommand. Icons come from TryGetIcon or, for code items with
 * icons turned on, from TryRenderCodeImage.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components
{

  #region Content

  public partial class MainProjects
  {
    protected class ItemDrawable : LibraryItemDrawable<IProjectItem>
    {
      #region Input

      /// <summary>
      /// QueryCommands reads these four fields in declaration order, which decides which two
      /// commands become the row's first and second buttons.
      /// </summary>
      protected IOneCommand<Window, IProjectItem> m_modifyOneCmd;

      protected IOneCommand<IProjectItem> m_browseOneCmd;

      protected IOneCommand<IProjectItem> m_revealOneCmd;

      protected IOneCommand<IProjectItem> m_removeOneCmd;

      /// <summary>
      /// OnMouseDown and OnMouseUp rely on the values that OnMouseMove or OnSizeChanged left here
      /// rather than testing the click position again.
      /// </summary>
      protected bool m_btn1ButtonHover;

      protected bool m_btn2ButtonHover;

      protected bool m_itemHover;

      /// <summary>
      /// While false, TryRenderCodeImage returns false without looking at the code's image.
      /// </summary>
      protected bool m_renderIcon;

      #endregion

      #region Commands

      public IOneCommand<Window, IProjectItem> ModifyOneCommand
      {
        get => m_modifyOneCmd;
        set
        {
          // Assigning the same instance raises no PropertyChanged, so the one-way bindings that
          // ItemCell sets up each time it binds a drawable do not send repeated notifications.
          if (m_modifyOneCmd == value)
          {
            return;
          }

          m_modifyOneCmd = value;
          OnPropertyChanged(nameof(ModifyOneCommand));
        }
      }

      public IOneCommand<IProjectItem> BrowseOneCommand
      {
        get => m_browseOneCmd;
        set
        {
          if (m_browseOneCmd == value)
          {
            return;
          }

          m_browseOneCmd = value;
          OnPropertyChanged(nameof(BrowseOneCommand));
        }
      }

      public IOneCommand<IProjectItem> RevealOneCommand
      {
        get => m_revealOneCmd;
        set
        {
          if (m_revealOneCmd == value)
          {
            return;
          }

          m_revealOneCmd = value;
          OnPropertyChanged(nameof(RevealOneCommand));
        }
      }

      public IOneCommand<IProjectItem> RemoveOneCommand
      {
        get => m_removeOneCmd;
        set
        {
          if (m_removeOneCmd == value)
          {
            return;
          }

          m_removeOneCmd = value;
          OnPropertyChanged(nameof(RemoveOneCommand));
        }
      }

      #endregion

      #region Properties

      /// <summary>
      /// Whether to show or hide item icons.
      /// </summary>
      public bool RenderIcon
      {
        get => m_renderIcon;
        set
        {
          if (m_renderIcon != value)
          {
            m_renderIcon = value;
            OnPropertyChanged(nameof(RenderIcon));
            // Repaints because the flag changes whether code images are rendered; the command
            // setters do not repaint.
            Invalidate();
          }
        }
      }

      #endregion

      /// <summary>
      /// Local-coordinate rectangles that the mouse and size handlers compare against the pointer
      /// position to set the two button hover flags.
      /// </summary>
      protected RectangleF m_btn1ButtonHitbox = RectangleF.Empty;

      protected RectangleF m_btn2ButtonHitbox = RectangleF.Empty;

      public ItemDrawable(TreeGridView tree) : base(tree)
      {
        // The delegate binding ignores the incoming value and only repaints, so any change to the
        // bound item's Message redraws the row.
        var messageBinding = Binding
          .Delegate<ItemDrawable, Message>(null, (d, _) => Invalidate());

        this.BindDataContext(messageBinding, Binding.Property<IProjectItem, Message>(m => m.Message), DualBindingMode.OneWay);
      }

      #region 2.0 Binding
      protected override void OnSizeChanged(EventArgs e)
      {
        base.OnSizeChanged(e);

        // Skipped while the drawable has no area. Otherwise the pointer is read directly, because
        // a resize can move a button under or away from a stationary pointer without any
        // mouse-move event.
        if (Size.Width > 0 && Size.Height > 0)
        {
          if (DataContext is not null)
          {
            // Mouse.Position is in screen coordinates, so it is converted to local coordinates to
            // match the hitboxes and Bounds.
            var mouse = Mouse.Position;

            var local = (Point)PointFromScreen(mouse);

            m_btn1ButtonHover = m_btn1ButtonHitbox.Contains(local);
            m_btn2ButtonHover = m_btn2ButtonHitbox.Contains(local);
            m_itemHover = Bounds.Contains(local);
          }
          else
          {
            m_btn1ButtonHover = false;
            m_btn2ButtonHover = false;
            m_itemHover = false;
          }
        }
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);

        // Any move inside the drawable counts as hovering the item; only OnMouseLeave clears this
        // flag.
        m_itemHover = true;
        m_btn1ButtonHover = m_btn1ButtonHitbox.Contains(e.Location);
        m_btn2ButtonHover = m_btn2ButtonHitbox.Contains(e.Location);

        if (Item is IProjectItem item)
        {
          // The message tip shows only while the pointer is over the icon of an item that has a
          // message. It is anchored at the icon's right edge, 5 units below the drawable's bottom,
          // converted to screen coordinates.
          if (item.HasMessage && m_iconHover)
          {
            var corner = (Point)PointToScreen(new PointF(m_iconHitbox.Right, Size.Height + 5));
            m_tipCardVM?.Show(corner, new MessageTipVM(item));
          }
          else
          {
            m_tipCardVM?.Hide();
          }

          // Recomputed on each move so the tooltip follows the same first-two order as OnMouseUp.
          // For example, with modify unset and browse unable to run on this item, button 1
          // describes reveal and button 2 describes remove.
          var commands = QueryTwoCommands().ToArray();

          ICommand hovered = null;
          if (m_btn1ButtonHover)
          {
            hovered = commands.ElementAtOrDefault(0);
          }
          // Button 1 wins when both hitboxes contain the point. With fewer runnable commands than
          // buttons, ElementAtOrDefault yields null and the tooltip is cleared.
          if (hovered is null && m_btn2ButtonHover)
          {
            hovered = commands.ElementAtOrDefault(1);
          }

          ToolTip = hovered?.Description;
        }
        else
        {
          ToolTip = null;
        }

        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);

        // Hides the tip and clears every hover flag, so no button stays highlighted or keeps
        // responding to a later mouse up.
        m_tipCardVM?.Hide();

        m_btn1ButtonHover = false;
        m_btn2ButtonHover = false;
        m_itemHover = false;
        ToolTip = null;

        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        // A press over a button never reaches the base handler, so the base row handling does not
        // see it; the command runs on release in OnMouseUp.
        if (m_btn1ButtonHover || m_btn2ButtonHover)
        {
          // Consume the mouse click over the button.
          e.Handled = true;
        }
        else
        {
          base.OnMouseDown(e);
        }
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);

        if (Item is null)
        {
          return;
        }

        // Uses the hover flags from the last move rather than e.Location. Button 1 returns after
        // running, so a click over overlapping hitboxes runs one command. If button 1 has no
        // command, button 2 is still tried.
        var commands = QueryTwoCommands().ToArray();

        if (m_btn1ButtonHover)
        {
          var cmd = commands.ElementAtOrDefault(0);
          if (cmd is not null)
          {
            TryExecuteCommand(cmd);
            return;
          }
        }
        if (m_btn2ButtonHover)
        {
          var cmd = commands.ElementAtOrDefault(1);
          if (cmd is not null)
          {
            TryExecuteCommand(cmd);
          }
        }
      }

      /// <summary>
      /// Returns true once a command completes, and false when the command fits neither interface
      /// or throws. Exceptions are logged, not rethrown. Both branches pass the tree's parent
      /// window and the current item.
      /// </summary>
      protected async Task<bool> TryExecuteCommand(ICommand command)
      {
        if (command is IOneCommand<Window, IProjectItem> cmdW)
        {
          try
          {
            var arg = new CommandArgs<Window, IProjectItem>(m_tree.FindParent<Window>(), Item);
            await cmdW.Execute(arg);

            return true;
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error executing site item command | {e}");
          }
        }
        else if (command is IOneCommand<IProjectItem> cmd)
        {
          try
          {
            var arg = new CommandArgs<Window, IProjectItem>(m_tree.FindParent<Window>(), Item);
            await cmd.Execute(arg);

            return true;
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error executing site item command | {e}");
          }
        }

        return false;
      }

      protected bool TryRenderCodeImage(ProjectCode code, out Icon icon)
      {
        icon = default;

        if (m_renderIcon)
        {
          // Picks the dark or light variant of the code's image from the theme appearance. A
          // variant that is not an Svg becomes null and falls through to false.
          var svg = (Rhino.Runtime.Code.Display.Appearance.Dark == Theme.Appearance)
            ? code.Image?.Dark as Rhino.Runtime.Code.Display.Svg
            : code.Image?.Light as Rhino.Runtime.Code.Display.Svg;

          if (svg is { HasImage: true })
          {
            var img1 = svg.ToEtoIcon(Ruler.IconCompact, Theme.Appearance);
            if (img1 != null)
            {
              // Relies on the enum's order: any exposure at or above Private is drawn dimmed, and
              // the rest are drawn as rendered.
              var dim = code.Exposure >= ProjectCodeExposure.Private;
              icon = dim
                ? img1.DimIcon()
                : img1;

              return true;
            }
          }
        }


        return false;
      }

      /// <summary>
      /// Yields the set commands in the fixed order modify, browse, reveal, remove, skipping any
      /// that are null.
      /// </summary>
      protected IEnumerable<IOneAnyCommand<IProjectItem>> QueryCommands()
      {
        if (m_modifyOneCmd is not null)
        {
          yield return m_modifyOneCmd;
        }

        if (m_browseOneCmd is not null)
        {
          yield return m_browseOneCmd;
        }

        if (m_revealOneCmd is not null)
        {
          yield return m_revealOneCmd;
        }

        if (m_removeOneCmd is not null)
        {
          yield return m_removeOneCmd;
        }
      }

      /// <summary>
      /// Lazy: it stops after the second command that can run, so commands after it are never asked
      /// CanExecuteWith. It yields nothing when there is no item.
      /// </summary>
      protected IEnumerable<ICommand> QueryTwoCommands()
      {
        if (Item is null)
        {
          yield break;
        }

        var count = 0;
        foreach (var cmd in QueryCommands())
        {
          if (cmd.CanExecuteWith(Item))
          {
            yield return cmd;
            if (2 == ++count)
            {
              break;
            }
          }
        }
      }

      /// <summary>
      /// The checks are ordered. A message overrides every other icon, then come the Libraries and
      /// Resources folder kinds, then whichever of path, code, language library or resource the
      /// item carries first. If the matching theme lookup fails, the method returns false with a
      /// null icon and no later branch is tried.
      /// </summary>
      protected bool TryGetIcon(IProjectItem item, out Icon icon)
      {
        icon = default;

        if (item.HasMessage)
        {
          if (Theme.TryGetIcon(item.Message.Kind, out var img, IconStyle.Toggled))
          {
            icon = img;
            return true;
          }
        }
        else if (item.Kind is ProjectItemKind.Libraries)
        {
          if (Theme.TryGetIcon(Icons.FolderProjectLibraries, out var img, IconStyle.Default))
          {
            icon = img;
            return true;
          }
        }
        else if (item.Kind is ProjectItemKind.Resources)
        {
          if (Theme.TryGetIcon(Icons.FolderProjectResources, out var img, IconStyle.Default))
          {
            icon = img;
            return true;
          }
        }
        else if (item.TryGet(out ProjectPath path))
        {
          if (Theme.TryGetIcon(path, out var img, IconStyle.Default))
          {
            icon = img;
            return true;
          }
        }
        else if (item.TryGet(out ProjectCode code) is true)
        {
          // Any code that is not Public gets the Toggled style.
          var charm = code.Exposure == ProjectCodeExposure.Public
            ? IconStyle.Default
            : IconStyle.Toggled
            ;
          if (Theme.TryGetIcon(code, out var img, charm))
          {
            icon = img;
            return true;
          }
        }
        else if (item.TryGet(out ILanguageLibrary _))
        {
          if (Theme.TryGetIcon(Icons.FolderLanguageLibrary, out var img, IconStyle.Default))
          {
            icon = img;
            return true;
          }
        }
        else if (item.TryGet(out ProjectResource res))
        {
          if (Theme.TryGetIcon(res.Uri, out var img, IconStyle.Default))
          {
            icon = img;
            return true;
          }
        }

        return false;
      }
      #endregion
    }

    protected class ItemCell : LibraryItemCell<ItemDrawable, IProjectItem>
    {
      /// <summary>
      /// The owning panel; its command properties and RenderIcons are the sources that each
      /// drawable binds to.
      /// </summary>
      protected readonly MainProjects m_projects;

      public ItemCell(MainProjects projects) : base(projects.m_tree)
      {
        m_projects = projects;
      }

      protected override ItemDrawable CreateDrawable()
      {
        return new ItemDrawable(m_tree);
      }

      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        // Bindings run one way from the cell and the panel to the drawable, so setting a command
        // on the panel reaches every drawable this cell creates.
        base.BindDrawable(drawable, args);

        drawable
          .CardBinding
          .Bind(this, c => c.Card, DualBindingMode.OneWay);

        // Commands
        drawable.Bind(cell => cell.ModifyOneCommand, m_projects, cell => cell.ModifyOneCommand, DualBindingMode.OneWay);
        drawable.Bind(cell => cell.BrowseOneCommand, m_projects, cell => cell.BrowseOneCommand, DualBindingMode.OneWay);
        drawable.Bind(cell => cell.RevealOneCommand, m_projects, cell => cell.RevealOneCommand, DualBindingMode.OneWay);
        drawable.Bind(cell => cell.RemoveOneCommand, m_projects, cell => cell.RemoveOneCommand, DualBindingMode.OneWay);

        // Values
        drawable.Bind(cell => cell.RenderIcon, m_projects, cell => cell.RenderIcons, DualBindingMode.OneWay);
      }
    }
  }

  #endregion
}
