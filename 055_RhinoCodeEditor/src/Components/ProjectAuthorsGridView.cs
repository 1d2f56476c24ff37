/*
 * Shows a list of build authors as a single headerless column, where each row is a checkbox bound
 * to the author's IsSelected flag next to a label bound to its Title. The rows come from the data
 * context: when it is an IBuildAuthorsAspect, the aspect itself is enumerated as the row source.
 */
using System;

using Eto.Forms;

using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class ProjectAuthorsGridView : BaseGridView
{
    public ProjectAuthorsGridView()
    {
        ShowHeader = false;
        // Rows use the standard item height, while the grid's own height is set to one button
        // height.
        RowHeight = Ruler.ItemHeight;
        Height = Ruler.ButtonHeight;

        GridLines = GridLines.None;
        AllowEmptySelection = true;
        AllowMultipleSelection = false;
        AllowColumnReordering = false;

        // A single auto-sized, read-only column holds the whole row layout, so there is nothing to
        // resize or reorder.
        Columns.Add(new ()
        {
            AutoSize = true,
            Resizable = false,
            Editable = false,
            DataCell = new CustomCell
            {
                CreateCell = (_) =>
                {
                    var selectedCheckBox = new CheckBox();
                    // The binding resolves against each row's data context, which is the
                    // BuildAuthor item taken from DataStore.
                    selectedCheckBox.CheckedBinding.BindDataContext((BuildAuthor m) => m.IsSelected);

                    var titleLabel = new Label();
                    titleLabel.TextBinding.BindDataContext((BuildAuthor m) => m.Title);

                    return new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        AlignLabels = true,
                        Spacing = Ruler.Spacing,
                        Items =
                        {
                            selectedCheckBox,
                            titleLabel,
                        }
                    };
                },
            },
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        if (DataContext is IBuildAuthorsAspect aspect)
        {
            // Any other data context, including null, clears the rows instead of keeping stale
            // authors.
            DataStore = aspect.CastEnumerableOfObject();
        }
        else
        {
            DataStore = null;
        }

        // The base handler runs only after DataStore has been replaced.
        base.OnDataContextChanged(e);
    }
}
