/*
 * Hosts a TableOfContents model inside a FlexControl: draws it, repaints on its display and
 * selection changes, and re-raises its selection and content-modified events from this control.
 * The model is rebuilt from scratch whenever the automatic-content setting changes or the
 * documentation database expires. A primary click picks items. An alternate click builds a context
 * menu of edit commands for the clicked term, spec or topic. When the parent is a Scrollable, the
 * control keeps the scroll offset steady across height changes and centres items the model asks to
 * scroll to.
 */
using System;
using System.Linq;
using DocumentationPlatform;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Flex;
using Eto.Forms;
using Grasshopper2.Extensions;
using System.Collections.Generic;
using Grasshopper2.DocumentationEditor;
using System.IO;
using Command = Eto.Forms.Command;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Framework;
using Eto.Drawing;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Documentation
{
  internal sealed class TableOfContentsControl : FlexControl
  {
    /// <summary>
    /// Replaced rather than mutated on rebuild; each new instance must go through RegisterTOC
    /// before assignment, or its repaint, height and selection events would never reach this
    /// control.
    /// </summary>
    TableOfContents _toc = new TableOfContents();

    public event EventHandler? SelectionChanged;
    
    public event EventHandler? SelectedContentModified;

    public TableOfContentsControl()
    {
      AllowPan = false;
      AllowZoom = false;
      AllowScrollGesture = false;
      Draw += DrawHandler;
      Shown += ShownHandler;
      MouseDown += MouseDownHandler;
      MouseDwell += MouseDwellHandler;

      RegisterTOC(_toc);

      SkinServer.CurrentChanged += (_, __) =>
      {
        this.InvalidateSafe();
      };

      Settings.AutomaticDocumentationContent.Changed += (_, __) =>
      {
        var toc = new TableOfContents();
        RegisterTOC(toc);
        _toc = toc;
        Invalidate();
      };
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Paired with the removal in OnUnLoad, so database expiry only rebuilds the model while the
      // control is loaded.
      Docs.DatabaseExpired += DatabaseExpiredHandler;
    }

    protected override void OnUnLoad(EventArgs e)
    {
      Docs.DatabaseExpired -= DatabaseExpiredHandler;
      base.OnUnLoad(e);
    }

    void DatabaseExpiredHandler(object? sender, EventArgs e)
    {
      // The rebuild is queued onto the UI thread, and the control may already be disposed by the
      // time the callback runs.
      Application.Instance.AsyncInvoke(() =>
      {
        if (IsDisposed) return;
        var toc = new TableOfContents();
        RegisterTOC(toc);
        _toc = toc;
        Invalidate();
      });
    }

    private void RegisterTOC(TableOfContents toc)
    {
      toc.DisplayChanged += (_, __) =>
      {
        Invalidate();
      };

      toc.HeightChanged += (_, __) =>
      {
        // Reads the captured instance rather than _toc, so the height comes from the model that
        // raised the event.
        HeightChangedHandler(toc.CurrentHeight);
      };

      toc.SelectionChanged += (_, __) =>
      {
        Invalidate();
      };

      toc.SelectionChanged += (_, args) =>
      {
        SelectionChanged?.Invoke(this, args);
      };

      toc.SelectedContentModified += (_, args) =>
      {
        SelectedContentModified?.Invoke(this, args);
      };

      toc.ScrollRequested += ScrollRequestedHandler;
    }


    /// <summary>
    /// Scroll offset saved before the first height change of a burst and restored once by a queued
    /// callback; null means no restore is pending.
    /// </summary>
    int? _pendingScrollY;

    void ShownHandler(object? sender, EventArgs e)
    {
      if(Parent is Scrollable scrollable)
      {
        // Drawing is limited to the visible rectangle, so every scroll needs a repaint to fill the
        // newly exposed area.
        scrollable.Scroll += (_, __) => Invalidate();
      }
    }
    /// <summary>
    /// Changing Height can move the parent's scroll position, so the first change saves the current
    /// Y and queues one restore. Later changes before that callback runs only update Height. The
    /// restore clips to the new range, e.g. Height 1000 with a 400-pixel client area gives max 600,
    /// so a saved Y of 800 becomes 600.
    /// </summary>
    void HeightChangedHandler(int height)
    {
      var parent = Parent;
      var scrollable = parent as Scrollable;
      if (scrollable is null)
      {
        Height = height;
        return;
      }

      bool alreadyPending = _pendingScrollY.HasValue;

      if(!alreadyPending)
      {
        _pendingScrollY = scrollable.ScrollPosition.Y;
      }

      Height = height;

      if (alreadyPending)
      {
        return;
      }

      var app = Application.Instance;
      app.AsyncInvoke(() =>
      {
        // ScrollRequestedHandler clears the pending value, and an explicit scroll request then
        // wins over the restore.
        if (!_pendingScrollY.HasValue)
        {
          return;
        }

        var position = _pendingScrollY.Value;
        _pendingScrollY = null;

        int max = Math.Max(0, Height - scrollable.ClientSize.Height);
        scrollable.ScrollPosition = new Point(scrollable.ScrollPosition.X, position.Clip(0, max));
      });
    }

    void ScrollRequestedHandler(object? sender, TocItemEventArgs e)
    {
      _pendingScrollY = null;

      if (Parent is not Scrollable scrollable)
      {
        return;
      }

      // Centres the item's middle in the viewport, e.g. viewport 300, item middle 500 gives 350,
      // clipped to Height minus viewport (1200 − 300 = 900), so 350 stays.
      int visHeight = scrollable.Height;
      int itemY = e.Item.Bounds.MiddleY;
      itemY -= visHeight / 2;
      var max = Height - visHeight;
      itemY = itemY.Clip(0, max);


      scrollable.ScrollPosition = new Point(0, itemY);
    }

    void MouseDownHandler(object? sender, MouseEventArgs e)
    {
      // Exact equality, so a press reporting both buttons at once matches neither branch.
      if (e.Buttons == MouseButtons.Primary)
      {
        MouseDownPrimaryHandler(e);
      }
      else if (e.Buttons == MouseButtons.Alternate)
      {
        MouseDownAlternateHandler(e);
      }
    }

    void MouseDownPrimaryHandler(MouseEventArgs e)
    {
      e.Handled = true;
      // Repaints only when Pick reports a change.
      if (_toc.Pick(e.Location, this.SelectionMode()))
      {
        Invalidate();
      }
    }

    void MouseDownAlternateHandler(MouseEventArgs e)
    {
      e.Handled = true;
      var menu = new ContextMenu();
      var tocItem = _toc.ItemAt(e.Location);
      AppendEditItems(menu, tocItem);
      // The menu stays hidden when nothing is editable, including a click on empty space where
      // ItemAt gives null.
      if (menu.Items.Count > 0)
      {
        menu.Show();
      }
    }


    void AppendEditItems(ContextMenu menu, TocItem? item)
    {
      // Requires a non-blank authoring folder, so IsEditablePath's build-from-source shortcut only
      // matters when that folder is also set.
      if(item is null ||
        !item.Selectable ||
        string.IsNullOrWhiteSpace(Folders.DocumentationAuthoringFolder))
      {
        return;
      }

      var content = item.Content;
      if(content is null)
      {
        return;
      }

      if(content is Term asTerm)
      {
        AppendTermEditItems(menu, asTerm);
      }
      else if(content is Spec asSpec)
      {
        AppendSpecEditItems(menu, asSpec);
      }
      else if (content is Topic topic)
      {
        AppendTopicEditItems(menu, topic);
      }
    }

    /// <summary>
    /// Blank paths are never editable. Source builds accept any path. Otherwise the path must start
    /// with the authoring folder.
    /// </summary>
    static bool IsEditablePath(string path)
    {
      if(string.IsNullOrWhiteSpace(path))
      {
        return false;
      }

      if (Folders.IsBuildFromSource)
      {
        return true;
      }

      var folder = Folders.DocumentationAuthoringFolder;

      if(string.IsNullOrWhiteSpace(folder))
      {
        return false;
      }
      return path.StartsWith(folder);
    }

    void EditContentHandler(Content? content)
    {
      if(content is null)
      {
        return;
      }
      // Opens a modeless editor owned by this control's window.
      var editor = new Editor(content, content.FilePath, Docs.Database, Docs.DefaultFolderStructure);
      editor.Owner = ParentWindow;
      editor.Show();
    }

    void AppendTermEditItems(ContextMenu menu, Term term)
    {
      var partials = Docs.Database.FindPartialTerms(new ContentId(term));
      if(partials.IsNullOrEmpty())
      {
        return;
      }

      // A single partial gets a plain "Edit word…" item. Several partials get one item each,
      // labelled with the word plus its Kind. Partials outside editable paths are left out.
      if(partials.Length == 1)
      {
        if(IsEditablePath(partials[0].FilePath))
        {
          var item = Cmd.Create(
              $"Edit {partials[0].Word}…",
              $"Edit the definition for '{partials[0].Word}'.",
              (_, __) => EditContentHandler(partials[0]));
          menu.Items.Add(item);
        }
      }
      else
      {
        foreach(var partial in partials)
        {
          if (IsEditablePath(partial.FilePath))
          {
            var pitem = Cmd.Create(
                $"Edit {partial.Word}{partial.Kind}…",
                $"Edit the partial definition for '{partial.Word}{partial.Kind}'.",
                (_, __) => EditContentHandler(partial));
            menu.Items.Add(pitem);
          }
        }
      }
    }

    void AppendSpecEditItems(ContextMenu menu, Spec spec)
    {
      var proxy = ObjectProxies.FindById(spec.Id);
      // Specs whose id has no object proxy get no menu items at all.
      if (proxy is not null)
      {
        // Opens an example file in the editor, first starting it with the "_GH2" script if none
        // exists. When the opened document is this file, the handler waits for its modified flag
        // to fall back to false, then wipes that file's image caches and raises the
        // content-modified event so the changed images show.
        Action<string> openFile = file =>
        {
          var editor = UI.Editor.Instance;

          // If nobody has an editor open, launch us.
          // Otherwise the file would not open.
          if (editor is null)
          {
            Rhino.RhinoApp.RunScript("_GH2", false);
          }

          // Okay no way to 'await' other than to spin.
          editor = UI.Editor.Instance;
          if (editor is null)
          {
            return;
          }

          if (editor.Documents.TryOpenDocument(file, UI.Canvas.OpenDocumentOptions.Default))
          {
            // here we listen until the first edit, and then we 
            // wipe the image cache so that we can see any edits
            // we made to the image.
            var doc = editor.Canvas.Document;
            if (string.Equals(doc.File.Path, file, StringComparison.OrdinalIgnoreCase))
            {
              doc.ModifiedChanged += (_, e) =>
              {
                if (!e.NewState)
                {
                  Docs.Database.WipeImageCaches(doc.File.FileName);
                  _toc.OnSelectedContentModified();
                }
              };
            }
          }
        };

        var cmd = Cmd.Create(
          "Edit Specification…",
          $"Edit the spec for the '{proxy.Nomen.Name}' object.",
          (_, __) => EditContentHandler(spec));
        // The spec item is always added, at the top of the menu, but disabled when its file is not
        // editable.
        cmd.Enabled = IsEditablePath(spec.FilePath);
        menu.Items.Add(cmd, 0);

        foreach (var example in spec.Examples.Values)
        {
          var examplePath = Docs.Database.FindFile(example);
          // Examples with no file found on disk get no item.
          if (string.IsNullOrWhiteSpace(examplePath) || !File.Exists(examplePath))
          {
            continue;
          }

          var item = Cmd.Create(
            "Edit " + example,
            "Edit the '" + example + "' example file.",
            (_, __) => openFile(examplePath));
          menu.Items.Add(item);
        }
      }
    }

    void AppendTopicEditItems(ContextMenu menu, Topic topic)
    {
      if(IsEditablePath(topic.FilePath))
      {
        var item = Cmd.Create(
            "Edit Topic…",
            $"Edit the '{topic.Title}' topic.",
            (_, __) => EditContentHandler(topic));
        menu.Items.Add(item);
      }
    }

    void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
    {
    }

    void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
      // Bounds follow the control's size. A zero-size control is not drawn.
      var mint = new RectangleF(0.0F, 0, Width, Height);
      if (mint.IsEmpty)
      {
        return;
      }

      // Assigned only on change, so the model is not re-laid out on every paint.
      if (_toc.Bounds != mint)
      {
        _toc.Bounds = mint;
      }

      // Since the parent might be a scrollable region,
      // don't waste time drawing outside of it.
      var vis = new Rectangle(0, 0, Width, Height);
      if (Parent is Scrollable scrollable)
      {
        // Only the part visible through the scroller is drawn.
        vis = scrollable.VisibleRect;
      }

      _toc.Draw(e.Graphics.ControlContext, vis);
    }

    public Content? CustomItem => _toc.CustomItem;

    public IEnumerable<Topic> SelectedTopics => _toc.SelectedTopics;
    public IEnumerable<Spec> SelectedSpecs => _toc.SelectedSpecs;
    public IEnumerable<Term> SelectedTerms => _toc.SelectedTerms;

    public void SelectCustom(Content customContent)
    {
      _toc.SelectCustom(customContent);
    }

    public void SelectAndShow(Content content)
    {
      _toc.SelectAndShow(content);
    }

    /// <summary>
    /// Passes custom and listed content through to the model, which decides what to show.
    /// </summary>
    public void Reflect(Content? customContent, Content[] listedContent)
    {
      _toc.Reflect(customContent, listedContent);
    }
  }
}
