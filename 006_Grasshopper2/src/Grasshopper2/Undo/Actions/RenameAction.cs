/*
 * Records an object's user name. Undo and redo both swap the stored name with the object's current
 * one, so repeated calls alternate between the two names.
 */
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-d8cf-4c46-a0d9-54144fd74ef5")]
  [UiName("Object Name")]
  public sealed class RenameAction : ObjectAction
  {
    public RenameAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      Name = obj.UserName;
    }
    public RenameAction(IReader reader)
      : base(reader)
    {
      Name = reader.String("Name");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Name", Name);
    }

    public string Name { get; private set; }

    /// <summary>
    /// Accepts any rename action with the same Id.
    /// </summary>
    public override bool Extends(Action action)
    {
      return action is RenameAction rename && Id == rename.Id;
    }

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // The temporary holds the stored name while the object's present name is saved for the
      // opposite step.
      var temp = Name;
      Name = obj.UserName;
      obj.UserName = temp;
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }
  }
}
