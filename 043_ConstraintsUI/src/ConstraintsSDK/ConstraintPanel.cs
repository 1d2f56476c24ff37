/*
 * Abstract base for the Eto panels that edit one constraint, found through a ConstraintViewModel
 * set as DataContext. UpdateConstraint applies an edit, re-solves the sketch and writes the result
 * back inside one undo record.
 */
using System;

namespace ConstraintsUI.ConstraintsSDK
{
  abstract class ConstraintPanel : Eto.Forms.Panel
  {
    public abstract void RefreshPanel();

    protected bool UpdateConstraint<T>(Action<T> action) where T : Constraint
    {
      // Returns false without changing anything when there is no view model, no sketch plane
      // object, no constraint with this id, or a constraint of a type other than T.
      if (ViewModel != null)
      {
        var sketchPlaneObj = SketchPlaneObject.FindSketchPlaneObjectForConstraint(ViewModel.Document, ViewModel.ConstraintId);
        if (sketchPlaneObj != null)
        {
          var constraints = sketchPlaneObj.SketchConstraints;
          var baseConstraint = constraints.FromId(ViewModel.ConstraintId);

          if (baseConstraint != null)
          {
            if (baseConstraint is T constraint)
            {
              bool retVal = false;
              using (new RhinoDocUndoRecord(ViewModel.Document, "Constraint modification"))
              {
                action.Invoke(constraint);
                constraints.ReplaceConstraint(constraint);

                var solver = constraints.Solver();
                if ((solver != null) && solver.Setup(ViewModel.Document) && solver.Solve())
                {
                  retVal = solver.CommitSolutionToDocument(ViewModel.Document);
                }
                if (retVal)
                {
                  ViewModel.Document.Views.Redraw();
                }
                // The edited constraints are stored back and committed even when the solve fails;
                // the return value reports only whether the solution reached the document.
                sketchPlaneObj.SetSketchConstraints(constraints);
                sketchPlaneObj.Commit(ViewModel.Document);
              }
              return retVal;
            }
          }
        }
      }

      return false;
    }

    public Guid ConstraintId
    {
      get {
        if (ViewModel != null)
          return ViewModel.ConstraintId;
        return Guid.Empty;
      }
    }

    public ConstraintViewModel ViewModel => DataContext as ConstraintViewModel;
  }
}
