/*
 * Shows one display per metadata name of a document as a vertical list. The list is built on a
 * background task and laid out and painted when the control paints. BeginUpdate computes the
 * summaries, turns each entry into a display and swaps the array in under a lock. Paint runs
 * Layout, which re-sorts by RelevantName when it changed and stacks the items. If Layout changed
 * the height, that paint is dropped, because the resize handler asks for another one. Only items
 * inside the visible part of a parent Scrollable are drawn, in alternating stripes.
 */
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Eto.Forms;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Data.Meta.Summary {
  public class MetaDataFeed : Drawable {

    public MetaDataFeed() {
      this.Paint += this.PaintHandler;

      // A new width changes every item's width, so positions must be recomputed.
      this.SizeChanged += (_, _) => {
        this._layoutDirty = true;
        this.Invalidate();
      };
    }

    public Document Document { get; private set; }

    public string RelevantName {
      get => this._relevant ?? string.Empty;
      set {
        // Setting an equal name does nothing. Otherwise the repaint lets Layout notice the
        // difference from _lastRelevantKey.
        if (string.Equals(this._relevant, value, StringComparison.InvariantCulture)) {
          return;
        }
        this._relevant = value;
        this.Invalidate();
      }
    }
    private string _relevant;

    public void BeginUpdate(Document document, CancellationToken token) {
      if (document is null) {
        return;
      }
      _ = Task.Run(() => {
        var summary = document.Objects.MetaDataSummaries(token);
        var items = new List<ISummaryEntryDisplay>();
        foreach (var entry in summary.Values) {
          items.Add(entry.EmitDisplay());
        }
        var itemsOut = items.ToArray();

        lock (this) {
          this._items = itemsOut;
          this._layoutDirty = true;
          // RelevantName is never null, so clearing the key makes the next Layout sort the fresh
          // items.
          this._lastRelevantKey = null;
        }
        this.InvalidateSafe();
      });
    }

    /// <summary>
    /// Returns true only when it changed the control height. With no items the height is fixed at
    /// 50.
    /// </summary>
    bool Layout() {

      bool AssignHeight(int height) {
        if (this.Height == height) {
          return false;
        }
        this.Height = height;
        return true;
      }

      var items = this._items;
      if (items.IsNullOrEmpty()) {
        return AssignHeight(50);
      }

      var r = this.RelevantName;
      if (!string.Equals(this._lastRelevantKey, r)) {
        Sort(items, r);
        this._lastRelevantKey = r;
        this._layoutDirty = true;
      }

      if (this._layoutDirty) {
        this._layoutDirty = false;

        int y = 0;
        for (int i = 0; i < items.Length; i++) {
          // Width is set before Bounds is read so each item's bottom reflects the current width.
          // Items are separated by 12 pixels.
          items[i].Width = this.Width;
          items[i].Location = new Point(0, y);
          y = items[i].Bounds.Bottom + 12;
        }
        return AssignHeight(y);
      }
      return false;
    }

    private ISummaryEntryDisplay[] _items;
    string _lastRelevantKey;
    bool _layoutDirty = true;

    /// <summary>
    /// Ranks items by the edit distance between the key and the same-length prefix of their name,
    /// smallest first. For key "col", "colour" scores 0 and "width" (prefix "wid") scores 3.
    /// Array.Sort is not stable, so items with equal scores may swap. The array is sorted in place,
    /// so _items itself is reordered.
    /// </summary>
    static void Sort(ISummaryEntryDisplay[] items, string relevantKey) {

      if (string.IsNullOrWhiteSpace(relevantKey)) {
        return;
      }

      var weighting = new int[items.Length];
      for (int i = 0; i < items.Length; i++) {
        var component = items[i].Entry.Name.ToString();
        if (component.Length > relevantKey.Length) {
          component = component.Substring(0, relevantKey.Length);
        }
        weighting[i] = Prose.Distance(relevantKey, component, StringComparison.InvariantCultureIgnoreCase, Prose.StringMetric.Damerau);
      }
      Array.Sort(weighting, items);
    }

    private void PaintHandler(object sender, PaintEventArgs e) {

      bool dirty = this.Layout();
      if (dirty) {
        return;
      }

      lock (this) {
        if (this._items.IsNullOrEmpty()) {
          e.Graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), SystemColors.ControlText, "No meta data yet", new RectangleF(0, 0, this.Width, this.Height), TextAlignment.Center);
          return;
        }

        var target = new Rectangle(0, 0, this.Width, this.Height);
        if (this.Parent is Scrollable scroll) {
          target = scroll.VisibleRect;
        }
        var context = Context.CreateFromGraphics(e.Graphics, Colors.Transparent);

        bool stripe = false;
        foreach (var item in this._items) {
          // The stripe flips before the visibility checks, so each item keeps the same shading
          // however far the view is scrolled.
          stripe ^= true;
          if (item.Bounds.Bottom <= target.Top) {
            continue;
          }
          // Layout stacks items top to bottom, so the first item below the view ends the loop.
          if (item.Bounds.Top >= target.Bottom) {
            break;
          }
          if (stripe) {
            e.Graphics.FillRectangle(SystemColors.ControlText.WithA(0.1f), item.Bounds.AdjustSides(0, 6));
          }

          item.Draw(context, this.BackgroundColor, SystemColors.ControlText, OpenColor.Gray4);
        }
        if (context.RedrawRequired) {
          this.Invalidate();
        }
      }
    }
  }
}
