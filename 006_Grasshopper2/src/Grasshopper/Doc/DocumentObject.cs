/*
 * Shared base for every object placed in a document: it holds identity, naming, state flags, icon,
 * attributes, parent and child links, preview hooks, per-object custom values and storage, and
 * leaves solving, expiry, connectivity and attribute creation to subclasses. Each state setter
 * stores a value and raises its change event only when the value differs. Input panel helpers
 * build toggle, colour and bake controls whose handlers first add an undo record, then change
 * state, then expire or redraw. Undo records also stamp modification info into CustomValues. Store
 * writes only values that differ from the constructor defaults, and the reader constructor
 * restores them using those same defaults as fallbacks.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Bake;
using Grasshopper.Components;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Preview;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using GrasshopperIO;
using RhinoCommon = Rhino.Geometry;
using Rhino;
using Rhino.Display;
using System.Threading;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Subclasses supply attribute creation, solution state, expiry, computation and connectivity.
    /// This base supplies the bookkeeping, events, user interface and persistence around them.
    /// </summary>
    public abstract class DocumentObject : IDocumentObject, IStorable
    {
        #region Member Variables

        /// <summary>
        /// Backing fields for the state flags. Each matching property setter compares against these
        /// and raises its event only on a real change.
        /// </summary>
        private ObjectPreview _preview;
        private ObjectActivity _activity;
        private ObjectSelection _selection;
        private ObjectRelevance _relevance;
        private ObjectPreviewStyle _previewStyle;
        private Guid _instanceId;
        private Document _document;
        private IAttributes _attributes;
        /// <summary>
        /// Filled lazily by the Icon getter and replaced by OverrideIcon.
        /// </summary>
        private IIcon _icon;
        private string _userName;
        /// <summary>
        /// May be null; the Messages getter substitutes Messages.Empty so callers never see null.
        /// </summary>
        private Messages _messages;

        /// <summary>
        /// A lock on allocating a new instance of IAttributes to the Attributes property.
        /// </summary>
        private static readonly object _attributeLock = new object();

        /// <summary>
        /// Called at most once by the Attributes getter unless OverrideAttributes clears the field.
        /// Returning null makes that getter throw.
        /// </summary>
        protected abstract IAttributes CreateAttributes();
        public abstract ObjectSolutionState State { get; }
        public abstract void Expire();
        public abstract SolutionData Compute(Solution solution, CallStack stack);
        public abstract IObjectConnectivity Connectivity { get; }

        /// <summary>
        /// These defaults must match the values that Store skips and the reader constructor falls
        /// back to, or a stored object will reload with different state. A null nomen throws. The
        /// user name stays null here, while the reader constructor uses an empty string.
        /// </summary>
        protected DocumentObject(Nomen nomen)
        {
            CustomValues = new KeyedValues();
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            _instanceId = Guid.NewGuid();
            _activity = ObjectActivity.Enabled;
            _relevance = ObjectRelevance.Primary;
            _selection = ObjectSelection.Unselected;
            _preview = ObjectPreview.Visible;
            _previewStyle = ObjectPreviewStyle.Viewport;
        }

        internal bool HasBegunSolving { get; set; }

        /// <summary>
        /// Clamps to the 0 to 100 range, so 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void SetProgressPercentage(int percentage)
        {
            ProgressPercentage = percentage.Clip(0, 100);
        }

        /// <summary>
        /// Maps progress into 1 to 99 so a running task never shows as 0 or 100. For example, 250
        /// of 1000 gives 25, and 5 of 1000 gives 0.5, which truncates to 0 and is clipped to 1. A
        /// zero or negative partial gives 1. A partial at or above total gives 99, which also
        /// avoids dividing by a zero total.
        /// </summary>
        public void SetProgressPercentage(long partial, long total)
        {
            if (partial <= 0L)
            {
                ProgressPercentage = 1;
                return;
            }
            if (partial >= total)
            {
                ProgressPercentage = 99;
                return;
            }
            double fraction = (double)partial / (double)total;
            int percentage = (int)(100d * fraction);
            ProgressPercentage = Maths.Clip(percentage, 1, 99);
        }

        public int ProgressPercentage { get; private set; }

        public Guid InstanceId
        {
            get { return _instanceId; }
            set
            {
                if (_instanceId == value)
                    return;
                // The event arguments are built before the assignment so they carry both the old
                // and the new id.
                ObjectGuidEventArgs e = new ObjectGuidEventArgs(this, _instanceId, value);
                _instanceId = value;
                this.InstanceIdChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Gives every member of the family, starting at the founding object, a fresh Guid and
        /// records old to new in the map. Each change goes through the object's own InstanceId
        /// setter. Dictionary.Add throws if the map already holds one of the old ids.
        /// </summary>
        public void ChangeInstanceIds(Dictionary<Guid, Guid> map)
        {
            foreach (IDocumentObject obj in EntireFamily)
            {
                Guid oldId = obj.InstanceId;
                Guid newId = Guid.NewGuid();
                obj.InstanceId = newId;
                map.Add(oldId, newId);
            }
        }

        public Nomen Nomen { get; private set; }

        /// <summary>
        /// A null argument leaves that part unchanged, while an empty string is applied. Nomen has
        /// a private setter and raises no event here.
        /// </summary>
        public void ModifyNameAndInfo(string name = null, string info = null)
        {
            Nomen nomen = Nomen;
            if (name != null)
                nomen = nomen.WithName(name);
            if (info != null)
                nomen = nomen.WithInfo(info);
            Nomen = nomen;
        }

        public IIcon Icon
        {
            get
            {
                // The icon is resolved once and cached. If IconInternal gives null, a letter disc
                // is built from the current name, so a later rename does not change that disc.
                if (_icon == null)
                    _icon = IconInternal ?? StandardIcons.LetterDisc(Nomen.Name);
                return _icon;
            }
        }

        /// <summary>
        /// Default lookup of an icon resource based on the runtime type.
        /// </summary>
        protected virtual IIcon IconInternal => AbstractIcon.FromResource(GetType());

        protected void OverrideIcon(IIcon newIcon)
        {
            _icon = newIcon;
            // Raises DisplayChanged so views holding the old icon redraw.
            OnDisplayChanged();
        }

        /// <summary>
        /// Checks the runtime type, including inherited attributes, for ObsoleteAttribute.
        /// </summary>
        public bool Obsolete => GetType().GetCustomAttributes(typeof(ObsoleteAttribute), true).Length != 0;

        /// <summary>
        /// May be null when no user name has been assigned.
        /// </summary>
        public virtual string DisplayName => UserName;

        /// <summary>
        /// Gets or sets the user-defined name of this object.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName == null && value == null)
                    return;
                // Ordinal comparison, so a change of case counts as a rename. Null and empty
                // string are different values, so going from null to empty raises the event.
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                    return;
                // The event arguments capture the old name before the field is overwritten.
                ObjectNameEventArgs e = new ObjectNameEventArgs(this, UserName, value);
                _userName = value;
                this.NameChanged?.Invoke(this, e);
            }
        }

        public ObjectSelection Selection
        {
            get { return _selection; }
            set
            {
                if (_selection == value)
                    return;
                _selection = value;
                SelectedChanged?.Invoke(this, new ObjectEventArgs(this));
            }
        }

        /// <summary>
        /// Only the Selected value counts; every other ObjectSelection value reads as false.
        /// </summary>
        public bool Selected => _selection == ObjectSelection.Selected;

        public ObjectActivity Activity
        {
            get { return _activity; }
            set
            {
                if (_activity != value)
                {
                    _activity = value;
                    ActivityChanged?.Invoke(this, new ObjectEventArgs(this));
                }
            }
        }

        public ObjectRelevance Relevance
        {
            get { return _relevance; }
            set
            {
                if (_relevance != value)
                {
                    _relevance = value;
                    RelevanceChanged?.Invoke(this, new ObjectEventArgs(this));
                }
            }
        }

        public ObjectPreview Preview
        {
            get { return _preview; }
            set
            {
                if (_preview == value)
                    return;
                _preview = value;
                PreviewChanged?.Invoke(this, new ObjectEventArgs(this));
            }
        }

        public ObjectPreviewStyle PreviewStyle
        {
            get { return _previewStyle; }
            set
            {
                if (_previewStyle == value)
                    return;
                // PreviewStyle shares the PreviewChanged event with Preview, so listeners cannot
                // tell from the event which of the two changed.
                _previewStyle = value;
                PreviewChanged?.Invoke(this, new ObjectEventArgs(this));
            }
        }

        public Document Document
        {
            get { return _document; }
            set
            {
                // Compares by reference, so assigning the same document instance is a no-op.
                if (ReferenceEquals(_document, value))
                    return;
                ObjectDocumentEventArgs e = new ObjectDocumentEventArgs(this, _document, value);
                _document = value;
                DocumentChanged?.Invoke(this, e);
            }
        }

        public KeyedValues CustomValues { get; }

        /// <summary>
        /// Returns false when the creator name is missing or blank, or when the stored time is
        /// absent (read as MinValue) or equals MaxValue. In that second case the time out value
        /// still holds what was read.
        /// </summary>
        public bool GetCreationInfo(out string name, out DateTime time)
        {
            name = CustomValues.Get("CreatedBy", (string)null);
            if (string.IsNullOrWhiteSpace(name))
            {
                time = default(DateTime);
                return false;
            }
            time = CustomValues.Get("CreatedAt", DateTime.MinValue);
            if (time == DateTime.MinValue || time == DateTime.MaxValue)
                return false;
            return true;
        }

        /// <summary>
        /// Same rules as GetCreationInfo, applied to the modification keys.
        /// </summary>
        public bool GetModificationInfo(out string name, out DateTime time)
        {
            name = CustomValues.Get("ModifiedBy", (string)null);
            if (string.IsNullOrWhiteSpace(name))
            {
                time = default(DateTime);
                return false;
            }
            time = CustomValues.Get("ModifiedAt", DateTime.MinValue);
            if (time == DateTime.MinValue || time == DateTime.MaxValue)
                return false;
            return true;
        }

        /// <summary>
        /// Writes only once per object. The presence of the creator key blocks later calls, so a
        /// copy that carries CustomValues keeps its original creator. Times are stored in UTC.
        /// </summary>
        public void SetCreationInfo()
        {
            if (!CustomValues.IsDefined("CreatedBy"))
            {
                CustomValues.Set("CreatedBy", (string)Settings.UserName);
                CustomValues.Set("CreatedAt", DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Overwrites on every call. AddUndoRecord calls it for any modifying action.
        /// </summary>
        public void SetModificationInfo()
        {
            CustomValues.Set("ModifiedBy", (string)Settings.UserName);
            CustomValues.Set("ModifiedAt", DateTime.UtcNow);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Whenever this object is located to a new document, this event is raised.
        /// </summary>
        public event EventHandler<ObjectDocumentEventArgs> DocumentChanged;

        /// <summary>
        /// Whenever the instance id of this object has been changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectGuidEventArgs> InstanceIdChanged;

        /// <summary>
        /// Whenever the user-assigned name of an object has been changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectNameEventArgs> NameChanged;

        /// <summary>
        /// Whenever the selection state of this attribute has changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectEventArgs> SelectedChanged;

        /// <summary>
        /// Whenever the activity state of this attribute has changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectEventArgs> ActivityChanged;

        /// <summary>
        /// Whenever the preview state of this attribute has changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectEventArgs> PreviewChanged;

        /// <summary>
        /// Whenever the relevance state of this attribute has changed, this event is raised.
        /// </summary>
        public event EventHandler<ObjectEventArgs> RelevanceChanged;

        /// <summary>
        /// Occurs when this objects display properties have changed.
        /// </summary>
        public event EventHandler<ObjectEventArgs> DisplayChanged;

        /// <summary>
        /// Occurs when an object has been expired. This is primarily used for attribute notifications.
        /// </summary>
        public event EventHandler<ObjectEventArgs> Expired;

        /// <summary>
        /// Public so other code, such as the colour override handler, can request a preview refresh
        /// without changing a preview flag.
        /// </summary>
        public void OnPreviewChanged()
        {
            PreviewChanged?.Invoke(this, new ObjectEventArgs(this));
        }

        /// <summary>
        /// Raises only the event. ExpireDisplay also invalidates the attributes first.
        /// </summary>
        public void OnDisplayChanged()
        {
            DisplayChanged?.Invoke(this, new ObjectEventArgs(this));
        }

        /// <summary>
        /// Raises the Expired event.
        /// </summary>
        protected internal void OnExpired()
        {
            Expired?.Invoke(this, new ObjectEventArgs(this));
        }

        #endregion

        #region User Interface

        /// <summary>
        /// Does nothing by default. Subclasses compose their panel from the protected Append
        /// helpers below.
        /// </summary>
        public virtual void AppendToInputPanel(InputPanel panel)
        {
        }

        /// <summary>
        /// Minimum width given to the Activity and Preview toggles so they line up.
        /// </summary>
        protected static int SharedOptionWidth => 20;

        /// <summary>
        /// The text field feeds OnUserInputSetName, which trims the input before assigning it. The
        /// help label says "component" for components and "parameter" only for parameters with
        /// floating, input or output parameter attributes; everything else is an "object".
        /// </summary>
        protected void AppendUserNameInput(InputPanel panel)
        {
            using (panel.BeginCategory("Name"))
            {
                var bar = panel.AddBar(false);
                bar.AddTextField(null, new Nomen("Custom Name", "Modify or set the custom name of this object."), UserName, "Custom Name").TextChanged +=
                    (_, newName) => OnUserInputSetName(newName);

                bar.AddSpacer();

                var name = Nomen.Name;
                var type = "object";
                if (this is Component)
                {
                    type = "component";
                }
                else if (this is IParameter)
                {
                    // Reading Attributes creates them through CreateAttributes if they do not
                    // exist yet.
                    var _ = Attributes;
                    if (_ is FloatingParameterAttributes || _ is InputParameterAttributes || _ is OutputParameterAttributes)
                    {
                        type = "parameter";
                    }
                }

                var doc_opt = bar.AddPushButton(
                    AbstractIcon.FromName("Help"),
                    new Nomen("Documentation", $"Open the documentation for the {name} {type}."),
                    () =>
                    {
                        // Open the documentation for this object.
                        string command = String.Format("-_G2Docs {0}", GrasshopperIO.IO.GetIdentifier(GetType(), false));
                        // Runs a Rhino command line script. The command is built from the IO
                        // identifier of the runtime type, so the documentation shown follows the
                        // concrete class.
                        RhinoApp.RunScript(command, false);
                    }, Keys.None
                );

                doc_opt.KeyChar = '?';
            }
        }

        /// <summary>
        /// enabledState and previewState disable their toggle and drop its highlight colour when
        /// false. The activity toggle reads and writes the founding object's activity, so toggling
        /// a child changes the whole family.
        /// </summary>
        protected void AppendStateInput(InputPanel panel, bool enabledState, bool previewState)
        {
            using (panel.BeginCategory("State"))
            {
                var act = new PushOption(null, (Nomen)"Activity//Controls whether this object participates in computations.",
                    FoundingObject.Activity == ObjectActivity.Enabled,
                    (state) =>
                    {
                        // The undo record is added before the state change, then the object is
                        // expired and a new solution is started so the change takes effect.
                        AddUndoRecord(new VerbNoun(state ? "Enable" : "Disable", "Object"), new Undo.Actions.ObjectActivityAction(this));
                        FoundingObject.Activity = state ? ObjectActivity.Enabled : ObjectActivity.Dormant;
                        Expire();
                        Document?.Solution.Start();
                    })
                {
                    OnText = "Enabled",
                    OffText = "Disabled",
                    OnColour = !enabledState ? default : OpenColor.Lime4,
                    Enabled = enabledState,
                    KeyCode = Keys.A
                };

                var pre = new PushOption(null, (Nomen)"Preview//Controls whether this object draws its shapes in the Rhino viewports.",
                    Preview == ObjectPreview.Visible,
                    (state) =>
                    {
                        // Preview changes need no new solution: the display is expired, the canvas
                        // redrawn and a viewport preview update scheduled.
                        AddUndoRecord(new VerbNoun(state ? "Show" : "Hide", "Object"), new Undo.Actions.ObjectPreviewAction(this));
                        Preview = state ? ObjectPreview.Visible : ObjectPreview.Hidden;
                        ExpireDisplay();
                        Editor.Instance?.Canvas.Invalidate();
                        Document?.Preview.Schedule();
                    })
                {
                    OnText = "Visible",
                    OffText = "Hidden",
                    OnColour = !previewState ? default : OpenColor.Cyan4,
                    Enabled = previewState,
                    KeyCode = Keys.P
                };

                act.SetSizeLimits(SharedOptionWidth, 1000);
                pre.SetSizeLimits(SharedOptionWidth, 1000);

                panel.AddBar(false, act, pre);

                AppendColourOverrideOptions(panel);
            }
        }

        /// <summary>
        /// The eight preset override colours, each at shade 8. This order sets the 1 to 8 shortcut
        /// keys and is also used to tell which preset the current override matches.
        /// </summary>
        public static IEnumerable<(OpenColor.Family, Color)> StandardColourOverrides
        {
            get
            {
                yield return (OpenColor.Family.Indigo, OpenColor.Indigo8);
                yield return (OpenColor.Family.Blue, OpenColor.Blue8);
                yield return (OpenColor.Family.Cyan, OpenColor.Cyan8);
                yield return (OpenColor.Family.Teal, OpenColor.Teal8);
                yield return (OpenColor.Family.Lime, OpenColor.Lime8);
                yield return (OpenColor.Family.Yellow, OpenColor.Yellow8);
                yield return (OpenColor.Family.Orange, OpenColor.Orange8);
                yield return (OpenColor.Family.Red, OpenColor.Red8);
            }
        }

        /// <summary>
        /// Builds a bar of None, eight presets and Custom, in that order. It is shown only for
        /// parameters that are ActiveObjects and can draw previews.
        /// </summary>
        private void AppendColourOverrideOptions(InputPanel panel)
        {
            // Records undo, invalidates attributes, assigns the colour (null clears it), then
            // raises display and preview events so both the canvas and the viewports refresh.
            void SetOverrideColour(Colour newColour)
            {
                if (this is ActiveObject target)
                {
                    AddUndoRecord(new VerbNoun("Assign", "Colour"), new Undo.Actions.ObjectColourOverrideAction(target));

                    target.Attributes?.Invalidate();
                    target.ColourOverride = newColour;
                    target.OnDisplayChanged();
                    target.OnPreviewChanged();
                }
            }

            if (!(this is IParameter))
                return;

            if (!(this is ActiveObject active))
                return;

            if (!active.PreviewCapable)
                return;

            // Gray marks "no override" and Pink marks "custom colour". For example, an override
            // equal to Blue8 selects the Blue preset, while any colour outside the preset list
            // leaves Pink.
            var currentFamily = OpenColor.Family.Gray;
            var colour = active.ColourOverride;
            if (colour != null)
            {
                currentFamily = OpenColor.Family.Pink;

                var eto = colour.ToEto();
                foreach (var (fam, col) in StandardColourOverrides)
                {
                    if (eto.Equals(col))
                    {
                        currentFamily = fam;
                        break;
                    }
                }
            }

            var noneColourOverride = CreateNoneColourOverrideOption(currentFamily, SetOverrideColour);
            var userColourOverride = CreateUserColourOverrideOption(currentFamily, SetOverrideColour);

            noneColourOverride.KeyCode = Keys.D0;
            userColourOverride.KeyCode = Keys.D9;

            var barItems = new List<BarElement>()
            {
                noneColourOverride,
                new Spacer((Nomen)string.Empty, 4, 4)
            };

            // Each preset gets the next key value after D1 in turn, while None and Custom take D0
            // and D9.
            var presetKeys = Keys.D1;
            foreach (var (fam, _) in StandardColourOverrides)
            {
                var preset = CreatePresetColourOverrideOption(currentFamily, fam, SetOverrideColour);
                preset.KeyCode = presetKeys++;
                barItems.Add(preset);
            }

            barItems.Add(new Spacer((Nomen)string.Empty, 4, 4));
            barItems.Add(userColourOverride);

            var fullBar = new Bar(barItems.ToArray())
            {
                ElementHeight = 12
            };
            // Removes category styling from this bar so it sits inline under the State category.
            fullBar.Style = fullBar.Style.WithoutCategories();

            panel.Add(new BarControl(fullBar));
        }

        /// <summary>
        /// Shown pressed when there is no override. Only a press (state true) clears the colour;
        /// releasing does nothing.
        /// </summary>
        private PushOption CreateNoneColourOverrideOption(OpenColor.Family family, Action<Colour> action)
        {
            var nomen = new Nomen("Clear Colour Override", "Use the standard preview colours.",
                "Preview", "Override");
            var button = new PushOption(null, nomen, (family == OpenColor.Family.Gray), state =>
            {
                if (state)
                    action(null);
            });
            button.SetSizeLimits(20, 20);
            return button;
        }

        private PushOption CreateUserColourOverrideOption(OpenColor.Family family, Action<Colour> action)
        {
            var nomen = new Nomen("Custom Override", "Override the unselected preview colour with a custom colour.",
                "Preview", "Override");

            // Pressing opens a colour picker seeded with the current override, or Cyan7 when there
            // is none, and applies the picked colour through the action.
            var button = new PushOption(null, nomen, (family == OpenColor.Family.Pink), state =>
            {
                if (state)
                {
                    if (this is ActiveObject active)
                    {
                        ColourPickerControl.Show(active.ColourOverride ?? OpenColor.Cyan7, PickerLayout.Default, null, null, picker =>
                        {
                            action(picker.CurrentColour);
                        });
                    }
                }
            });
            button.SetSizeLimits(20, 20);

            if (family == OpenColor.Family.Pink)
            {
                // The cast holds because Pink is chosen only when this is an ActiveObject with a
                // non-null override, so the button shows that exact colour.
                button.OnColour = ((ActiveObject)this).ColourOverride.ToEto();
                button.OffColour = OpenColor.Gray8;
            }
            else
            {
                button.OnColour = OpenColor.Gray2;
                button.OffColour = OpenColor.Gray8;
            }
            return button;
        }

        /// <summary>
        /// Pressing applies the family's shade 8. The button shows shade 7 when on and a
        /// half-desaturated shade 3 when off.
        /// </summary>
        private PushOption CreatePresetColourOverrideOption(OpenColor.Family currentFamily, OpenColor.Family family, Action<Colour> action)
        {
            var nomen = new Nomen($"{family} Override", $"Override the unselected preview colour with the '{family}' preset.",
                "Preview", "Override");

            var button = new PushOption(null, nomen, (currentFamily == family), state =>
            {
                if (state)
                    action(OpenColor.Create(family, 8));
            })
            {
                OnColour = OpenColor.Create(family, 7),
                OffColour = OpenColor.Create(family, 3).Desaturate(0.5f, LuminanceMetric.YCbCrGammaAdjusted)
            };
            button.SetSizeLimits(5, 50);
            return button;
        }

        /// <summary>
        /// Adds bake buttons only for IBakeAware objects, and disables the whole bar when
        /// BakeCapable is false.
        /// </summary>
        protected void AppendBakeInput(InputPanel panel)
        {
            if (!(this is IBakeAware bake))
                return;

            using (panel.BeginCategory("Baking"))
            {
                var shape = "all shapes";
                if (this is Component)
                    shape = "the shapes in all outputs";

                var quickIcon = AbstractIcon.FromResourceLazy("BakeEgg", typeof(AbstractIcon));
                var quickNomen = new Nomen("Bake Quick", $"Bake {shape} using previously selected custom attributes.");
                var customIcon = AbstractIcon.FromResourceLazy("BakeEggDialog", typeof(AbstractIcon));
                var customNomen = new Nomen("Bake Custom", $"Bake {shape} after manually setting attributes.");
                var defaultIcon = AbstractIcon.FromResourceLazy("BakeEggDefault", typeof(AbstractIcon));
                var defaultNomen = new Nomen("Bake Default", $"Bake {shape} using default attributes.");

                var bar = panel.AddBar(false);
                bar.AddPushButton(quickIcon, quickNomen,
                    () =>
                    {
                        // Quick bake reuses the patterns stored by the last custom bake, falling
                        // back to defaults when none were stored.
                        var userPattern = CustomValues.Get("UserBakePattern", default(UserPattern));
                        var metaPattern = CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));
                        var context = new BakeContext(string.Empty, InstanceId, RhinoDoc.ActiveDoc, null, userPattern, metaPattern);

                        BakeShapes(context, BakeUpdateMode.Add);
                    }, Keys.B);
                bar.AddPushButton(customIcon, customNomen,
                    () =>
                    {
                        var userPattern = CustomValues.Get("UserBakePattern", default(UserPattern));
                        var metaPattern = CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));
                        // Shows a modal form; a null result means it was cancelled, and then
                        // nothing is baked or stored.
                        var context = new BakePropertiesForm(InstanceId.ToString(), userPattern, metaPattern).ShowModal(Editor.ThisOrRhino);

                        if (context != null)
                            BakeShapes(context, BakeUpdateMode.Add);
                        // Saving the confirmed patterns makes them the ones a later quick bake
                        // uses.
                        if (context != null)
                            CustomValues.Set("UserBakePattern", (IStorable)context.UserPattern);
                        if (context != null)
                            CustomValues.Set("MetaBakePattern", (IStorable)context.MetaPattern);
                    }, Keys.Shift | Keys.Home);
                bar.AddPushButton(defaultIcon, defaultNomen,
                    () =>
                    {
                        // Default bake ignores any stored patterns.
                        var context = new BakeContext(string.Empty, InstanceId, RhinoDoc.ActiveDoc, null, default(UserPattern), new MetaPattern(true, false));

                        BakeShapes(context, BakeUpdateMode.Add);
                    }, Keys.Home);

                bar.AddSpacer();

                var updateIcon = AbstractIcon.FromResourceLazy("BakeUpdate", typeof(AbstractIcon));
                var updateNomen = new Nomen("Bake Update", $"Bake {shape} or update previously baked versions.");
                bar.AddPushButton(updateIcon, updateNomen,
                    () =>
                    {
                        var context = new BakeContext(string.Empty, InstanceId, RhinoDoc.ActiveDoc, null, default(UserPattern), new MetaPattern(true, false));
                        // Same context as a default bake, but in Update mode so earlier baked
                        // shapes are updated rather than added again.
                        BakeShapes(context, BakeUpdateMode.Update);
                    }, Keys.None);

                bar.ElementHeight = 24;

                bar.Enabled = bake.BakeCapable;
            }
        }

        private void OnUserInputSetName(string newName)
        {
            // Surrounding whitespace is dropped, so " Box " is stored as "Box". The display is
            // expired so the canvas shows the new name.
            UserName = newName.Trim();
            ExpireDisplay();
        }

        /// <summary>
        /// Checks bake support again, so a button that is still active does nothing if the object
        /// can no longer bake. The bake is wrapped in one Rhino undo record on the target document,
        /// then a preview update is scheduled.
        /// </summary>
        private void BakeShapes(BakeContext context, BakeUpdateMode mode)
        {
            if (this is IBakeAware bake && bake.BakeCapable)
            {
                uint undoRecord = context.Document.BeginUndoRecord("Bake " + Nomen.Name);
                bake.BakeShapes(context, mode);
                context.Document.EndUndoRecord(undoRecord);
                Document?.Preview.Schedule();
            }
        }

        #endregion

        #region IUndoAware

        /// <summary>
        /// Occurs when this object wants an autosave directive.
        /// </summary>
        public event EventHandler<ObjectAutoSaveEventArgs> AutosaveRequested;

        /// <summary>
        /// For internal use only.
        /// </summary>
        public AutoSaveResult RequestAutoSave(AutoSaveReason reason)
        {
            // Uses the object's own id as the autosave id.
            return RequestAutoSave(reason, InstanceId);
        }

        public AutoSaveResult RequestAutoSave(AutoSaveReason reason, Guid autosaveId)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot break it. With no subscribers the result is NoDocument; otherwise
            // the handler sets the result on the event arguments.
            var eh = AutosaveRequested;
            if (eh == null)
                return AutoSaveResult.NoDocument;

            var e = new ObjectAutoSaveEventArgs(this, reason, autosaveId);
            eh(this, e);
            return e.Result;
        }

        /// <summary>
        /// Adds an entry to the Document's <see cref="UndoUtility"/>.
        /// </summary>
        /// <param name="name">Verb and Noun describing this operation.</param>
        /// <param name="action">Undo action</param>
        public void AddUndoRecord(VerbNoun name, Undo.Action action)
        {
            // Without a document no undo entry is made, but modification info is still stamped
            // below.
            Document?.Undo.Do(name, action);

            if (IsModifyingAction(action))
                SetModificationInfo();
        }

        /// <summary>
        /// Adds an entry to the Document's <see cref="UndoUtility"/>.
        /// </summary>
        public void AddUndoRecord(Record record)
        {
            Document?.Undo.Do(record);

            // A record made of a single layout-only action does not count as a modification. Empty
            // records and records with several actions always stamp modification info.
            if (record.Count == 1 && record[0].Response == Effects.ExpireLayout)
                return;

            SetModificationInfo();
        }

        /// <summary>
        /// Only actions whose response is ExpireLayout count as non-modifying.
        /// </summary>
        private static bool IsModifyingAction(Undo.Action action)
        {
            return action.Response != Undo.Effects.ExpireLayout;
        }

        #endregion

        #region Properties

        public Messages Messages
        {
            get => _messages ?? Messages.Empty;
            set => _messages = value;
        }

        /// <summary>
        /// Defaults to the phase of the subclass's solution state.
        /// </summary>
        public virtual Phase Phase => State.Phase;

        protected void ExpireDisplay()
        {
            // May create the attributes if they do not exist yet, then raises DisplayChanged.
            Attributes?.Invalidate();
            DisplayChanged?.Invoke(this, new ObjectEventArgs(this));
        }

        public IDocumentObject FoundingObject
        {
            get
            {
                // Walks up the ParentObject chain recursively and returns the topmost object, or
                // this one when there is no parent. The chain must not loop back on itself.
                return ParentObject?.FoundingObject ?? this;
            }
        }
        public IDocumentObject ParentObject { get; set; }
        /// <summary>
        /// Double-checked creation under a static lock shared by all instances, so CreateAttributes
        /// runs at most once per object even when several threads read at the same time.
        /// </summary>
        public IAttributes Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    lock (_attributeLock)
                    {
                        if (_attributes == null)
                        {
                            _attributes = CreateAttributes();
                            if (_attributes == null)
                                throw new Exception("The CreateAttributes() method must return a non-null instance.");
                        }
                    }
                }
                return _attributes;
            }
        }
        /// <summary>
        /// Replaces the attributes without taking the lock and always returns true. Assigning null
        /// makes the next read create fresh attributes.
        /// </summary>
        public bool OverrideAttributes(IAttributes attributes)
        {
            _attributes = attributes;
            return true;
        }
        /// <summary>
        /// Empty when there is no parent. Otherwise the parent's children, with this instance left
        /// out by reference.
        /// </summary>
        public IEnumerable<IDocumentObject> SiblingObjects
        {
            get
            {
                IDocumentObject parent = ParentObject;
                if (parent == null) yield break;
                foreach (var child in parent.ChildrenObjects)
                    if (!ReferenceEquals(this, child))
                        yield return child;
            }
        }
        /// <summary>
        /// Leaf objects have no children; containers override this.
        /// </summary>
        public virtual IEnumerable<IDocumentObject> ChildrenObjects
        {
            get
            {
                yield break;
            }
        }
        /// <summary>
        /// Lazy breadth-first walk from the founding object: the root comes first, and each
        /// object's children are queued before that object is yielded. ChangeInstanceIds depends on
        /// this to reach every member.
        /// </summary>
        public IEnumerable<IDocumentObject> EntireFamily
        {
            get
            {
                var temp = new Queue<IDocumentObject>();
                temp.Enqueue(FoundingObject);
                while (temp.Count != 0)
                {
                    var obj = temp.Dequeue();
                    foreach (var child in obj.ChildrenObjects)
                        temp.Enqueue(child);
                    yield return obj;
                }
            }
        }

        #endregion
        #region WireDisplay

        /// <summary>
        /// Objects cannot draw previews by default; the draw hooks below do nothing and the bounds
        /// are empty.
        /// </summary>
        public virtual bool PreviewCapable => false;

        public virtual void PreviewWires(DisplayPipeline pipeline, Semblances semblances, ref RhinoCommon.BoundingBox extents)
        { }

        public virtual void PreviewFaces(DisplayPipeline pipeline, Semblances semblances, ref RhinoCommon.BoundingBox extents)
        { }

        public virtual RhinoCommon.BoundingBox PreviewBounds()
        {
            return RhinoCommon.BoundingBox.Empty;
        }

        public virtual void UpdatePreview(SolutionData data, PreviewRules rules, CancellationToken token)
        {
        }

        #endregion

        #region Storage

        /// <summary>
        /// The id and Nomen are always written. Every other value is written only when it differs
        /// from the constructor default, and the user name only when non-empty. The reader
        /// constructor relies on these exact defaults when a key is missing.
        /// </summary>
        public virtual void Store(IWriter writer)
        {
            writer.Guid128("id", InstanceId);
            writer.Storable("Nomen", Nomen);

            if (!string.IsNullOrEmpty(UserName))
                writer.String("UserName", UserName);

            if(Activity != ObjectActivity.Enabled)
                writer.Integer32("Activity", (int)Activity);

            if(Preview != ObjectPreview.Visible)
                writer.Integer32("Preview", (int)Preview);

            if(Selection != ObjectSelection.Unselected)
                writer.Integer32("Selection", (int)Selection);

            if(Relevance != ObjectRelevance.Primary)
                writer.Integer32("Relevance", (int)Relevance);

            if(PreviewStyle != ObjectPreviewStyle.Viewport)
                writer.Integer32("PreviewStyle", (int)PreviewStyle);

            // Custom values go into their own child writer, which the reader constructor reads
            // back through FindReader.
            if(CustomValues.Count > 0)
                CustomValues.Store(writer.CreateWriter("CustomValues"));
        }

        /// <summary>
        /// Assigns through the public setters, which raise events, but no handlers can be attached
        /// yet during construction. A missing user name becomes an empty string.
        /// </summary>
        protected DocumentObject(IReader reader)
        {
            InstanceId = reader.Guid128("id");
            Nomen = reader.Storable<Nomen>("Nomen");

            Activity = TryReadState(reader, nameof(Activity), ObjectActivity.Enabled);
            Relevance = TryReadState(reader, nameof(Relevance), ObjectRelevance.Primary);
            Selection = TryReadState(reader, nameof(Selection), ObjectSelection.Unselected);
            Preview = TryReadState(reader, nameof(Preview), ObjectPreview.Visible);
            PreviewStyle = TryReadState(reader, nameof(PreviewStyle), ObjectPreviewStyle.Viewport);

            if (reader.HasItem("UserName"))
                UserName = reader.String("UserName");
            else
                UserName = string.Empty;

            var item = reader.FindReader("CustomValues");
            if (item == null)
            {
                CustomValues = new KeyedValues();
                return;
            }
            // A present child block rebuilds the values; otherwise an empty collection is used so
            // CustomValues is never null.
            CustomValues = new KeyedValues(item);
        }

        /// <summary>
        /// Reads an enum stored as a 32-bit integer, or returns the fallback when the key is
        /// absent. Unboxing the integer to T requires the enum's underlying type to be int; any
        /// other type throws InvalidCastException.
        /// </summary>
        private static T TryReadState<T>(IReader reader, string name, T fallback)
          where T : Enum
        {
            if (reader.HasItem(name))
                return (T)(object)reader.Integer32(name);
            return fallback;
        }

        #endregion
    }

}
