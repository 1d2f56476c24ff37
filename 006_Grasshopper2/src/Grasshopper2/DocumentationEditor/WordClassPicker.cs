/*
 * Offers three check boxes that act as one choice of noun, verb or adjective, where unticking
 * leaves the class unspecified. Ticking a box sets Class to that box's tag, which re-ticks the
 * boxes to match and raises WordClassChanged. _displaying makes the handler ignore the box changes
 * that DisplayClass makes itself, so they do not feed back into Class.
 */
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using EventArgs = System.EventArgs;

namespace Grasshopper2.DocumentationEditor
{
	/// <summary>
	/// Provides a picker for documentation word class.
	/// </summary>
	internal sealed class WordClassPicker : StackLayout
	{
		readonly CheckBox _noun;
		readonly CheckBox _verb;
		readonly CheckBox _adjective;

		WordClass _class;
		bool _displaying;

		/// <summary>
		/// Event raised when the word class has been changed.
		/// </summary>
		public event System.EventHandler<EventArgs> WordClassChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="WordClassPicker"/> class.
		/// </summary>
		public WordClassPicker()
		{
			Padding = 0;
			Spacing = 10;
			Height = 24;
			Orientation = Orientation.Horizontal;
			VerticalContentAlignment = VerticalAlignment.Top;
			_noun = CreateBox(WordClass.Noun, "A thing.");
			_verb = CreateBox(WordClass.Verb, "An action, which has a conjugation rather than a plural.");
			_adjective = CreateBox(WordClass.Adjective, "A quality.");

			Items.Add(new StackLayoutItem(_noun, false));
			Items.Add(new StackLayoutItem(_verb, false));
			Items.Add(new StackLayoutItem(_adjective, false));
		}

		CheckBox CreateBox(WordClass wordClass, string tooltip)
		{
			var box = new CheckBox
			{
				Text = wordClass.ToString(),
				Checked = false,
				Tag = wordClass,
				ToolTip = tooltip + " Tick a ticked box again to leave the class unspecified."
			};
			box.CheckedChanged += CheckedChangedHandler;
			return box;
		}

		/// <summary>
		/// Gets or sets the word class to display.
		/// </summary>
		public WordClass Class
		{
			get { return _class; }
			set
			{
				// An equal value returns early, so there is no redisplay and no WordClassChanged.
				if (_class == value)
				{
					return;
				}

				_class = value;
				DisplayClass();
				WordClassChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		void CheckedChangedHandler(object sender, EventArgs e)
		{
			if (_displaying)
			{
				return;
			}

			if (sender is CheckBox box &&
				box.Tag is WordClass wordClass)
			{
				// With Verb set, ticking Noun makes Class Noun and DisplayClass unticks Verb
				// without re-entering; unticking Noun then gives Unspecified.
				Class = box.Checked == true ? wordClass : WordClass.Unspecified;
			}
		}

		void DisplayClass()
		{
			_displaying = true;
			// The finally clears the flag even if setting a box throws, so later clicks are still
			// handled.
			try
			{
				_noun.Checked = _class == WordClass.Noun;
				_verb.Checked = _class == WordClass.Verb;
				_adjective.Checked = _class == WordClass.Adjective;
			}
			finally
			{
				_displaying = false;
			}
		}
	}
}
