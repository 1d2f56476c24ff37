/*
 * Shows an animation's bindings as a scrolling vertical stack of cards followed by an add button,
 * and turns clicks on each card into events that carry that card's binding. Populate clears the
 * stack and builds it again from the bindings, so it must be called again whenever they change.
 * PinWidth sets every card to the visible width minus the padding, and it runs after each rebuild
 * and on each resize.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;

namespace Grasshopper2.Animation
{
  internal sealed class AnimationWell : Scrollable
  {
    /// <summary>
    /// Padding around the stack and the vertical gap between cards, in pixels; PinWidth subtracts
    /// it twice, once for each side.
    /// </summary>
    private const int Inset = 6;
    private const int AddHeight = 34;

    private readonly Doc.Document _document;
    private readonly DynamicLayout _stack;
    /// <summary>
    /// Cards from the latest Populate call, kept apart from the layout so PinWidth can size them
    /// without touching the add button.
    /// </summary>
    private readonly List<AnimationCard> _cards = new List<AnimationCard>();

    public AnimationWell(Doc.Document document)
    {
      _document = document;
      Border = BorderType.Bezel;
      ExpandContentWidth = true;
      BackgroundColor = WellColour;

      _stack = new DynamicLayout
      {
        Padding = new Padding(Inset),
        DefaultSpacing = new Size(0, Inset),
        BackgroundColor = WellColour,
      };
      Content = _stack;

      SizeChanged += (sender, e) => PinWidth();
    }

    public static Color WellColour => OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.05f);

    public event EventHandler<AnimationBindingEventArgs> RemoveRequested;
    public event EventHandler<AnimationBindingEventArgs> FrameCountRequested;
    public event EventHandler<AnimationLimitEventArgs> LimitRequested;
    public event EventHandler<AnimationLimitEventArgs> EnableRequested;
    public event EventHandler AddRequested;

    public void Populate(Animation animation)
    {
      _stack.Clear();
      _cards.Clear();

      if (animation != null)
      {
        AnimationBinding[] bindings = animation.Bindings;
        for (int i = 0; i < bindings.Length; i++)
        {
          AnimationCard card = new AnimationCard(bindings[i], _document);
          // Read into a local declared inside the loop so each lambda below captures its own
          // binding; a lambda that captured i would see its value only after the loop had ended.
          AnimationBinding binding = bindings[i];
          card.RemoveButton.Click += (sender, e) => RemoveRequested?.Invoke(this, new AnimationBindingEventArgs(binding));
          card.Ideal.Click += (sender, e) => FrameCountRequested?.Invoke(this, new AnimationBindingEventArgs(binding));
          // Both limit events reuse AnimationLimitEventArgs, so for EnableRequested the Start flag
          // carries the enabled state rather than which limit was clicked.
          card.LimitClicked += (sender, start) => LimitRequested?.Invoke(this, new AnimationLimitEventArgs(binding, start));
          card.EnableToggled += (sender, enabled) => EnableRequested?.Invoke(this, new AnimationLimitEventArgs(binding, enabled));
          _cards.Add(card);
          _stack.Add(card);
        }
      }

      Button add = new Button { Text = "Add Animating Object…", Height = AddHeight };
      add.Click += (sender, e) => AddRequested?.Invoke(this, EventArgs.Empty);
      _stack.Add(add);
      // An empty row with yscale takes up the spare height, so the cards and the button stay
      // packed at the top.
      _stack.Add(null, yscale: true);
      _stack.Create();
      PinWidth();
    }

    private void PinWidth()
    {
      try
      {
        // A 300-pixel visible width gives 288-pixel cards; before layout the width can be below 1,
        // and then the cards are left as they are.
        int width = this.VisibleRect.Width - Inset * 2;
        if (width < 1) return;

        for (int i = 0; i < _cards.Count; i++) _cards[i].Width = width;
      }
      catch (Exception e)
      {
        // Exceptions are logged rather than thrown because this also runs from the SizeChanged
        // handler.
        Logger.Add(e, "AnimationWell.PinWidth()");
      }
    }
  }

  /// <summary>
  /// Start tells which limit was clicked for LimitRequested and holds the enabled state for
  /// EnableRequested.
  /// </summary>
  internal sealed class AnimationLimitEventArgs : EventArgs
  {
    public AnimationLimitEventArgs(AnimationBinding binding, bool start)
    {
      Binding = binding;
      Start = start;
    }

    public AnimationBinding Binding { get; }
    public bool Start { get; }
  }

  internal sealed class AnimationBindingEventArgs : EventArgs
  {
    public AnimationBindingEventArgs(AnimationBinding binding)
    {
      Binding = binding;
    }

    public AnimationBinding Binding { get; }
  }
}
