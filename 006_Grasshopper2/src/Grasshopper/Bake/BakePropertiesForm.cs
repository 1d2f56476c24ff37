/*
 * A modal Eto dialog that lets the user edit bake overrides and returns them as a BakeContext. The
 * constructor builds one control per UserPattern property, fills each from the given defaults, and
 * stacks them with icons and separators. It also sets the tri-state apply box from the
 * MetaPattern. While the dialog is open, meta-data choices live in _currentMeta: the apply box
 * sets or clears every flag, a right-click menu toggles single flags, and the embed box sets
 * Embed. On OK, CurrentUserPattern reads the controls back into a new UserPattern, and the dialog
 * closes with a new BakeContext built from it; Cancel closes with null.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Slider;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Bake
{
	/// <summary>
	/// Dialog whose result is a BakeContext on OK and null on Cancel.
	/// </summary>
	sealed class BakePropertiesForm : Dialog<BakeContext>
	{
		#region BakePropertiesForm implementation

		/// <summary>
		/// Tri-state box: checked when every meta flag is set, unchecked when none is, and
		/// indeterminate (null) when only some are.
		/// </summary>
		private readonly CheckBox _apply;
		private readonly CheckBox _embed;

		private readonly TextBox _name;
		private readonly DropDown _mode;
		private readonly DropDown _layer;
		private readonly CheckBox _group;
		/// <summary>
		/// Each EnabledControl field wraps an optional override; CurrentUserPattern copies a value
		/// into the result only when the wrapper's IsEnabled is true.
		/// </summary>
		private readonly EnabledControl<ColourLabel> _objectColour;

		private readonly EnabledControl<SliderControl> _lineWeight;
		private readonly EnabledControl<ColourLabel> _plotColour;
		private readonly EnabledControl<DropDown> _lineType;

		private readonly EnabledControl<DropDown> _sectionHatch;
		private readonly EnabledControl<SliderControl> _sectionAngle;
		private readonly EnabledControl<SliderControl> _sectionScale;

		/// <summary>
		/// Working copy of the meta-data choices, changed by the apply, embed and context-menu
		/// handlers and read back through CurrentMetaPattern on OK.
		/// </summary>
		private MetaPattern _currentMeta;

		/// <summary>
		/// Initialize a new Dialog for setting baking options.
		/// </summary>
		/// <param name="key">ID of the baking context.</param>
		/// <param name="user">Default user patterns.</param>
		/// <param name="meta">Default meta patterns.</param>
		public BakePropertiesForm(string key, UserPattern user, MetaPattern meta)
		{
			// A null key is stored as an empty string, so BakeKey is never null.
			BakeKey = key ?? string.Empty;
			Title = "Baking Overrides";
			ShowInTaskbar = false;
			Resizable = true;
			Width = 250;

			_apply = CreateCheck("Apply meta data", "Apply object property overrides specified in meta data. Right click to set specific overrides.", false);
			// The apply box gets its state here, before CheckedChanged is subscribed, so setting
			// it does not run AppendMetaCheckedHandler.
			if (meta.SomeSet && !meta.AllSet)
				_apply.Checked = null;
			else
				_apply.Checked = meta.AllSet;
			// MouseDown opens the per-flag menu on right click; CheckedChanged handles an ordinary
			// toggle.
			_apply.MouseDown += AppendMetaMouseDownHandler;
			_apply.CheckedChanged += AppendMetaCheckedHandler;

			_embed = CreateCheck("Embed meta data", "Embed Grasshopper meta data as Rhino user data.", meta.Embed);
			_embed.CheckedChanged += EmbedMetaCheckedHandler;

			_name = CreateName(user.Name);
			_mode = CreateMode(user.Mode);
			_layer = CreateLayer(user.Layer);
			_group = CreateCheck("Group shapes", "Group all baked objects.", user.Group);
			_objectColour = CreateObjectColour(user.Colour);

			_lineType = CreateLineType(user.LineType);
			_lineWeight = CreateLineWeight(user.PlotWeight);
			_plotColour = CreatePlotColour(user.PlotColour);

			_sectionHatch = CreateSectionHatch(user.SectionHatch);
			_sectionAngle = CreateSectionAngle(user.SectionAngle);
			_sectionScale = CreateSectionScale(user.SectionScale);

			// Vertical stack that AddWithIcon and AddSeparator append to, in the order the calls
			// below make; that order is the on-screen order.
			var stack = new StackLayout
			{
				Padding = 5,
				Spacing = 2,
				Orientation = Orientation.Vertical,
				VerticalContentAlignment = VerticalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Stretch
			};

			#region add meta data items

			AddWithIcon("BakeApplyMetaData", _apply);
			AddWithIcon("BakeEmbedMetaData", _embed);
			AddSeparator();

			#endregion
			#region add attributes

			AddWithIcon("BakeObjectName", _name);
			AddWithIcon("BakeObjectMode", _mode);
			AddWithIcon("BakeObjectLayer", _layer);
			AddWithIcon("BakeObjectGroup", _group);
			AddSeparator();

			AddWithIcon("BakeObjectColour", _objectColour);
			AddSeparator();

			#endregion
			#region add plot attributes

			AddWithIcon("BakeLineType", _lineType);
			AddWithIcon("BakePlotColour", _plotColour);
			AddWithIcon("BakeLineWeight", _lineWeight);
			AddSeparator();

			#endregion
			#region add hatch attributes

			AddWithIcon("BakeSectionHatch", _sectionHatch);
			AddWithIcon("BakeSectionAngle", _sectionAngle);
			AddWithIcon("BakeSectionScale", _sectionScale);

			#endregion

			// Adds the section angle and scale sliders to the line-weight slider's Bundle.
			_lineWeight.HostedControl.Slider.Bundle += _sectionAngle.HostedControl.Slider;
			_lineWeight.HostedControl.Slider.Bundle += _sectionScale.HostedControl.Slider;

			// Close buttons
			var cancel = new Button { Text = "Cancel" };
			var accept = new Button { Text = "OK" };
			var buttons = new StackLayout
			{
				Padding = 0,
				Spacing = 5,
				Orientation = Orientation.Horizontal,
				VerticalContentAlignment = VerticalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Right
			};
			buttons.Items.Add(new StackLayoutItem(cancel, false));
			buttons.Items.Add(new StackLayoutItem(accept, false));
			// The button row goes in last, so it sits below every property row.
			stack.Items.Add(new StackLayoutItem(buttons, false));
			accept.Click += AcceptHandler;
			// Closing with null is the Cancel result; AcceptHandler closes with a BakeContext
			// instead.
			cancel.Click += (_, __) => Close(null);
			Content = stack;

			OriginalUserPattern = user;
			OriginalMetaPattern = meta;
			// Assigned through the property setter, so the apply box is set again from meta; the
			// handler now attached makes no change because the state already matches.
			CurrentMetaPattern = meta;

			// Local helper that captures stack; a null or whitespace icon name leaves the icon
			// null.
			void AddWithIcon(string icon, Control control)
			{
				IIcon ic = null;
				if (!string.IsNullOrWhiteSpace(icon))
					ic = AbstractIcon.FromName(icon);

				stack.Items.Add(new StackLayoutItem(new ControlWithIcon(ic, control, true), false));
			}

			void AddSeparator()
			{
				// A one-pixel-high grey label used as a horizontal rule.
				var sep = new Label
				{
					Height = 1,
					BackgroundColor = OpenColor.Gray6
				};

				stack.Items.Add(new StackLayoutItem(sep, false));
			}
		}

		#endregion
		#region controls

		// name
		static TextBox CreateName(string name)
		{
			var field = new TextBox
			{
				Text = name ?? string.Empty,
				TextAlignment = TextAlignment.Center,
				PlaceholderText = "Object Name",
				ToolTip = "Name of baked objects. Use {key} notation to insert meta data values into the name."
			};
			return field;
		}

		// mode
		static DropDown CreateMode(ObjectMode? mode)
		{
			// The item order must match ObjectMode's underlying values, because the mode is cast
			// to an index here and the index is cast back to ObjectMode in CurrentUserPattern; a
			// null mode selects "Normal".
			var menu = new DropDown
			{
				ToolTip = "Mode of baked objects.",

				DataStore = new[]
				{
					"Normal",
					"Hidden",
					"Locked",
				},
				SelectedIndex = (int?)mode ?? 0,
			};
			return menu;
		}

		// layer
		static DropDown CreateLayer(string layerName)
		{
			// Items 0 and 1 are fixed (active layer and a separator line), so document layers
			// start at index 2.
			var layers = new List<string>
			{
				"Active Layer",
				"————————————"
			};
			// Stays 0 (Active Layer) when there is no active document, when layerName is null, or
			// when no layer's full path equals it; if several match, the last one wins.
			int index = 0;
			var doc = RhinoDoc.ActiveDoc;
			if (doc != null)
			{
				foreach (var layer in doc.Layers)
				{
					layers.Add(layer.FullPath);
					if (layer.FullPath.Equals(layerName))
						index = layers.Count - 1;
				}
			}

			var menu = new DropDown
			{
				ToolTip = "Layer of baked objects.",
				DataStore = layers,
				SelectedIndex = index
			};
			return menu;
		}

		// colour
		static EnabledControl<ColourLabel> CreateObjectColour(System.Drawing.Color? colour)
		{
			// With no colour given, the label shows pink but starts disabled, so no override is
			// made unless the user turns it on.
			var col = OpenColor.Pink8;
			if (colour.HasValue)
				col = colour.Value.ToEto();

			var button = new ColourLabel(col)
			{
				Enabled = colour.HasValue,
				ToolTip = "Display colour of baked objects. If not set, the layer controls the object colour."
			};

			return new EnabledControl<ColourLabel>(button, true, "Assign a custom colour to objects to override the layer colour.");
		}

		// plot colour
		static EnabledControl<ColourLabel> CreatePlotColour(System.Drawing.Color? colour)
		{
			// With no plot colour given, the label shows black and starts disabled.
			var col = Colors.Black;
			if (colour.HasValue)
				col = colour.Value.ToEto();

			var button = new ColourLabel(col)
			{
				Enabled = colour.HasValue,
				ToolTip = "Plot colour of baked objects. If not set, the layer controls the plot colour."
			};

			return new EnabledControl<ColourLabel>(button, true, "Assign a custom plotting colour to objects to override the layer plotting colour.");
		}

		// type
		static EnabledControl<DropDown> CreateLineType(int? lineTypeIndex)
		{
			// Index into names below; any code not listed in the switch, including a null value,
			// leaves it at 0, "Inherit From Layer".
			int index = 0;
			const int Inherit = -2;
			const int Solid = -1;
			const int Hidden = -4;
			const int Border = -8;
			const int Center = -7;
			const int DashDot = -6;
			const int Dash = -5;
			const int Dot = -9;

			var names = new List<string>
			{
				"Inherit From Layer",
				"————————————",
				"Solid",
				"Hidden",
				"Border",
				"Center",
				"Dash Dot",
				"Dash",
				"Dot"
			};

			// Maps a stored line-type code to its list position, e.g. Dash (-5) goes to index 7,
			// "Dash"; CurrentUserPattern maps the other way.
			if (lineTypeIndex.HasValue && lineTypeIndex is int typeIndex)
			{
				switch (typeIndex)
				{
					case Inherit:
						index = 0;
						break;
					case Solid:
						index = 2;
						break;
					case Hidden:
						index = 3;
						break;
					case Border:
						index = 4;
						break;
					case Center:
						index = 5;
						break;
					case DashDot:
						index = 6;
						break;
					case Dash:
						index = 7;
						break;
					case Dot:
						index = 8;
						break;
				}
			}

			// Disabled when no line type was given; index 1 is the separator line.
			var menu = new DropDown
			{
				Enabled = lineTypeIndex.HasValue,
				DataStore = names,
				SelectedIndex = index,
				ToolTip = "Line type of baked objects."
			};
			return new EnabledControl<DropDown>(menu, true, "Assign a custom line type to objects to override the layer line type.");
		}

		// weight
		static EnabledControl<SliderControl> CreateLineWeight(double? weight)
		{
			// The range is 0 to 2, widened to include the given weight: for example 3.5 gives max
			// 3.5, and -1 gives min -1.
			decimal min = 0, val = 0, max = 2;
			int prec = 2;

			if (weight.HasValue)
			{
				val = (decimal)weight.Value;
				min = System.Math.Min(min, val);
				max = System.Math.Max(max, val);

				// Display precision follows the weight's decimal places but stays between 2 and 4,
				// so 0.5 shows 2 places and 0.12345 shows 4.
				prec = val.DecimalPrecision().Clip(2, 4);
			}

			var slider = new SliderControl
			{
				Enabled = weight.HasValue,
				Slider = { GripColour = OpenColor.Gray2, GripDisplay = GripShape.Bar }
			};
			slider.Slider.SetLimits(new UiNumber(prec, val, min, max));

			// Zero is offered as the Hairline preset.
			slider.Slider.AddPreset(decimal.Zero, "Hairline");

			return new EnabledControl<SliderControl>(slider, true, "Assign a custom plotting weight to objects to override the layer plot weight.");
		}

		// hatch
		static EnabledControl<DropDown> CreateSectionHatch(int? sectionHatch)
		{
			// Index into fills below; an unlisted code or null leaves it at 0, "Inherit From
			// Layer".
			int index = 0;

			// Both inherit codes sit at the bottom of the int range; CurrentUserPattern writes
			// them back as unchecked 0x80000000 and 0x80000001, which equal these two constants.
			const int Inherit = int.MinValue;
			const int Surface = int.MinValue + 1;
			const int Solid = -1;
			const int Single = -2;
			const int Double = -3;
			const int Triple = -4;
			const int Dashed = -5;
			const int Rectangular = -6;
			const int Triangular = -7;
			const int Crosses = -8;
			const int Squares = -9;

			var fills = new List<string>
			{
				"Inherit From Layer",
				"Inherit From Plane",
				"————————————",
				"Solid",
				"Single",
				"Double",
				"Triple",
				"Dashed",
				"Rectangular",
				"Triangular",
				"Crosses",
				"Squares"
			};

			// Maps a hatch code to its list position, e.g. Crosses (-8) goes to index 10; index 2
			// is the separator and no code maps to it.
			if (sectionHatch.HasValue && sectionHatch is int hatchIndex)
			{
				switch (hatchIndex)
				{
					case Inherit:
						index = 0;
						break;
					case Surface:
						index = 1;
						break;
					case Solid:
						index = 3;
						break;
					case Single:
						index = 4;
						break;
					case Double:
						index = 5;
						break;
					case Triple:
						index = 6;
						break;
					case Dashed:
						index = 7;
						break;
					case Rectangular:
						index = 8;
						break;
					case Triangular:
						index = 9;
						break;
					case Crosses:
						index = 10;
						break;
					case Squares:
						index = 11;
						break;
				}
			}

			var menu = new DropDown
			{
				Enabled = sectionHatch.HasValue,
				DataStore = fills,
				SelectedIndex = index,
				ToolTip = "Section hatch pattern of baked objects."
			};
			return new EnabledControl<DropDown>(menu, true, "Assign a custom section hatch fill to override the default hatch.");
		}

		// hatch angle
		static EnabledControl<SliderControl> CreateSectionAngle(Angle? angle)
		{
			decimal min = 0, val = 0, max = 360;
			int prec = 0;

			if (angle.HasValue)
			{
				// The angle is shown in degrees and clipped to 0..360, so 400 degrees shows as 360
				// and -10 as 0.
				val = (decimal)angle.Value.Degrees;
				val = val.Clip(min, max);

				// Shows 0 to 2 decimal places depending on the angle, e.g. 45 shows none and 22.5
				// shows one.
				prec = val.DecimalPrecision().Clip(0, 2);
			}

			var slider = new SliderControl
			{
				Enabled = angle.HasValue,
				Slider = { Format = "{0}°", GripColour = OpenColor.Yellow7, GripDisplay = GripShape.Bar }
			};
			slider.Slider.SetLimits(new UiNumber(prec, val, min, max));

			slider.Slider.AddPreset(decimal.Zero, "None");
			slider.Slider.AddPreset(360, "Full");
			slider.Slider.AddPreset(180, "Half");

			return new EnabledControl<SliderControl>(slider, true, "Assign a custom section hatch angle in degrees. This is only relevant if the 'Section Hatch' is a per-object value.");
		}

		// hatch scale
		static EnabledControl<SliderControl> CreateSectionScale(double? scale)
		{
			// The default shown is 1, with the range 0.001 to 10; a given scale is clipped into
			// it, so 25 shows as 10 and 0 as 0.001.
			decimal min = 0.001m, val = 1, max = 10;
			int prec = 2;

			if (scale.HasValue)
			{
				val = (decimal)scale.Value;
				val = val.Clip(min, max);
			}

			var slider = new SliderControl
			{
				Enabled = scale.HasValue,
				Slider = { Format = "×{0}", GripColour = OpenColor.Orange5, GripDisplay = GripShape.Label }
			};
			slider.Slider.SetLimits(new UiNumber(prec, val, min, max));

			return new EnabledControl<SliderControl>(slider, true, "Assign a custom section hatch scale. This is only relevant if the 'Section Hatch' is a per-object value.");
		}

		// checkboxes
		static CheckBox CreateCheck(string text, string tooltip, bool @checked)
		{
			// Built with a plain bool, so the box starts checked or unchecked; only _apply is
			// later set to the indeterminate state.
			var check = new CheckBox
			{
				Text = text,
				ToolTip = tooltip,
				Checked = @checked
			};
			return check;
		}

		#endregion
		#region properties

		public string BakeKey { get; }

		public UserPattern OriginalUserPattern { get; }

		public MetaPattern OriginalMetaPattern { get; }

		/// <summary>
		/// Builds a new UserPattern from the controls each time it is read; any property whose
		/// override is off keeps its default value.
		/// </summary>
		public UserPattern CurrentUserPattern
		{
			get
			{
				// default() is used and then fields are assigned, so UserPattern must be a struct;
				// a null default could not take the assignments.
				var user = default(UserPattern);

				// name
				if (!string.IsNullOrWhiteSpace(_name.Text))
					user.Name = _name.Text;

				// mode / group
				user.Mode = (ObjectMode)_mode.SelectedIndex;
				// Checked is assumed to have a value here because the group box is only ever set
				// from a bool.
				user.Group = _group.Checked.Value;

				// layer
				if (_layer.SelectedIndex == 0)
					user.Layer = null;
				else
					user.Layer = (string)_layer.SelectedValue;

				// Colours are read from the label's Values.Average and converted back to
				// System.Drawing colours.
				if (_objectColour.IsEnabled)
					user.Colour = _objectColour.HostedControl.Values.Average.ToGdi();
				if (_plotColour.IsEnabled)
					user.PlotColour = _plotColour.HostedControl.Values.Average.ToGdi();

				// Turns list positions back into line-type codes, e.g. index 6 gives -6 (Dash
				// Dot); index 0 (inherit) and 1 (separator) match no case, so LineType stays at
				// its default.
				if (_lineType.IsEnabled)
					switch (_lineType.HostedControl.SelectedIndex)
					{
						case 2:
							user.LineType = -1;
							break;
						case 3:
							user.LineType = -4;
							break;
						case 4:
							user.LineType = -8;
							break;
						case 5:
							user.LineType = -7;
							break;
						case 6:
							user.LineType = -6;
							break;
						case 7:
							user.LineType = -5;
							break;
						case 8:
							user.LineType = -9;
							break;
					}

				if (_lineWeight.IsEnabled)
					user.PlotWeight = (double)_lineWeight.HostedControl.Values.Average;

				// Turns list positions back into hatch codes; index 2, the separator, matches no
				// case and leaves SectionHatch at its default.
				if (_sectionHatch.IsEnabled)
					switch (_sectionHatch.HostedControl.SelectedIndex)
					{
						case 0:
							user.SectionHatch = unchecked((int)0x80000000);
							break;
						case 1:
							user.SectionHatch = unchecked((int)0x80000001);
							break;
						case 3:
							user.SectionHatch = -1;
							break;
						case 4:
							user.SectionHatch = -2;
							break;
						case 5:
							user.SectionHatch = -3;
							break;
						case 6:
							user.SectionHatch = -4;
							break;
						case 7:
							user.SectionHatch = -5;
							break;
						case 8:
							user.SectionHatch = -6;
							break;
						case 9:
							user.SectionHatch = -7;
							break;
						case 10:
							user.SectionHatch = -8;
							break;
						case 11:
							user.SectionHatch = -9;
							break;
					}

				// A scale of exactly 1 or an angle of exactly 0 is treated as no override, so a
				// user who enables these but leaves the defaults gets nothing written.
				if (_sectionScale.IsEnabled && _sectionScale.HostedControl.Values.Average != decimal.One)
					user.SectionScale = (double)_sectionScale.HostedControl.Values.Average;
				if (_sectionAngle.IsEnabled && _sectionAngle.HostedControl.Values.Average != decimal.Zero)
					user.SectionAngle = Angle.FromDegrees((double)_sectionAngle.HostedControl.Values.Average);

				return user;
			}
		}

		/// <summary>
		/// The setter keeps the apply box in step with the flags: true when all are set, null when
		/// only some are, false when none are.
		/// </summary>
		public MetaPattern CurrentMetaPattern
		{
			get { return _currentMeta; }
			private set
			{
				_currentMeta = value;

				if (_currentMeta.AllSet)
					_apply.Checked = true;
				else if (_currentMeta.SomeSet)
					_apply.Checked = null;
				else
					_apply.Checked = false;
			}
		}

		#endregion
		#region event handlers

		/// <summary>
		/// Runs on user toggles and on the setter's updates. It writes _currentMeta directly rather
		/// than the property, so the box is not set again from inside its own change event. A null
		/// (indeterminate) state is ignored. Checked sets every flag and unchecked clears them,
		/// each time keeping the current embed choice.
		/// </summary>
		void AppendMetaCheckedHandler(object sender, EventArgs e)
		{
			if (_apply.Checked.HasValue)
				if (_apply.Checked.Value)
				{
					// Skips the rebuild when all flags are already set, as happens when the setter
					// itself checked the box.
					if (!CurrentMetaPattern.AllSet)
						_currentMeta = new MetaPattern(true, _embed.Checked.Value);
				}
				else
				{
					if (CurrentMetaPattern.SomeSet)
						_currentMeta = new MetaPattern(false, _embed.Checked.Value);
				}
		}

		/// <summary>
		/// Only the alternate (right) button opens the per-flag menu; any other button is left
		/// unhandled, so the box toggles as usual.
		/// </summary>
		void AppendMetaMouseDownHandler(object sender, MouseEventArgs e)
		{
			if (e.Buttons != MouseButtons.Alternate)
			{
				e.Handled = false;
				return;
			}

			e.Handled = true;
			var menu = new ContextMenu();
			// Each item shows the current flag and toggles it through one of the local functions
			// below.
			menu.AddItem(Cmd.CreateCheck("Apply Object Name", "Assign the object name from the 'Rhino.Name' meta datum.", CurrentMetaPattern.UseName, (_, __) => HandleName()));
			menu.AddItem(Cmd.CreateCheck("Process Name", "Post process the object name by inserting meta data values at {key} placeholders.", CurrentMetaPattern.ProcessName, (_, __) => HandleProcessName()));
			menu.AddSeparator();
			menu.AddItem(Cmd.CreateCheck("Apply Layer", "Assign the object layer from the 'Rhino.Layer' meta datum.", CurrentMetaPattern.UseLayer, (_, __) => HandleLayer()));
			menu.AddItem(Cmd.CreateCheck("Apply Mode", "Assign the object mode from the 'Rhino.Locked' or 'Rhino.Hidden' meta data.", CurrentMetaPattern.UseMode, (_, __) => HandleMode()));
			menu.AddSeparator();
			menu.AddItem(Cmd.CreateCheck("Apply Display Colour", "Assign the object colour from the 'Rhino.Colour' meta datum.", CurrentMetaPattern.UseColour, (_, __) => HandleColour()));
			menu.AddItem(Cmd.CreateCheck("Apply Display Density", "Assign the object wireframe density from the 'Rhino.Density' meta datum.", CurrentMetaPattern.UseWireDensity, (_, __) => HandleWireDensity()));
			menu.AddSeparator();
			menu.AddItem(Cmd.CreateCheck("Apply Line Type", "Assign the object line type from the 'Rhino.LineType' meta datum.", CurrentMetaPattern.UseLineType, (_, __) => HandleLineType()));
			menu.AddItem(Cmd.CreateCheck("Apply Plot Colour", "Assign the object plotting colour from the 'Rhino.Plot____' meta data.", CurrentMetaPattern.UsePlotColour, (_, __) => HandlePlotColour()));
			menu.AddItem(Cmd.CreateCheck("Apply Section Hatch", "Assign the object section hatch properties from the 'Rhino.Section____' meta data.", CurrentMetaPattern.UseSectionHatch, (_, __) => HandleSectionHatch()));
			menu.Show(_apply);

			// Each local function copies the pattern, flips one flag and assigns it back through
			// the setter, so the apply box moves to checked, indeterminate or unchecked to match.
			void HandleName()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseName = !pattern.UseName;
				CurrentMetaPattern = pattern;
			}
			void HandleProcessName()
			{
				var pattern = CurrentMetaPattern;
				pattern.ProcessName = !pattern.ProcessName;
				CurrentMetaPattern = pattern;
			}
			void HandleMode()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseMode = !pattern.UseMode;
				CurrentMetaPattern = pattern;
			}
			void HandleLayer()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseLayer = !pattern.UseLayer;
				CurrentMetaPattern = pattern;
			}
			void HandleColour()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseColour = !pattern.UseColour;
				CurrentMetaPattern = pattern;
			}
			void HandleWireDensity()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseWireDensity = !pattern.UseWireDensity;
				CurrentMetaPattern = pattern;
			}
			void HandleLineType()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseLineType = !pattern.UseLineType;
				CurrentMetaPattern = pattern;
			}
			void HandlePlotColour()
			{
				var pattern = CurrentMetaPattern;
				pattern.UsePlotColour = !pattern.UsePlotColour;
				CurrentMetaPattern = pattern;
			}
			void HandleSectionHatch()
			{
				var pattern = CurrentMetaPattern;
				pattern.UseSectionHatch = !pattern.UseSectionHatch;
				CurrentMetaPattern = pattern;
			}
		}

		/// <summary>
		/// Writes Embed into the working copy without going through the setter, so the apply box
		/// state is left as it is.
		/// </summary>
		void EmbedMetaCheckedHandler(object sender, EventArgs e)
		{
			if (_embed.Checked.HasValue)
				_currentMeta.Embed = _embed.Checked.Value;
		}

		void AcceptHandler(object sender, EventArgs e)
		{
			// Reads CurrentUserPattern at this moment, so the result reflects the controls as they
			// are when OK is clicked, together with the active Rhino document.
			var ctx = new BakeContext(BakeKey, Guid.Empty, RhinoDoc.ActiveDoc, null, CurrentUserPattern, CurrentMetaPattern);
			Close(ctx);
		}

		#endregion
	}
}
