/*
 * Shows a borderless, header-less tree grid with single selection that reports whether a drag it
 * started is still running. Both DoDragDrop overloads raise the flag before starting the drag.
 * OnDragEnd lowers it and clears the selection.
 */
using Eto.Drawing;
using Eto.Forms;
namespace RhinoCodeEditor.Components
{
	public class ControlTree : BaseTreeGridView
	{
		protected bool m_dragging;
		public BindableBinding<ControlTree, bool> IsDragDroppingBinding => new BindableBinding<ControlTree, bool>(this, Binding.Property<bool>("IsDragDropping"));
		public bool IsDragDropping
		{
			get
			{
				return m_dragging;
			}
			protected set
			{
				if (m_dragging != value)
				{
					m_dragging = value;
					OnPropertyChanged("IsDragDropping");
				}
			}
		}
		public ControlTree()
		{
			base.ShowHeader = false;
			base.Border = BorderType.None;
			base.GridLines = GridLines.None;
			base.AllowMultipleSelection = false;
			base.AllowColumnReordering = false;
		}
		public override void DoDragDrop(DataObject data, DragEffects allowedEffects)
		{
			IsDragDropping = true;
			base.DoDragDrop(data, allowedEffects);
		}
		public override void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset)
		{
			IsDragDropping = true;
			base.DoDragDrop(data, allowedEffects, image, cursorOffset);
		}
		protected override void OnDragEnd(DragEventArgs e)
		{
			base.OnDragEnd(e);
			// The check limits the reset to drags begun through the overrides above.
			if (IsDragDropping)
			{
				IsDragDropping = false;
				// After a drag ends, no item is left selected.
				base.SelectedItem = null;
			}
		}
	}
}
