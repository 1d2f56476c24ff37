using System;
using CurveComponents.Freeform;
using DataComponents.Filter;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace CurveComponents.Migration;

/// <summary>
/// Hand-written migrator for the old offset curve component, whose corner input was an integer
/// index and now is an OffsetStyle value.
/// </summary>
public sealed class Gh1OffsetCurveMigrator : IMigrateComponent
{
  /// <summary>
  /// Order matches the old integer corner codes: index 0 becomes Sharp, 4 becomes Chamfer.
  /// </summary>
  static readonly OffsetStyle[] _styles = [OffsetStyle.Sharp, OffsetStyle.Round, OffsetStyle.Round, OffsetStyle.Smooth, OffsetStyle.Chamfer];

  Guid IMigrateBase.Grasshopper1Id => new("1a38d325-98de-455c-93f1-bca431bc1243");

  IDocumentObject? IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    if (component.InputCount < 4)
      throw new MigrationException("Grasshopper 1 Offset Curve does not have a curve, distance, plane and corners.");
    if (component.OutputCount < 1)
      throw new MigrationException("Grasshopper 1 Offset Curve does not have a curve output.");

    // Wire inputs 0–2 — shared by both paths.
    var newComponent = new OffsetCurve();
    // Old plane input 2 moves to new input 4, because new input 2 holds the corner style.
    component.TransferInputs(newComponent, [(0, 0), (1, 1), (2, 4)]);
    component.TransferOutputs(newComponent, [(0, 0)]);

    var inputParameter = component.Input(3);

    // Case 1: Corners default was a literal int → patch OffsetCurve's own default.
    if (inputParameter.SourceCount == 0)
    {
      // A missing stored value falls back to 1, which maps to Round.
      var index = Gh1Persistent.Read<int>(inputParameter, 1);
      // Out-of-range codes are clamped; -3 gives Sharp and 9 gives Chamfer.
      index = Math.Max(0, Math.Min(_styles.Length - 1, index));
      Grasshopper2.Interop.IGH_Param.SetPersistent(newComponent.Parameters.Input(2), (int)_styles[index]);
      return newComponent;
    }

    // Case 2: Corners was wired → add ItemFromIndex picker in front.
    var newPicker = new ItemFromIndex();
    // The picker's list holds the styles in code order, so a wired integer selects the same style
    // the old component did.
    Grasshopper2.Interop.IGH_Param.SetPersistent(
      newPicker.Parameters.Input(0),
      (int)_styles[0], (int)_styles[1], (int)_styles[2], (int)_styles[3], (int)_styles[4]);

    // The old wired corner source becomes the picker's index input 1.
    component.TransferInputs(newPicker, [(3, 1)]);

    var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, []);
    wrapper.Add("picker", newPicker);
    wrapper.Add("offset", newComponent);

    // Wire: picker output → offset input 2.
    wrapper.Connect("picker[0]", "offset[2]", 0, true);

    return wrapper;
  }
}
