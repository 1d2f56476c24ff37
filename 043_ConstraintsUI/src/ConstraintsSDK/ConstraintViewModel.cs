/*
 * Holds only a document serial number and a constraint id; every property access looks up the
 * document, constraint and sketch plane object again, so the values follow the document's current
 * state.
 */
using System;
using Rhino;

namespace ConstraintsUI.ConstraintsSDK
{
  class ConstraintViewModel
  {
    readonly uint docSerialNumber;

    internal ConstraintViewModel(uint docSerialNumber, Guid constraintId)
    {
      this.docSerialNumber = docSerialNumber;
      ConstraintId = constraintId;
    }

    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    public Guid ConstraintId { get; private set; }
    public Constraint Constraint => Constraint.FindConstraint(Document, ConstraintId);
    public SketchPlaneObject SketchPlaneObject => SketchPlaneObject.FindSketchPlaneObjectForConstraint(Document, ConstraintId);
  }
}
