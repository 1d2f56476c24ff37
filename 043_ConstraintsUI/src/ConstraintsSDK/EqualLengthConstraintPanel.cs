/*
 * Shows an equal-length constraint's identifiers in the inherited list view, and supplies the
 * command the base panel runs when the user adds items. When the data context is not a view model
 * holding an EqualLengthConstraint, the list is emptied.
 */
using Eto.Forms;
using ConstraintsUI.ConstraintsManager;
using Rhino.DocObjects;
namespace ConstraintsUI.ConstraintsSDK
{
    internal class EqualLengthConstraintPanel : IdentifierListConstraintPanel
    {
        public override void RefreshPanel()
        {
            ConstraintViewModel viewModel = DataContext as ConstraintViewModel;
            if (viewModel != null)
            {
                EqualLengthConstraint constraint = viewModel.Constraint as EqualLengthConstraint;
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
            return Commands.EqualLengthConstraintCmd.Instance;
        }
    }
}
