using System.Linq;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Describes a status change to a document object.
  /// </summary>
  [IoId("00000000-df3f-4232-a22d-9030df89b9ed")]
  public sealed class ObjectActivityAction : ObjectAction
  {
    /// <summary>
    /// Constructs a new object activity action from
    /// a given document object.
    /// </summary>
    /// <param name="obj">Document object.</param>
    public ObjectActivityAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireSolution | Effects.ExpirePreview)
    {
      Activity = obj.Activity;
    }
    /// <summary>
    /// Constructs an existing action from an IO reader.
    /// </summary>
    /// <param name="reader">An IO reader.</param>
    public ObjectActivityAction(IReader reader) : base(reader)
    {
      Activity = (ObjectActivity)reader.Integer32(nameof(Activity));
    }
    /// <summary>
    /// Stores this action in a IO writer.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Integer32(nameof(Activity), (int)Activity);
    }

    public ObjectActivity Activity { get; set; }

    /// <summary>
    /// Swaps the stored and current activity, so redo simply runs the same swap again.
    /// </summary>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      var opposite = obj.Activity;
      var target = Activity;

      Activity = opposite;
      obj.Activity = target;
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }
  }
}
