using System;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Eto.Forms
{
	/// <summary>
	/// Defines a popup window which hosts a single control.
	/// </summary>
	public sealed class Popup<T> : Form where T : Control
	{
		/// <summary>
		/// The control is required; passing null throws ArgumentNullException.
		/// </summary>
		public Popup(T control)
		{
			if (control is null) throw new ArgumentNullException(nameof(control));
			Control = control;
		}

		public T Control { get; }

		public void SafeClose()
		{
		}

		public void BeginFormDrag()
		{
		}

		public void EndFormDrag()
		{
		}
	}
}
