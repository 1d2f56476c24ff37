/*
 * Builds the ShrinkWrap options dialog around a view model made from the document serial number
 * and the selection. Each control binds to a view-model property through the data context, so
 * edits go into the model, which stays reachable through ViewModel after closing. Only the OK
 * button sets Success.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.DocObjects;

namespace ShrinkWrap.UI
{
    /// <summary>
    /// ShrinkWrap options dialog. Its controls are bound to a ShrinkWrapViewModel set up for the
    /// selection; OK closes with Success, Cancel or closing the window with Cancel.
    /// </summary>
    internal class ShrinkWrapDialog : Dialog<Result>
    {
        public ShrinkWrapViewModel ViewModel { get; }

        public ShrinkWrapDialog(uint documentSerialNumber, List<RhinoObject> selectedObjects)
        {
            // Same starting state as the scripted command: the selection and a voxel size from it.
            ViewModel = new ShrinkWrapViewModel
            {
                DocumentSerialNumber = documentSerialNumber,
                SelectedObjects = selectedObjects,
                SelectedObjectGuids = selectedObjects.Select(c => c.Id).ToList(),
            };
            // Runs before the data context is set, so the controls first show the model as this
            // call leaves it.
            ViewModel.GetIdealVoxelSize();
            DataContext = ViewModel;

            Title = "ShrinkWrap";
            Result = Result.Cancel;
            Resizable = false;

            // Resolution has a floor of 0.001, and its step size is itself bound to the model.
            var voxel_size = new NumericStepper { MinValue = 0.001, DecimalPlaces = 3 };
            voxel_size.ValueBinding.BindDataContext((ShrinkWrapViewModel m) => m.VoxelSize);
            voxel_size.BindDataContext(c => c.Increment, (ShrinkWrapViewModel m) => m.VoxelSizeIncrementValue);

            // No floor is set, so offsets may be negative.
            var offset = new NumericStepper { DecimalPlaces = 3 };
            offset.ValueBinding.BindDataContext((ShrinkWrapViewModel m) => m.Offset);
            offset.BindDataContext(c => c.Increment, (ShrinkWrapViewModel m) => m.OffsetIncrement);

            var smooth = new NumericStepper { MinValue = 0 };
            // The model keeps an int, and the cast back truncates, so 2.9 on the stepper becomes 2
            // iterations.
            smooth.ValueBinding.BindDataContext(Binding.Property((ShrinkWrapViewModel m) => m.SmoothingIterations).Convert(i => (double)i, d => (int)d));

            // Eto sliders hold integers, hence the 0 to 100 AdaptiveInt rather than a fraction.
            var polygon_optimize = new Slider { MinValue = 0, MaxValue = 100 };
            polygon_optimize.ValueBinding.BindDataContext((ShrinkWrapViewModel m) => m.AdaptiveInt);

            var mesh_info = new Label();
            // The label is display only and follows MeshInfo as the model reports changes.
            mesh_info.TextBinding.BindDataContext((ShrinkWrapViewModel m) => m.MeshInfo);

            // In Eto dialogs the default button answers Enter and the abort button answers Escape.
            DefaultButton = new Button { Text = "OK" };
            DefaultButton.Click += (sender, e) => Close(Result.Success);
            AbortButton = new Button { Text = "Cancel" };
            AbortButton.Click += (sender, e) => Close(Result.Cancel);

            Content = new TableLayout
            {
                Padding = new Padding(8),
                Spacing = new Size(6, 6),
                Rows =
                {
                    new TableRow(new Label { Text = "Resolution" }, voxel_size),
                    new TableRow(new Label { Text = "Offset" }, offset),
                    new TableRow(new Label { Text = "Smooth" }, smooth),
                    new TableRow(new Label { Text = "Polygon optimize" }, polygon_optimize),
                    Option("Use vertices and points", m => m.UseVertices),
                    Option("Fill holes", m => m.CloseMeshes),
                    Option("Vertex colors", m => m.ComputeVertexColors),
                    Option("Delete input", m => m.DeleteInput),
                    Option("Hide input", m => m.HideInput),
                    Option("Preview", m => m.Preview),
                    Option("Draw wires", m => m.DrawMeshWires),
                    Option("Save settings", m => m.UsePreviousSettings),
                    mesh_info,
                    TableLayout.HorizontalScaled(6, DefaultButton, AbortButton),
                }
            };
        }

        /// <summary>
        /// A check box holds bool? to allow an indeterminate state; writing back turns null into
        /// false, so the model only receives true or false.
        /// </summary>
        static CheckBox Option(string text, System.Linq.Expressions.Expression<System.Func<ShrinkWrapViewModel, bool>> property)
        {
            var check_box = new CheckBox { Text = text };
            check_box.CheckedBinding.BindDataContext(Binding.Property(property).Convert(b => (bool?)b, b => b ?? false));
            return check_box;
        }
    }
}
