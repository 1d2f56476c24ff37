/*
 * Lets the user pick one standard meta data name. Clicking the hosted area opens a context menu
 * filled by StandardNames.AppendToMenu, and the chosen name is assigned to MetaKey. The MetaKey
 * setter falls back to the record comment name for null and ignores a value equal to the current
 * one. Otherwise it stores the name as a single item in persistent data at path zero and schedules
 * a delayed solution expiry. The attributes draw the current key as centred italic text clipped to
 * the hosting bounds. The key is saved and restored as a storable under "MetaKey".
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using GrasshopperIO;
using System;

namespace Grasshopper.Parameters.Special
{
  public sealed class MetaNamePickerAttributes : UserInputAttributes<MetaNamePickerObject>, ISolutionPriority
  {
    public MetaNamePickerAttributes(MetaNamePickerObject owner) : base(owner, 1)
    {
    }
    protected override void ShowUi()
    {
      ContextMenu oasis = new ContextMenu();
      StandardNames.AppendToMenu(oasis.Items, meta =>
      {
        // Assigning through MetaKey, not the field, is what updates persistent data and expires
        // the solution after a pick.
        this.Owner.MetaKey = meta;
      });
      oasis.Show();
    }
    protected override void DrawHostedControl(Eto.Drawing.Context context, UI.Skinning.Skin skin, RectangleF bounds)
    {
      using (context.Graphics.SaveTransformState())
      {
        Eto.Drawing.Font col = skin.Shape.FontWord.ToEtoFont();
        Eto.Drawing.Font cursive = col.Italicize();
        // The clip keeps a long name from drawing outside the hosted area.
        context.Graphics.SetClip(bounds);

        context.Graphics.DrawCenteredText(bounds.Center, cursive, Colors.Black, $"{this.Owner.MetaKey}");

        context.Graphics.ResetClip();

        // The reference check allows Italicize to return the same font; only a distinct italic
        // copy made here is disposed.
        if (!ReferenceEquals(col, cursive))
        {
          cursive.Dispose();
        }
      }
    }
  }

  /// <summary>The unique ID number for the <see cref = "MetaNamePickerObject"/> class.</summary>
  [IoId("00000000-4A43-4889-81BA-84BBC8D9C0C5")]
  public sealed class MetaNamePickerObject : Parameter<MetaName>
  {
    private Data.Meta.MetaName _metaKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaNamePickerObject"/> class.
    /// </summary>
    public MetaNamePickerObject() : this("key", StandardNames.Record.Comment)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="MetaNamePickerObject"/> class.
    /// </summary>
    public MetaNamePickerObject(string userName, Data.Meta.MetaName key) : base(new Nomen(
      "Meta Name Picker", "A picker for standard meta data names.", "Data", "Meta", 0, UI.Rank.Important, null), Parameters.Access.Item)
    {
      this.UserName = userName;
      this.MetaKey = key;
    }

    protected override Doc.IAttributes CreateAttributes()
    {
      return new MetaNamePickerAttributes(this);
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      this.AppendUserNameInput(panel);
    }

    public Data.Meta.MetaName MetaKey
    {
      // A name has been assigned by the end of both constructors, so this fallback covers only
      // reads made before that.
      get => this._metaKey ?? StandardNames.Record.Comment;
      set
      {
        // Default
        value = value ?? StandardNames.Record.Comment;

        // Compare
        if (this._metaKey != null && this._metaKey.Equals(value))
          return;

        // Store
        this._metaKey = value;
        // A single-branch tree at path zero holding just this name replaces any previous
        // persistent data.
        this.PersistentData = Data.Tree<MetaName>.Empty.Add(Data.Path.Zero, this._metaKey);

        // Mutate Document
        this.Document?.Solution.DelayedExpire(this);
      }
    }

    public MetaNamePickerObject(GrasshopperIO.IReader reader) : base(reader)
    {
      // Reading through the setter also rebuilds persistent data and applies the comment-name
      // fallback if the stored value is null.
      this.MetaKey = reader.Storable<MetaName>("MetaKey");
    }
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      writer.Storable("MetaKey", this.MetaKey);
    }
  }
}
