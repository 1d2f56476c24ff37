/*
 * A parameter holding a single MetaName picked from the standard names. MetaKey never yields null:
 * reads and writes both fall back to the record comment name. Each change rebuilds the persistent
 * data as a one-item tree at Path.Zero and schedules a delayed expiry when the object is in a
 * document. The key is persisted as a storable under the name "MetaKey".
 */
using System;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-4A43-4889-81BA-84BBC8D9C0C5")]
  [Author("JaneQ")]
  public sealed class MetaNamePickerObject : Parameter<MetaName>
  {
    public MetaName MetaKey
    {
      get => _metaKey ?? StandardNames.Record.Comment;
      set
      {
        // A null key becomes the record comment name, so the backing field is never set to null.
        value ??= StandardNames.Record.Comment;
        // While the field is still null, as on first assignment, this check never returns early,
        // so construction always fills the persistent data.
        if (_metaKey is not null && _metaKey.Equals(value)) { return; }

        _metaKey       = value;
        PersistentData = Tree<MetaName>.Empty.Add(Path.Zero, _metaKey);
        Document?.Solution.DelayedExpire(this);
      }
    }  
    private MetaName _metaKey;

    public MetaNamePickerObject()
      : this("key", StandardNames.Record.Comment)
    { }

    public MetaNamePickerObject(string userName, MetaName key)
      : base(new Nomen("Meta Name Picker", "A picker for standard meta data names.", "Data", "Meta", 0, Rank.Important), Access.Item)
    {
      UserName = userName;
      MetaKey  = key;
    }
    protected override IAttributes CreateAttributes() => new MetaNamePickerAttributes(this);

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
    }

    public MetaNamePickerObject(IReader reader) : base(reader)
    {
      // The loaded value goes through the setter, so a null becomes the default and the persistent
      // data is rebuilt.
      MetaKey = reader.Storable<MetaName>(nameof(MetaKey));
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable(nameof(MetaKey), MetaKey);
    }
  }
}
