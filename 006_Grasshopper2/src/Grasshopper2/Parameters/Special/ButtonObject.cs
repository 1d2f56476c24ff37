/*
 * Implements a button parameter that outputs one of two stored data trees, depending on whether it
 * is held down. Press and Release flip a private pressed flag and schedule a delayed solution
 * expiry. ProcessResult then picks the down tree while pressed in double-action mode and the up
 * tree otherwise, falling back to an empty tree. The input panel code builds editors for the
 * action kind, the labels, the colours and the up and down values, and each editor records an undo
 * action before it changes a property. The reader constructor and Store use the same set of named
 * fields, and empty trees are not written at all.
 */
#region Using directives

using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Notation = Grasshopper2.Parsing.Notation;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.EntryGrid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using GrasshopperIO;

#endregion

namespace Grasshopper2.Parameters.Special;

[Author("PatM")]
[IoId("00000000-d92b-47f2-8021-de8b47f2aeb7")]
public sealed class ButtonObject : Parameter
  {
    /// <summary>
    /// True between Press and Release, and read by ProcessResult to choose the down tree. It is
    /// neither stored nor restored.
    /// </summary>
    private bool _pressed;

    /// <summary>
    /// The default button outputs false when up and true when down. Because its down value is
    /// non-null, it starts in double-action mode.
    /// </summary>
    public ButtonObject() : this(Garden.Pear<bool>(false), Garden.Pear<bool>(true))
      {
      }

    public ButtonObject(IPear? up, IPear? down) : base(new Nomen("Button", "A button with an Up and a Down state.", "Params", "Input", 40), Access.Item)
      {
        this.UserName = "btn";
        this.UpColour = (Colour) OpenColor.Lime5;
        this.DownColour = (Colour) OpenColor.Lime8;
        this.UpText = string.Empty;
        this.DownText = string.Empty;

        if (up != null)
          this.UpTree = Garden.ITreeFromIPears([up]);

        if (down != null)
          this.DownTree = Garden.ITreeFromIPears([down]);

        // The mode depends only on whether a down value was given. Passing a null up value still
        // yields a double-action button whose UpTree stays null, and ProcessResult then outputs an
        // empty tree.
        this.Action = (down != null) ? ButtonAction.Double : ButtonAction.Single;
      }

    protected override IAttributes CreateAttributes()
      {
        return new ButtonAttributes(this);
      }

    /// <summary>
    /// The panel sections appear in this order: name, state, action kind, then the up controls
    /// followed by the down controls.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel)
      {
        this.AppendUserNameInput(panel);
        this.AppendStateInput(panel, true, true);
        this.AppendButtonKind(panel);
        this.AppendUpControls(panel);
        this.AppendDownControls(panel);
      }

    private void AppendButtonKind(InputPanel panel)
      {
        using (panel.BeginCategory("State"))
          {
            var single = new Nomen("Single Action", "This button only triggers an update on mouse-up events, and only ever outputs the 'up' data.", "Action", "Action");
            var dual = new Nomen("Double Action", "This button triggers updates on mouse-down and mouse-up events.", "Action", "Action");
            // The toggle callback receives the new on/off state. It returns early when switched
            // off, so only the toggle being turned on records undo and sets Action.
            var singleBtn = new RadioToggle(AbstractIcon.FromName("SingleAction"), single, this.Action == ButtonAction.Single, _ =>
            {
              if (!_)
                return;

              Document?.Undo.Do(new VerbNoun("Toggle", "Action"), new PropertyAction(this, nameof(Action), Effects.None));
              this.Action = ButtonAction.Single;
            })
              {
                OnText = "Single",
                OffText = "Single",
                OnColour = OpenColor.Lime2,
                Enabled = true,
                KeyCode = new BarShortcut(Keys.S, "Make this button single-action."),
              };

            var dualBtn = new RadioToggle(AbstractIcon.FromName("DoubleAction"), dual, this.Action == ButtonAction.Double, _ =>
            {
              if (!_)
                return;

              Document?.Undo.Do(new VerbNoun("Toggle", "Action"), new PropertyAction(this, nameof(Action), Effects.None));
              this.Action = ButtonAction.Double;
            })
              {
                OnText = "Double",
                OffText = "Double",
                OnColour = OpenColor.Cyan2,
                Enabled = true,
                KeyCode = new BarShortcut(Keys.D, "Make this button double-action.")
              };

            singleBtn.Style = IconTextStyle.Both;
            dualBtn.Style = IconTextStyle.Both;
            // Both toggles get the shared option width as their minimum and 1000 as their maximum,
            // so the two options line up.
            singleBtn.SetSizeLimits(SharedOptionWidth, 1000);
            dualBtn.SetSizeLimits(SharedOptionWidth, 1000);

            panel.AddBar(false, 28, singleBtn, dualBtn);
          }
      }

    private void AppendUpControls(InputPanel panel) => this.AppendDataControls(panel, true);
    private void AppendDownControls(InputPanel panel) => this.AppendDataControls(panel, false);

    /// <summary>
    /// Builds two bars for one state: a label field with a colour button, and a value field with a
    /// tree-editor button. The up flag decides which properties every handler below reads and
    /// writes.
    /// </summary>
    private void AppendDataControls(InputPanel panel, bool up)
      {
        string stem = up ? "Up" : "Down";
        using (panel.BeginCategory($"Mouse {stem} State"))
          {
            var labelN = new Nomen($"{stem} Label", $"Button label for the '{stem.ToLowerInvariant()}' state.");
            var colourN = new Nomen($"{stem} Colour", $"Button colour for the '{stem.ToLowerInvariant()}' state.");
            var dataN = new Nomen($"{stem} Value", $"Value to output in the '{stem.ToLowerInvariant()}' state.");
            var treeN = new Nomen($"{stem} Tree", $"Edit the entire data tree associated with the '{stem.ToLowerInvariant()}' state.");

            var labelTb = new TextField(null, labelN, up ? UpText : DownText)
              {
                Placeholder = $"{stem} Label"
              };

            // Undo is recorded and the label assigned only when the text really differs, but the
            // display is expired on every text event.
            labelTb.TextChanged += (sender, newText) =>
            {
              if (up)
                {
                  if (!string.Equals(UpText, newText))
                    {
                      Document?.Undo.Do(new VerbNoun("Change", "Up Text"), new PropertyAction(this, nameof(UpText), Effects.InvalidateDisplay));
                      UpText = newText;
                    }
                }
              else
                {
                  if (!string.Equals(DownText, newText))
                    {
                      Document?.Undo.Do(new VerbNoun("Change", "Down Text"), new PropertyAction(this, nameof(DownText), Effects.InvalidateDisplay));
                      DownText = newText;
                    }
                }

              this.ExpireDisplay();
            };


            // The picker calls the action on each colour change. Each call is compared with the
            // state's current colour, so an unchanged pick records no undo step.
            var colourB = new PushButton(null, colourN, () =>
              {
                var currentColour = up ? UpColour : DownColour;
                var layout = PickerLayout.ChannelSliders | PickerLayout.ModelButtons | PickerLayout.ColourCode;
                Action<ColourPicker> action = picker =>
                {
                  if (up)
                    {
                      if (picker.CurrentColour != UpColour)
                        {
                          Document?.Undo.Do(new VerbNoun("Change", "Up Colour"), new PropertyAction(this, nameof(UpColour), Effects.InvalidateDisplay));
                          UpColour = (Colour) picker.CurrentColour;
                        }
                    }
                  else
                    {
                      if (picker.CurrentColour != DownColour)
                        {
                          Document?.Undo.Do(new VerbNoun("Change", "Down Colour"), new PropertyAction(this, nameof(DownColour), Effects.InvalidateDisplay));
                          DownColour = (Colour) picker.CurrentColour;
                        }
                    }

                  this.ExpireDisplay();
                };

                ColourPickerControl.Show(currentColour, layout, changed: action);
              })
              {
                // The button face colours are read once, when the panel is built.
                OnColour = up ? UpColour.ToEto() : DownColour.ToEto(),
                OffColour = up ? UpColour.ToEto() : DownColour.ToEto(),
                Style = IconTextStyle.None,
              };


            panel.AddBar(false, labelTb, Spacer.Default(), colourB);

            // When the stored tree cannot be shown as one value, the value field is disabled and
            // shows the tree-editor hint instead. An example is a tree with two paths, or one path
            // holding three items.
            bool hasHonestToGoodnessTree = IsHonestToGoodnessTree(up ? UpTree : DownTree, out string? tbText);

            if (hasHonestToGoodnessTree)
              {
                dataN = dataN.WithInfo($"The '{stem.ToLowerInvariant()}' state contains multiple values and can only be edited using the tree editor.");
              }

            var dataTb = new TextField(null, dataN, tbText) 
              { 
                Enabled = !hasHonestToGoodnessTree,
                Placeholder = "null"
              };

            // Each text change is parsed as a single value, and the raw text is kept in the item's
            // UserText metadata, so the field can later show it back exactly as typed. The parsed
            // value is then wrapped in a one-item tree.
            dataTb.TextChanged += (sender, e) =>
            {
              var sniff = Interpret.Sniff(Fragments.Create(e, Fragmentation.Default), Notation.SingleValue, out var notation);
              var meta = MetaData.Empty.Add(StandardNames.Record.UserText, e);
              var pear = Garden.IPear(sniff.Value, meta);

              if (up)
                {
                  Document?.Undo.Do(new VerbNoun("Edit", "Up Data"), new PropertyAction(this, nameof(UpTree), Effects.None));
                  this.UpTree = Garden.ITreeFromIPears([pear]);
                  // Only edits to the up value schedule a solution expiry here. Down-value edits
                  // just replace the tree.
                  this.Document?.Solution.DelayedExpire(this);
                }
              else
                {
                  Document?.Undo.Do(new VerbNoun("Edit", "Down Data"), new PropertyAction(this, nameof(DownTree), Effects.None));
                  this.DownTree = Garden.ITreeFromIPears([pear]);
                }
            };


            // Opens a modal grid editor on the current tree. StateModified sets a flag, and only
            // when that flag is set after the dialog closes is undo recorded and the tree replaced
            // with the grid's modified tree. Closing without edits changes nothing.
            var treeB = new PushButton(AbstractIcon.FromName("EditTree"), treeN, () =>
              {
                var tree = up ? UpTree : DownTree;
                var grid = new GridControl(tree, new GenericAssistant(true));
                bool modified = false;
                grid.StateModified += (_, __) => modified = true;

                Dialog dialog = new Dialog
                  {
                    Size = new Size(250, 300),
                    MinimumSize = new Size(200, 200),
                    Resizable = true,
                    Minimizable = false,
                    Maximizable = false,
                    Title = $"Button {stem} Data",
                    ShowInTaskbar = false,
                    Owner = Editor.Instance,
                    Content = grid
                  };

                dialog.ShowModal();

                if (modified)
                  {
                    if (up)
                      {
                        Document?.Undo.Do(new VerbNoun("Edit", "Up Data"), new PropertyAction(this, nameof(UpTree), Effects.None));
                        this.UpTree = grid.ModifiedTree;
                        // As with the text field, only the up tree triggers a delayed expiry after
                        // a tree edit.
                        this.Document?.Solution.DelayedExpire(this);
                      }
                    else
                      {
                        Document?.Undo.Do(new VerbNoun("Edit", "Down Data"), new PropertyAction(this, nameof(DownTree), Effects.None));
                        this.DownTree = grid.ModifiedTree;
                      }
                  }
              })
              {
                Style = IconTextStyle.Icon
              };

            panel.AddBar(false, dataTb, Spacer.Default(), treeB);
          }
      }



    public ButtonAction Action { get; set; }

    public ITree? UpTree { get; set; }
    public ITree? DownTree { get; set; }

    /// <summary>
    /// Returns true, meaning the tree can only be edited in the tree editor, when the tree is null,
    /// has a path count other than one, has a first path other than Path.Zero, or has a first twig
    /// without exactly one leaf. For example, one path {0} holding a single item returns false,
    /// with that item's text.
    /// </summary>
    private static bool IsHonestToGoodnessTree(ITree? tree, out string? text)
      {
        if (tree == null
         || tree.PathCount != 1
         || tree.Paths[0] != Path.Zero
         || tree.Twigs[0].LeafCount != 1)
          {
            text = "edit tree →";
            return true;
          }

        // Text comes from the leaf's UserText metadata when present. A null leaf gives empty text.
        // Otherwise the item's ToString is used, replaced by the type assistant's formatting when
        // one exists for its type.
        IPear? pear = tree.Twigs[0][0];

        if (pear.TryMeta<string>(StandardNames.Record.UserText, out string? pearText))
          text = pearText;
        else if (pear == null)
          {
            text = string.Empty;
            return false;
          }
        else
          {
            text = pear.Item.ToString();

            // Give our text a chance to be better written.
            var assistant = TypeAssistantServer.FindByType(pear.Type);
            if (assistant != null)
              text = assistant.Format(pear.Item);
          }

        return false;
      }


    public Colour UpColour { get; set; }
    public Colour DownColour { get; set; }

    public string? UpText { get; set; }
    public string? DownText { get; set; }

    public override ITypeAssistant? TypeAssistantWeak => null;


    /// <summary>
    /// Repeated presses without a release do nothing. A press schedules a delayed expiry in either
    /// mode.
    /// </summary>
    public void Press()
      {
        if (_pressed)
          return;
        _pressed = true;

        this.Document?.Solution.DelayedExpire(this);
      }

    /// <summary>
    /// Does nothing unless pressed. In single-action mode it only clears the flag without expiring,
    /// since the output there never depends on the pressed state.
    /// </summary>
    public void Release()
      {
        if (!_pressed)
          return;
        _pressed = false;

        if (this.Action == ButtonAction.Double)
          this.Document?.Solution.DelayedExpire(this);
      }

    /// <summary>
    /// Single mode always yields UpTree. Double mode yields DownTree while pressed and UpTree once
    /// released. Any other Action value leaves the tree null, and a null choice becomes an empty
    /// tree.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
      {
        ITree? tree = null;
        switch (Action)
          {
            case ButtonAction.Single :
              tree = UpTree;
              break;

            case ButtonAction.Double :
              if (this._pressed)
                tree = DownTree;
              else
                tree = UpTree;
              break;
          }

        intermediateResult.SetTree(tree ?? Garden.ITreeEmpty());

        return intermediateResult;
      }



    // Serialization and Deserialization
    public ButtonObject(IReader reader) : base(reader)
      {
        // Reads the same names that Store writes. Trees missing from the stored data come back as
        // empty trees rather than null.
        this.Action = (ButtonAction) reader.Integer32(nameof(Action));
        this.UpColour = reader.Storable<Colour>(nameof(UpColour))!;
        this.DownColour = reader.Storable<Colour>(nameof(DownColour))!;
        this.UpText = reader.String(nameof(UpText));
        this.DownText = reader.String(nameof(DownText));
        this.UpTree = RestoreValues(reader, nameof(UpTree));
        this.DownTree = RestoreValues(reader, nameof(DownTree));
      }


    /// <summary>
    /// An empty tree is returned both when no child reader exists under the name and when the tree
    /// cannot be read.
    /// </summary>
    private static ITree RestoreValues(IReader reader, string name)
      {
        if ((reader = reader.FindReader(name)) == null)
          return Garden.ITreeEmpty();

        return Garden.ReadITree(reader) ?? Garden.ITreeEmpty();
      }


    /// <summary>
    /// Null labels are written as empty strings, and the base parameter data is written after the
    /// button's own fields.
    /// </summary>
    public override void Store(IWriter writer)
      {
        writer.Integer32(nameof(Action), (int) Action);
        writer.Storable(nameof(UpColour), UpColour);
        writer.Storable(nameof(DownColour), DownColour);
        writer.String(nameof(UpText), UpText ?? string.Empty);
        writer.String(nameof(DownText), DownText ?? string.Empty);
        StoreValues(writer, nameof(UpTree), UpTree);
        StoreValues(writer, nameof(DownTree), DownTree);

        base.Store(writer);
      }


    /// <summary>
    /// Null or pathless trees are skipped entirely, and RestoreValues then turns the missing entry
    /// into an empty tree. Values that fail to write are counted and logged, not thrown.
    /// </summary>
    private static void StoreValues(IWriter writer, string name, ITree? tree)
      {
        if (tree == null || tree.PathCount == 0)
          return;

        int failCount = Garden.WriteITree(writer.CreateWriter(name), tree).Item2;
        if (failCount != 0)
          Logger.Add(Level.Error, $"Failed to write {failCount} values in the button {name} tree.");
      }
  }
