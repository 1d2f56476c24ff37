/*
 * Shows a parallel constraint's identifiers in the inherited list view and clears it when the
 * bound item is not a ParallelConstraint. It also gives the base panel the parallel creation
 * command used when the user adds items.
 */
using Eto.Forms;
using ConstraintsUI.ConstraintsManager;
using Rhino.DocObjects;
namespace ConstraintsUI.ConstraintsSDK
{
    internal class ParallelConstraintPanel : IdentifierListConstraintPanel
    {
        public override void RefreshPanel()
        {
            ConstraintViewModel viewModel = DataContext as ConstraintViewModel;
            if (viewModel != null)
            {
                ParallelConstraint constraint = viewModel.Constraint as ParallelConstraint;
                if (constraint != null)
                {
                    ListView.SetList(constraint.IdentifierList, viewModel.Document);
                    return;
                }
            }

            ListView.Clear();
        }

        protected override Commands.ConstraintsCreationCmd GetCorrespondingCommand()
        {
            return Commands.ParallelConstraintCmd.Instance;
        }
    }
}
