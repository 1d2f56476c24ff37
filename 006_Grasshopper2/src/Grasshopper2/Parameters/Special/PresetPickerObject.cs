using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Parameters.Special
{
	/// <summary>
	/// Implements a preset selector based on presets from connected upstream parameters.
	/// </summary>
	[IoId("00000000-E0CF-4B05-8593-87C92B14D2C1")]
	[Author(author: "ObleDor")]
	public sealed class PresetPickerObject : Parameter, ISolutionPriority
	{
		/// <summary>
		/// Guards the resolved index and preset caches, which can be wiped and filled from
		/// different callers.
		/// </summary>
		readonly object _resolutionLock = new object();
		private PresetCollection? _availablePresets;

		/// <summary>
		/// An event triggered with the list of available presets changes.
		/// </summary>
		public EventHandler<EventArgs>? AvailablePresetsChanged;

		/// <summary>
		/// An event triggered when the selected presets are changed by the user.
		/// </summary>
		public EventHandler<EventArgs>? SelectedPresetsChanged;

		/// <summary>
		/// The names of the selected presets.
		/// </summary>
		private string[]? _userNames;

		/// <summary>
		/// Whether multiple selection is allowed.
		/// </summary>
		private bool _multiSelect;

		/// <summary>
		/// The resolved indices of the selected presets.
		/// </summary>
		private int[]? _resolvedIndices;

		/// <summary>
		/// The resolved selected presets.
		/// </summary>
		private IPreset[]? _resolvedPresets;

		/// <summary>
		/// Initialises a new instance of the <see cref="PresetPickerObject"/> class.
		/// </summary>
		public PresetPickerObject(): this(userName: "pre")
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PresetPickerObject"/> class.
		/// </summary>
		/// <param name="userName">The user name of the parameter.</param>
		public PresetPickerObject(string userName): base(nomen: new Nomen(name: "Preset Picker", info: "A picker for selecting presets defined in connected parameters.", chapter: "Params", section: "Input", slot: 40, rank: Rank.Important, sortKey: null), access: Access.Item)
		{
			UserName = userName;
			// The picker needs no input data; its value comes from the selected presets.
			Requirement = Requirement.MayBeMissing;
			Outputs.ParameterAdded += OutputChangedHandler;
			Outputs.ParameterRemoved += OutputChangedHandler;
		}

		/// <summary>
		/// Handles changes to the output connections of this parameter.
		/// </summary>
		/// <param name="sender">No documentation.</param>
		/// <param name="e">No documentation.</param>
		private void OutputChangedHandler(object sender, ConnectionEventArgs e)
		{
			// Connecting or removing a target changes which presets are offered, so the cached
			// selection must be resolved again.
			WipeCachedPresets();
			Expire();
		}

		/// <inheritdoc/>
		protected override IAttributes CreateAttributes()
		{
			return new PresetPickerAttributes(owner: this);
		}

		/// <inheritdoc/>
		public override Types.Assistant.ITypeAssistant? TypeAssistantWeak
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the value that the scroll bar is anchored at.
		/// </summary>
		public float Scroll0
		{
			get
			{
				return (float)CustomValues.Get("Scroll0", 0.0);
			}
			set
			{
				// Stored as a double clipped to 0..1, so 1.4 is kept as 1.
				CustomValues.Set("Scroll0", (double)value.Clip(0f, 1f));
			}
		}

		/// <summary>
		/// Gets or sets the value that the scroll bar is anchored at.
		/// </summary>
		public float Scroll1
		{
			get
			{
				return (float)CustomValues.Get("Scroll1", 0.0);
			}
			set
			{
				CustomValues.Set("Scroll1", (double)value.Clip(0f, 1f));
			}
		}

		/// <inheritdoc/>
		public override void AppendToInputPanel(InputPanel panel)
		{
			AppendUserNameInput(panel: panel);
			AppendSelectionModes(panel: panel);
		}

		/// <summary>
		/// Appends display mode inputs to a panel on a radio block.
		/// </summary>
		/// <param name="panel">No documentation.</param>
		private void AppendSelectionModes(InputPanel panel)
		{
			using (panel.BeginCategory(category: "Selection"))
			{
				var bar = new Bar() { ElementHeight = 48 };
				bar.Style = bar.Style.WithCategories();
				var selectIcon = AbstractIcon.FromName(name: "SinglePresetSelect");
				var multiSelectIcon = AbstractIcon.FromName(name: "MultiPresetSelect");
				bar.AddRadioToggle(icon: selectIcon, nomen: "Selection.Selection.Single//Only a single preset may be selected at any one time.", initial: !MultiSelect, callback: arg =>
				{
					if (arg)
					{
						AddUndoRecord(new Undo.VerbNoun("Toggle", "Multiselect"), new Undo.Actions.PropertyAction(obj: this, property: "MultiSelect", response: Undo.Effects.ExpireSolution));
						MultiSelect = false;
						Attributes?.InvalidateLayout();
						OnLayoutChanged();
					}
				}).OnColour = OpenColor.Lime3;
				bar.AddRadioToggle(icon: multiSelectIcon, nomen: "Selection.Selection.Multiple//Any amount of presets may be selected at once.", initial: MultiSelect, callback: arg =>
				{
					if (arg)
					{
						AddUndoRecord(new Undo.VerbNoun("Toggle", "Multiselect"), new Undo.Actions.PropertyAction(obj: this, property: "MultiSelect", response: Undo.Effects.ExpireSolution));
						MultiSelect = true;
						Attributes?.InvalidateLayout();
						OnLayoutChanged();
					}
				}).OnColour = OpenColor.Lime3;
				panel.Add(new BarControl(bar));
			}
		}

		/// <summary>
		/// Gets the available presets from upstream parameters.
		/// </summary>
		public PresetCollection AvailablePresets
		{
			get
			{
				var presets = _availablePresets;
				if (presets == null)
				{
					presets = new PresetCollection(owner: this);
					_availablePresets = presets;
					WipeCachedPresets();
					AvailablePresetsChanged?.Invoke(this, new EventArgs());
				}
				else
				{
					if (!presets.IsStillValid())
					{
						var newpresets = new PresetCollection(owner: this);
						// The rebuilt collection always replaces the old one, but caches are wiped
						// and listeners told only when names, values or fallbacks differ, so
						// reconnecting wires to the same presets keeps the current resolution.
						var equal = newpresets.Equals(presets);
						presets = newpresets;
						_availablePresets = newpresets;
						if (!equal)
						{
							WipeCachedPresets();
							AvailablePresetsChanged?.Invoke(this, new EventArgs());
						}
					}
				}
				return presets;
			}
		}

		/// <summary>
		/// Gets or sets the names of the selected presets.
		/// </summary>
		public string[]? UserNames
		{
			get
			{
				return _userNames;
			}
			set
			{
				bool changed = false;
				// Same reference or both null means no change; otherwise arrays are compared
				// element by element with ordinal comparison.
				if (_userNames != value)
				{
					if (_userNames == null || value == null)
					{
						changed = true;
					}
					else
					{
						if (_userNames.Length != value.Length)
						{
							changed = true;
						}
						else
						{
							for (int i = 0; i < _userNames.Length; i++)
							{
								if (!string.Equals(_userNames[i], value[i], StringComparison.Ordinal))
								{
									changed = true;
									break;
								}
							}
						}
					}
				}
				if (!changed)
					return;
				// The undo record is added before the assignment so it captures the previous
				// names.
				AddUndoRecord(new Undo.VerbNoun("Select", "Preset"), new PresetAction(owner: this));
				_userNames = value;
				WipeCachedPresets();
				SelectedPresetsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the names of the selected presets or the available fallback options.
		/// </summary>
		public string[] SelectedNames
		{
			get
			{
				return _userNames
					?? AvailablePresets.Fallback
					?? Array.Empty<string>();
			}
		}

		/// <summary>
		/// Gets or sets whether multiple selection is allowed.
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				return _multiSelect;
			}
			set
			{
				if (value == _multiSelect)
					return;
				_multiSelect = value;
				WipeCachedPresets();
				if (Attributes is PresetPickerAttributes attr)
				{
					attr.UpdateLayoutMode();
				}
				// With exactly one selected name both modes output the same single value, so a new
				// solution is only needed when the count differs from one.
				if (SelectedNames.Length != 1)
				{
					Expire();
					Document?.Solution.Start(mode: SolutionMode.Regular);
				}
			}
		}

		/// <summary>
		/// Internal method for selecting the previous preset.
		/// </summary>
		internal void SelectPrev()
		{
			if (MultiSelect)
				return;
			var all = AvailablePresets;
			if (all == null)
				return;
			if (all.Presets.Length == 0)
				return;
			SelectedPresets(indices: out var indices, presets: out _);
			if (indices.Length != 1)
				return;
			var index = indices[0];
			// The first preset has no predecessor, so nothing changes.
			if (index <= 0)
				return;
			UserNames = new[] { all.Presets[index - 1].Name };
			Expire();
			Document?.Solution.Start(mode: SolutionMode.Regular);
		}

		/// <summary>
		/// Internal method for selecting the next preset.
		/// </summary>
		internal void SelectNext()
		{
			if (MultiSelect)
				return;
			var all = AvailablePresets;
			if (all == null)
				return;
			if (all.Presets.Length == 0)
				return;
			SelectedPresets(indices: out var indices, presets: out _);
			if (indices.Length != 1)
				return;
			var index = indices[0];
			// The last preset has no successor, so nothing changes.
			if (index >= all.Presets.Length - 1)
				return;
			UserNames = new[] { all.Presets[index + 1].Name };
			Expire();
			Document?.Solution.Start(mode: SolutionMode.Regular);
		}

		/// <summary>
		/// Gets whether selecting the previous preset is possible.
		/// </summary>
		internal bool CanSelectPrev
		{
			get
			{
				if (MultiSelect)
					return false;
				var all = AvailablePresets;
				if (all == null)
					return false;
				if (all.Presets.Length <= 1)
					return false;
				var sel = SelectedNames;
				if (sel.IsNullOrEmpty())
					return false;
				// Only the first selected name is compared, since these checks apply to
				// single-select only.
				return !string.Equals(a: all.Presets[0].Name, b: sel[0], comparisonType: StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Gets whether selecting the next preset is possible.
		/// </summary>
		internal bool CanSelectNext
		{
			get
			{
				if (MultiSelect)
					return false;
				var all = AvailablePresets;
				if (all == null)
					return false;
				if (all.Presets.Length <= 1)
					return false;
				var sel = SelectedNames;
				if (sel.IsNullOrEmpty())
					return false;
				return !string.Equals(a: all.Presets.Last().Name, b: sel[0], comparisonType: StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Gets the selected presets.
		/// </summary>
		/// <param name="indices">The indices of the selected presets.</param>
		/// <param name="presets">The selected presets.</param>
		public void SelectedPresets(out int[]? indices, out IPreset[]? presets)
		{
			lock (_resolutionLock)
			{
				indices = _resolvedIndices;
				presets = _resolvedPresets;
				// The cache counts as valid only when both arrays are set and have the same
				// length; WipeCachedPresets nulls both together.
				if (indices != null && presets != null && indices.Length == presets.Length)
				{
					return;
				}
			}
			// With no presets at all, empty arrays are cached so later calls return at once
			// instead of rebuilding.
			if (AvailablePresets.Presets.Length == 0)
			{
				indices = Array.Empty<int>();
				presets = Array.Empty<IPreset>();
				lock (_resolutionLock)
				{
					_resolvedIndices = indices;
					_resolvedPresets = presets;
				}
				return;
			}
			var selected = ResolveSelection();
			// Resolution returns null only when there are no presets or, in multi-select, no
			// names; both are cached as empty so the output is empty rather than failing.
			if (selected.indices == null)
			{
				indices = Array.Empty<int>();
				presets = Array.Empty<IPreset>();
				lock (_resolutionLock)
				{
					_resolvedIndices = indices;
					_resolvedPresets = presets;
				}
				return;
			}
			lock (_resolutionLock)
			{
				indices = selected.indices;
				presets = selected.presets;
				_resolvedIndices = indices;
				_resolvedPresets = presets;
			}
			return;
		}

		/// <summary>
		/// Internal method for refreshing the known presets.
		/// </summary>
		internal void RefreshPresets()
		{
			_availablePresets = null;
			WipeCachedPresets();
			Expire();
		}

		private void WipeCachedPresets()
		{
			lock (_resolutionLock)
			{
				_resolvedIndices = null;
				_resolvedPresets = null;
			}
		}

		/// <summary>
		/// Resolves the current selection.
		/// </summary>
		private (int[]? indices, IPreset[]? presets) ResolveSelection()
		{
			if (!MultiSelect)
			{
				return ResolveSelectionSingle();
			}
			else
			{
				return ResolveSelectionMulti();
			}
		}

		/// <summary>
		/// Resolves the current selection in single-select mode.
		/// </summary>
		private (int[]? indices, IPreset[]? presets) ResolveSelectionSingle()
		{
			var all = AvailablePresets;
			if (all == null || all.Presets.Length == 0)
			{
				return (null, null);
			}
			var names = SelectedNames;
			// Names are searched from the last one back, so after leaving multi-select the most
			// recently added name that still exists wins.
			for (int i = names.Length - 1; i >= 0; i--)
			{
				var index = all.IndexOf(name: names[i]);
				if (index >= 0)
				{
					return (new[] { index }, new IPreset[] { all.Presets[index] });
				}
			}
			// No stored name matched, so the first preset is chosen; new int[1] holds the single
			// index 0, which matches Presets[0].
			return (new int[1], new IPreset[] { all.Presets[0] });
		}

		/// <summary>
		/// Resolves the current selection in multi-select mode.
		/// </summary>
		private (int[]? indices, IPreset[]? presets) ResolveSelectionMulti()
		{
			var all = AvailablePresets;
			if (all == null || all.Presets.Length == 0)
			{
				return (null, null);
			}
			var names = SelectedNames;
			return all.Collate(names: names);
		}

		/// <summary>
		/// Returns whether the specified preset is selected.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>No documentation.</returns>
		public bool IsSelected(string name)
		{
			SelectedPresets(indices: out _, presets: out var presets);
			if (presets.IsNullOrEmpty())
				return false;
			for (int i = 0; i < presets.Length; i++)
			{
				if (string.Equals(a: name, b: presets[i].Name, comparisonType: StringComparison.Ordinal))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows the context menu for preset selection options.
		/// </summary>
		public void ShowPresetMenu()
		{
			var all = AvailablePresets;
			if (all == null || all.Presets.Length == 0)
				return;
			SelectedPresets(out var indices, out _);
			var is_indices = indices ?? Array.Empty<int>();
			var context = new ContextMenu();
			// If multiple categories are used, list them by sub-menu.
			var sub_menus = new Dictionary<string, MenuItemCollection>();
			// Submenus are created in a first pass so each category appears once, in the order of
			// its first preset.
			lock (_resolutionLock)
			{
				for (int i = 0; i < all.Presets.Length; i++)
				{
					var preset = all.Presets[i];
					if (!string.IsNullOrWhiteSpace(preset.Category))
					{
						if (!sub_menus.ContainsKey(preset.Category))
						{
							var sub_menu = new SubMenuItem() { Text = preset.Category };
							context.Items.Add(sub_menu);
							sub_menus.Add(preset.Category, sub_menu.Items);
						}
					}
				}
				for (int i = 0; i < all.Presets.Length; i++)
				{
					var preset = all.Presets[i];
					var isSelected = is_indices.Contains(i);
					var command = Cmd.CreateCheck(text: preset.Name, tooltip: preset.Info, state: isSelected, handler: MenuPresetClickedHandled);
					command.CommandParameter = preset.Name;
					if (string.IsNullOrWhiteSpace(preset.Category))
					{
						context.AddItem(command);
					}
					else
					{
						// Each command is inserted at position 0, so a submenu lists its presets
						// in reverse of their collection order.
						sub_menus[preset.Category].Add(command, 0);
					}
				}
			}
			context.Show();
		}

		private void MenuPresetClickedHandled(object? sender, EventArgs e)
		{
			if (sender is Command cmd)
			{
				if (cmd.CommandParameter is string param)
				{
					if (MultiSelect)
					{
						var indices = UserNames ?? Array.Empty<string>();
						for (int i = 0; i < indices.Length; i++)
						{
							// In multi-select a click toggles: an existing name is removed,
							// otherwise the name is appended at the end.
							if (indices[i] == param)
							{
								indices = indices.RemoveAt(i);
								UserNames = indices;
								Expire();
								Document?.Solution.Start(mode: SolutionMode.Regular);
								return;
							}
						}
						indices = indices.Append(param);
						UserNames = indices;
						Expire();
						Document?.Solution.Start(mode: SolutionMode.Regular);
					}
					else
					{
						var indices = UserNames ?? Array.Empty<string>();
						// In single-select a click on the already selected name does nothing, so
						// no undo record or solution is produced.
						if (indices.Length == 1)
						{
							if (indices[0] != param)
							{
								UserNames = new[] { param };
								Expire();
								Document?.Solution.Start(mode: SolutionMode.Regular);
							}
						}
						else
						{
							UserNames = new[] { param };
							Expire();
							Document?.Solution.Start(mode: SolutionMode.Regular);
						}
					}
				}
			}
		}

		/// <inheritdoc/>
		protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
		{
			var messages = AvailablePresets.Messages;
			if (messages != null)
			{
				intermediateResult.AddMessages(messages: messages);
			}
			SelectedPresets(indices: out var indices, presets: out var presets);
			var tree = Data.Tree<object>.Empty;
			if (presets != null)
			{
				foreach (var preset in presets)
				{
					// Every selected value goes into the same branch, in selection order; with
					// nothing selected the output tree stays empty.
					tree = tree.Add(path: Data.Path.Zero, values: new[] { preset.Value });
				}
			}
			intermediateResult.SetTree(tree: tree);
			return intermediateResult;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PresetPickerObject"/> class from a reader.
		/// </summary>
		/// <param name="reader">The reader to deserialize from.</param>
		public PresetPickerObject(IReader reader) : base(reader: reader)
		{
			Outputs.ParameterAdded += OutputChangedHandler;
			Outputs.ParameterRemoved += OutputChangedHandler;
			_multiSelect = reader.HasItem(name: "MultiSelect") ? reader.Boolean(name: "MultiSelect") : false;
			_userNames = reader.HasItem(name: "UserNames") ? reader.StringArray(name: "UserNames") : null;
			// An older stored index is kept under a custom value for later use, and the
			// constructor stops there.
			if (reader.HasItem(name: "SingleSelectedIndex"))
			{
				CustomValues.Set("LegacySelection", reader.Integer32(name: "SingleSelectedIndex"));
				return;
			}
			CustomValues.Delete("SingleSelectedIndex");
		}

		/// <inheritdoc/>
		public override void Store(IWriter writer)
		{
			writer.Boolean(name: "MultiSelect", value: MultiSelect);
			lock (_resolutionLock)
			{
				// Names are stored only after the user has picked something; otherwise the
				// fallback is worked out again when the document loads.
				if (_userNames != null)
				{
					writer.StringArray(name: "UserNames", value: UserNames);
				}
			}
			base.Store(writer: writer);
		}

		/// <summary>
		/// Represents an available collection of available presets.
		/// </summary>
		public sealed class PresetCollection : IEquatable<PresetCollection>
		{
			/// <summary>
			/// Gets the GUIDs of the parameters whose preset collections
			/// were used to create this instance.
			/// </summary>
			public Guid[] Outputs { get; }

			/// <summary>
			/// Gets the available presets.
			/// </summary>
			public IPreset[] Presets { get; }

			/// <summary>
			/// Gets the fallback options, a best guess for what the user would wish to
			/// select by default.
			/// </summary>
			public string[] Fallback { get; }

			/// <summary>
			/// Gets any messages that were produced by creating this instance.
			/// </summary>
			public Message[] Messages { get; }

			private PresetPickerObject Owner { get; }

			internal PresetCollection(PresetPickerObject owner)
			{
				Owner = owner ?? throw new ArgumentNullException(paramName: nameof(owner));
				var doc = owner.Document;
				if (doc == null)
				{
					this.Messages = new[] { Message.Warning(text: "No Document", info: "This Preset Picker is not part of a document.") };
					this.Outputs = Array.Empty<Guid>();
					this.Presets = Array.Empty<IPreset>();
					this.Fallback = Array.Empty<string>();
					return;
				}

				var presets = new List<IPreset>();
				var messages = new List<Message>();
				var outputs = new List<string>();
				// The current output ids are saved so IsStillValid can later detect a rewired
				// picker.
				this.Outputs = owner.Outputs.ToArray();
				foreach(var param_id in this.Outputs)
				{
					var param = doc.Objects.FindParameter(instanceId: param_id);
					var ps = param?.PresetsWeak;
					if (ps == null || ps.Count == 0)
					{
						// No presets available. If this is a Colour parameter
						// we can attribute all standard OpenColor colours.
						if (param is Parameter<Types.Colour.Colour>)
						{
							foreach (OpenColor.Family family in Enum.GetValues(enumType: typeof(OpenColor.Family)))
							{
								for (int i = 0; i <= 9; i++)
								{
									var name = string.Format("{0}::{1} {2}", family, family, i);
									var colour = OpenColor.Create(family, i);
									var preset = new Preset<Types.Colour.Colour>(name, string.Empty, colour, (Types.Colour.Colour)colour);
									AddPreset(p: preset);
								}
							}
						}
						else if (param is Parameter<Types.Colour.Gradient>)
						{
							foreach (var nom in StandardGradients.StandardNames)
							{
								var gr = StandardGradients.GetStandardGradient(name: nom.Name);
								if (gr != null)
								{
									// Section and name are joined with "::" so the gradient
									// section can act as the category part of the name.
									var category = nom.Section + "::" + nom.Name;
									var preset = new Preset<Types.Colour.Gradient>(category, nom.Info, AverageColour(gradient: gr), gr);
									AddPreset(p: preset);
								}
							}
						}
						continue;
					}
					foreach (var preset in ps.AllPresets)
					{
						AddPreset(p: preset);
					}
					// Fallback names are the presets whose value equals an item in the parameter's
					// persistent data, each name at most once and only the first match per item,
					// so the picker starts on what the parameter already holds.
					foreach (var pear in param.PersistentDataWeak.AllPears)
					{
						if (pear != null)
						{
							foreach (var preset in ps.AllPresets)
							{
								if (!outputs.Contains(preset.Name) && object.Equals(pear.Item, preset.Value))
								{
									outputs.Add(preset.Name);
									break;
								}
							}
						}
					}
				}
				// A warning is added when nothing was collected, including when targets exist but
				// offer no presets.
				if (presets.Count == 0)
				{
					messages.Add(Message.Warning(text: "No Presets", info: "The preset picker is only meaningful when it's connected to a parameter with named presets."));
				}
				this.Presets = presets.ToArray();
				this.Messages = messages.ToArray();
				this.Fallback = outputs.ToArray();
				// Returns 1 when a preset with the same name and an equal value is already listed,
				// -1 when the name exists with a different value, and 0 when the name is new.
				// Names compare ordinally, so "Red" and "red" are distinct.
				int CompareToListed(IPreset p)
				{
					foreach (var p0 in presets)
					{
						// Since we know that upstream parameters are processed before us,
						// any preset or colliding name is the one we will always choose.
						// If present, we only have a possibility of collision here.
						if (string.Equals(a: p0.Name, b: p.Name, comparisonType: StringComparison.Ordinal))
						{
							if (object.Equals(objA: p0.Value, objB: p.Value))
							{
								return 1;
							}
							return -1;
						}
					}
					return 0;
				}
				// Only new names are added; equal duplicates from several connected parameters
				// collapse into one entry, and the first parameter's preset keeps its position.
				void AddPreset(IPreset p)
				{
					var i = CompareToListed(p: p);
					switch (i)
					{
						case -1:
							var message = Message.Error(text: "Preset Collision", info: $"Two presets named '{p.Name}' define different values and cannot co-exist.");
							// A message already in the list is not added again, so repeated
							// collisions on one name do not stack.
							if (!messages.Contains(message))
							{
								messages.Add(item: message);
							}
							break;
						case 0:
							presets.Add(p);
							break;
					}
				}
				global::Eto.Drawing.Color AverageColour(Types.Colour.Gradient gradient)
				{
					// The gradient is sampled at 100 evenly spaced points across its apparent
					// domain and the channels are averaged, giving a single swatch colour for the
					// preset.
					var samples = gradient.ApparentDomain.Item1.ArrayTo(gradient.ApparentDomain.Item2, 100);
					float red = 0f;
					float green = 0f;
					float blue = 0f;
					foreach (var sample in samples)
					{
						var sampleColour = gradient.ColourAt(sample);
						red += sampleColour.R;
						green += sampleColour.G;
						blue += sampleColour.B;
					}
					// Channels are summed as floats and divided by the sample count; for example,
					// 50 samples at red 1 and 50 at red 0 give red 0.5.
					red /= samples.Length;
					green /= samples.Length;
					blue /= samples.Length;
					return new global::Eto.Drawing.Color(red, green, blue, 1f);
				}
			}

			/// <summary>
			/// A collection is valid if its outputs are identical to the owner output
			/// parameters. If this is false, then the collection should be recreated.
			/// </summary>
			public bool IsStillValid()
			{
				// Order matters: the same outputs in a different order make the collection invalid
				// and force a rebuild.
				var outputs = Owner.Outputs.ToArray();
				if (Outputs.Length != outputs.Length)
					return false;
				for (int i = 0; i < Outputs.Length; i++)
				{
					if (Outputs[i] != outputs[i])
						return false;
				}
				return true;
			}

			/// <summary>
			/// Clips the specified index based on the available presets.
			/// </summary>
			/// <param name="index">The index that should be clipped/</param>
			/// <returns>No documentation.</returns>
			public IPreset? Get(int index)
			{
				if (this.Presets.Length == 0)
					return null;
				// The index is clamped rather than rejected; with four presets, -3 returns the
				// first and 10 returns the last.
				return Presets[index.Clip(0, this.Presets.Length - 1)];
			}

			/// <summary>
			/// Gets the preset with the specified name.
			/// </summary>
			/// <param name="name">No documentation.</param>
			/// <returns>No documentation.</returns>
			public IPreset? Get(string name)
			{
				for (int i = 0; i < this.Presets.Length; i++)
				{
					if (string.Equals(a: this.Presets[i].Name, b: name, comparisonType: StringComparison.Ordinal))
					{
						return this.Presets[i];
					}
				}
				return null;
			}

			/// <summary>
			/// Gets the index of the preset with the specified name.
			/// </summary>
			/// <param name="name">No documentation.</param>
			/// <returns>No documentation.</returns>
			public int IndexOf(string name)
			{
				for (int i = 0; i < this.Presets.Length; i++)
				{
					if (string.Equals(a: this.Presets[i].Name, b: name, comparisonType: StringComparison.Ordinal))
					{
						return i;
					}
				}
				return -1;
			}

			/// <summary>
			/// Returns the indices and presets in this collection that match the names,
			/// in the order of the names. If a name doesn't correspond to a preset,
			/// it will be omitted.
			/// </summary>
			internal (int[]? indices, IPreset[]? presets) Collate(string[] names)
			{
				if (this.Presets.Length == 0 || names.IsNullOrEmpty())
				{
					return (null, null);
				}
				var indices = new int[names.Length];
				var presets = new IPreset[names.Length];
				var count = 0;
				for (int i = 0; i < names.Length; i++)
				{
					var index = IndexOf(name: names[i]);
					if (index >= 0)
					{
						indices[count] = index;
						presets[count] = this.Presets[index];
						count++;
					}
				}
				// Names that match nothing are dropped; if none match the result is empty arrays,
				// not null.
				if (count > 0)
				{
					Array.Resize(ref indices, newSize: count);
					Array.Resize(ref presets, newSize: count);
					return (indices, presets);
				}
				else
				{
					return (Array.Empty<int>(), Array.Empty<IPreset>());
				}
			}

			/// <inheritdoc/>
			public override int GetHashCode()
			{
				var hash = this.Outputs.Length;
				for (int i = 0; i < this.Outputs.Length; i++)
				{
					// Each id is weighted by its position, so the same ids in a different order
					// usually hash differently; with one output the hash is 1 ^ (17 * id hash).
					hash ^= (i + 17) * Outputs[i].GetHashCode();
				}
				return hash;
			}

			/// <inheritdoc/>
			public override bool Equals(object? obj)
			{
				return obj is PresetCollection other && this.Equals(other: other);
			}

			/// <inheritdoc/>
			public bool Equals(PresetCollection? other)
			{
				// Equality compares presets and fallbacks by name and value in order; the Outputs
				// ids are not part of it.
				if (ReferenceEquals(this, other))
					return true;
				if (this.Presets.Length != other.Presets.Length)
					return false;
				if (this.Fallback.Length != other.Fallback.Length)
					return false;
				for (int i = 0; i < Fallback.Length; i++)
				{
					if (!string.Equals(a: this.Fallback[i], b: other.Fallback[i]))
						return false;
				}
				for (int i = 0; i < this.Presets.Length; i++)
				{
					if (!string.Equals(a: this.Presets[i].Name, b: other.Presets[i].Name))
						return false;
					if (!this.Presets[i].Value.Equals(obj: other.Presets[i].Value))
						return false;
				}
				return true;
			}
		}

		[IoId("00000000-6eab-458f-ab1f-5889b023c074")]
		internal sealed class PresetAction : Undo.Actions.ObjectAction<PresetPickerObject>
		{
			string[]? Names;

			public PresetAction(PresetPickerObject owner) : base(instanceId: owner.InstanceId, response: Undo.Effects.ExpireSolution)
			{
				Names = owner._userNames;
			}

			public PresetAction(IReader reader) : base(reader: reader)
			{
				Names = reader.HasItem(name: "Names") ? reader.StringArray(name: "Names") : null;
			}

			public override void Store(IWriter writer)
			{
				base.Store(writer: writer);
				// Empty or null names are not written and read back as null.
				if (!Names.IsNullOrEmpty())
				{
					writer.StringArray(name: "Names", value: Names);
				}
			}

			protected override void PerformUndoInternalT(Document doc, PresetPickerObject obj)
			{
				// The field is written directly rather than through UserNames so undoing does not
				// add a new undo record.
				var user = obj._userNames;
				obj._userNames = Names;
				obj.WipeCachedPresets();
				obj.SelectedPresetsChanged?.Invoke(this, EventArgs.Empty);
				// The replaced names are kept, so each call swaps state; redo therefore just runs
				// the same swap again.
				Names = user;
			}

			protected override void PerformRedoInternalT(Document doc, PresetPickerObject obj)
			{
				PerformUndoInternalT(doc: doc, obj: obj);
			}
		}
	}
}
