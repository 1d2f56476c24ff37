using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Animation;
using Grasshopper2.Bake;
using Grasshopper2.Components;
using Grasshopper2.Display;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Color = Eto.Drawing.Color;
using VerbNoun = Grasshopper2.Undo.VerbNoun;



namespace Grasshopper2.Doc;

/// <summary>
/// An object that exists within a document, both on the UI and conceptual levels.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
public abstract class DocumentObject : IDocumentObject, IStorable
{
    private static readonly object _attributeLock = new();

    #region Core members and properties

    private ObjectDisplay _display;
    private ObjectActivity _activity;
    private ObjectSelection _selection;
    private ObjectRelevance _relevance;
    private ObjectDisplayStyle _displayStyle;
    private Guid _instanceId;
    private Document _document;
    private IAttributes _attributes;

    private Grasshopper2.UI.Icon.IIcon _iconIntrinsic;
    private Grasshopper2.UI.Icon.IIcon _iconExtrinsic;
    private string _userName;

    /// <summary>
    /// Creates a new attributes instance for this object.
    /// </summary>
    /// <returns>Always valid attributes.</returns>
    protected abstract IAttributes CreateAttributes();

    /// <summary>
    /// Gets the state of the object since the last solution.
    /// </summary>
    public abstract ObjectSolutionState State { get; }

    /// <summary>
    /// Expires the object.
    /// </summary>
    public abstract void Expire();

    /// <summary>
    /// Recomputes the stored data based on formatted inputs.
    /// </summary>
    /// <param name="solution">Solution in which the iteration will be computed.</param>
    /// <param name="stack">The call stack to use for tracking the callee. Pass empty as root.</param>
    /// <returns>Data that was computed by the iteration.</returns>
    public abstract SolutionData Compute(Solution solution, CallStack stack);

    /// <summary>
    /// Gets the connectivity manager of this object.
    /// </summary>
    public abstract IObjectConnectivity Connectivity { get; }

    /// <summary>
    /// Creates a new instance of a core document object.
    /// </summary>
    /// <param name="nomen">Nomen this instance is to take. Obsolete types get a hidden rank.</param>
    /// <exception cref="System.ArgumentNullException">If nomen is null.</exception>
    protected DocumentObject(Nomen nomen)
    {
        // Obsolete types still load but get a hidden rank so they do not show up for new use.
        if (GetType().GetCustomAttribute<ObsoleteAttribute>() is not null)
            nomen = nomen.WithRank(Rank.Hidden);

        // CustomValues is created before the null check so the instance is fully initialised
        // before any throw.
        CustomValues = new KeyedValues();

        Nomen = nomen
            ?? throw new ArgumentNullException(nameof(nomen));

        _instanceId = Guid.NewGuid();
        _activity = ObjectActivity.Enabled;
        _relevance = ObjectRelevance.Primary;
        _selection = ObjectSelection.Unselected;
        _display = ObjectDisplay.Visible;
        _displayStyle = ObjectDisplayStyle.Viewport;
    }

    internal string DebuggerDisplay
    {
        get
        {
            string id = InstanceId.ToString().Substring(0, 6);

            var parent = ParentObject;
            if (parent is null)
                return Nomen.Name + ", " + id + "…";

            string pid = parent.InstanceId.ToString().Substring(0, 6);
            return parent.Nomen.Name + "." + Nomen.Name + ", " + pid + "." + id + "…";
        }
    }

    internal bool HasBegunSolving { get; set; }

    /// <summary>
    /// Sets the progress percentage, clipping it to 0..100 range.
    /// </summary>
    public void SetProgressPercentage(int percentage)
    {
        ProgressPercentage = percentage.Clip(0, 100);
    }

    /// <summary>
    /// Sets the progress percentage based on portions that should be limited to 1..99.
    /// </summary>
    public void SetProgressPercentage(long partial, long total)
    {
        // Partial progress is kept within 1..99 so that 0 and 100 stay reserved for not started
        // and finished. For example 3 of 8 gives 0.375, so 37.
        if (partial <= 0) { ProgressPercentage = 1; return; }
        if (partial >= total) { ProgressPercentage = 99; return; }

        // The division is done in double to avoid integer truncation to zero; a total of zero or
        // below is caught by the check above, because partial is then already at or above total.
        double c = partial / (double)total;
        int p = (int)(100 * c);
        ProgressPercentage = Maths.Clip(p, 1, 99);
    }

    /// <summary>Gets the current progress in percentage.</summary>
    public int ProgressPercentage { get; private set; }

    /// <summary>
    /// Gets or sets the instance id of this object.
    /// </summary>
    public Guid InstanceId
    {
        get => _instanceId;
        set
        {
            if (_instanceId == value)
                return;

            // The args hold both old and new ids so listeners can re-key lookups after the change.
            var e = new ObjectGuidEventArgs(this, _instanceId, value);
            _instanceId = value;

            InstanceIdChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Change all the instance ids of documents objects in this object's <see cref="EntireFamily"/>.
    /// </summary>
    public void ChangeInstanceIds(Dictionary<Guid, Guid> map)
    {
        // Every member of the whole family, starting at the founding object, gets a fresh id.
        // map.Add throws if an old id is already a key, so pass a map without these ids.
        foreach (var doc in EntireFamily)
        {
            var oldId = doc.InstanceId;
            var newId = Guid.NewGuid();

            doc.InstanceId = newId;
            map.Add(oldId, newId);
        }
    }

    /// <summary>
    /// Gets the nomen (name and info) of the object.
    /// </summary>
    public Nomen Nomen { get; private set; }

    /// <summary>
    /// Sets the nomen of this object (name and info).
    /// </summary>
    public void ModifyNameAndInfo(string name = null, string info = null)
    {
        var n = Nomen;
        if (name is not null)
            n = n.WithName(name);
        if (info is not null)
            n = n.WithInfo(info);
        Nomen = n;
    }

    /// <summary>
    /// Gets the icon prepared for this object.
    /// </summary>
    public IIcon Icon
    {
        get
        {
            // An extrinsic icon always wins over the intrinsic one; the intrinsic one is resolved
            // once and cached.
            var icon = _iconExtrinsic ?? _iconIntrinsic;
            if (icon is null)
            {
                // If the type has no usable icon resource, a disc with the name's letter is used
                // so Icon never returns null.
                _iconIntrinsic = TryIconInternal()
                    ?? StandardIcons.LetterDisc(Nomen.Name);

                icon = _iconIntrinsic;
            }

            return icon;
        }
    }

    /// <summary>
    /// True if the icon of this object is extrinsic.
    /// </summary>
    internal bool HasCustomIcon => _iconExtrinsic is not null;

    /// <summary>
    /// Icon for this object. The returned value should never be null.
    /// </summary>
    protected virtual IIcon IconInternal => AbstractIcon.FromResource(GetType());

    private IIcon TryIconInternal()
    {
        try
        {
            // Subclass icon code may throw; the error is logged and the letter disc is used
            // instead of breaking the UI.
            return IconInternal;
        }
        catch (Exception e)
        {
            Diagnostics.Logger.Add(e, GetType().FullName + ".IconInternal");
            return null;
        }
    }

    /// <summary>
    /// Sets a new icon for the object.
    /// </summary>
    public void ModifyIcon(IIcon newIcon, bool overrideExtrinsicIcon = true)
    {
        if (overrideExtrinsicIcon)
            _iconExtrinsic = newIcon;
        else
            _iconIntrinsic = newIcon;

        OnLayoutChanged();
    }

    /// <summary>
    /// True if this document object type is marked as obsolete.
    /// </summary>
    public bool Obsolete => GetType().GetCustomAttributes(typeof(ObsoleteAttribute), inherit: true).Length > 0;

    /// <summary>
    /// Gets an optional user defined name for this object.
    /// </summary>
    public virtual string DisplayName => UserName;

    /// <summary>
    /// Gets and sets an optional user defined name for this object.
    /// </summary>
    public string UserName
    {
        get => _userName;
        set
        {
            // Change detection is ordinal and treats null and non-null as different, so
            // NameChanged fires only on a real change.
            if (_userName is null && value is null)
                return;
            if (_userName is not null && value is not null && _userName.Equals(value, StringComparison.Ordinal))
                return;

            // The event args capture the old name before the field is overwritten.
            var e = new ObjectNameEventArgs(this, UserName, value);
            _userName = value;

            NameChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Gets or sets the selection mode of this object.
    /// </summary>
    public ObjectSelection Selection {
        get => _selection;
        set
        {
            if (_selection == value)
                return;

            _selection = value;
            SelectedChanged?.Invoke(this, new(this));
        }
    }

    /// <summary>
    /// Returns true if this object is currently selected.
    /// </summary>
    public bool Selected => _selection == ObjectSelection.Selected;

    /// <summary>
    /// Gets or sets the activity of the object.
    /// </summary>
    public ObjectActivity Activity
    {
        get => _activity;
        set
        {
            if (_activity != value)
            {
                _activity = value;
                ActivityChanged?.Invoke(this, new(this));
            }
        }
    }

    /// <summary>
    /// Gets or sets the relevance of the object.
    /// </summary>
    public ObjectRelevance Relevance
    {
        get => _relevance;
        set
        {
            if (_relevance != value)
            {
                _relevance = value;
                RelevanceChanged?.Invoke(this, new(this));
            }
        }
    }

    /// <summary>
    /// Gets or sets the visibility of the object as its shapes appear in viewports.
    /// </summary>
    public ObjectDisplay Display
    {
        get => _display;
        set
        {
            if (_display == value)
                return;

            _display = value;
            DisplayChanged?.Invoke(this, new ObjectEventArgs(this));
        }
    }

    /// <summary>
    /// Gets or sets the display style of the object.
    /// </summary>
    public ObjectDisplayStyle DisplayStyle
    {
        get => _displayStyle;
        set
        {
            if (_displayStyle == value)
                return;

            _displayStyle = value;
            DisplayChanged?.Invoke(this, new(this));
        }
    }

    /// <summary>
    /// Current document in which this object resides. Always set by the document itself during addition/removal.
    /// </summary>
    public Document Document
    {
        get => _document;
        set
        {
            if (ReferenceEquals(_document, value))
                return;

            // Args carry the old and new documents, so listeners can detach from the former one.
            var e = new ObjectDocumentEventArgs(this, _document, value);
            _document = value;
            DocumentChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Gets the attributes instance valid for this type.
    /// </summary>
    public IAttributes Attributes =>
        _attributes ??= CreateSideAttributes();

    private IAttributes CreateSideAttributes()
    {
        lock (_attributeLock)
        {
            // Double-checked creation: the property's ??= skips the lock once attributes exist,
            // and the second check inside the lock stops two threads creating separate instances.
            // The lock is static, so all objects share it.
            _attributes ??= CreateAttributes();

            // A subclass returning null from CreateAttributes is a contract breach and fails
            // loudly here rather than causing null references later.
            if (_attributes is null)
                throw new Exception($"The {nameof(CreateAttributes)}() method must return a non-null instance.");

            return _attributes;
        }
    }

    /// <summary>
    /// Attempt to invalidate any existing object layout, geometry, etc.
    /// </summary>
    protected void InvalidateExistingLayout()
    {
        _attributes?.InvalidateLayout();
    }

    /// <summary>
    /// Explicitly overrides the attributes of this object.
    /// </summary>
    public bool OverrideAttributes(IAttributes attributes)
    {
        _attributes = attributes;
        return true;
    }

    #endregion

    #region Custom values

    /// <summary>
    /// Gets the custom values for this object.
    /// </summary>
    public KeyedValues CustomValues { get; }

    /// <summary>
    /// Returns true if information about the very first creation of this object is available on custom values.
    /// If you insert an object where already the above is defined, the owner will not be modified.
    /// </summary>
    public bool GetCreationInfo(out string name, out DateTime time)
    {
        // Creation info counts as available only when a non-blank author and a real timestamp are
        // both present; MinValue or MaxValue means no stored time.
        name = CustomValues.Get("CreatedBy", (string)null);
        if (string.IsNullOrWhiteSpace(name))
        {
            time = default;
            return false;
        }

        time = CustomValues.Get("CreatedAt", DateTime.MinValue);
        if (time == DateTime.MinValue || time == DateTime.MaxValue)
            return false;

        return true;
    }

    /// <summary>
    /// Returns true if information about the last modification of this object is available on custom values.
    /// </summary>
    public bool GetModificationInfo(out string name, out DateTime time)
    {
        name = CustomValues.Get("ModifiedBy", (string)null);
        if (string.IsNullOrWhiteSpace(name))
        {
            time = default;
            return false;
        }

        time = CustomValues.Get("ModifiedAt", DateTime.MinValue);
        if (time == DateTime.MinValue || time == DateTime.MaxValue)
            return false;

        return true;
    }

    /// <summary>
    /// Sets creation information, if it hasn't already been done.
    /// We do not need a 'modified' version of this method because the other method...
    /// ...will be called by the document whenever an object is modified anyway.
    /// </summary>
    public void SetCreationInfo()
    {
        // Creation info is only written once; objects that already carry it keep their original
        // author and time.
        if (!CustomValues.IsDefined("CreatedBy"))
        {
            CustomValues.Set("CreatedBy", (string)Settings.UserName);
            CustomValues.Set("CreatedAt", DateTime.UtcNow);
        }
    }

    /// <summary>
    /// Sets modification information.
    /// </summary>
    public void SetModificationInfo()
    {
        CustomValues.Set("ModifiedBy", (string)Settings.UserName);
        CustomValues.Set("ModifiedAt", DateTime.UtcNow);
    }


    #endregion

    #region Events

    /// <summary>Triggered when the document of this object changes, e.g. due to addition/removal.</summary>
    public event EventHandler<ObjectDocumentEventArgs> DocumentChanged;

    /// <summary>Triggered when the instance id changes on this object.</summary>
    public event EventHandler<ObjectGuidEventArgs> InstanceIdChanged;

    /// <summary>Triggered when the name of this object changes.</summary>
    public event EventHandler<ObjectNameEventArgs> NameChanged;

    /// <summary>Triggered when the selection state of this object changes.</summary>
    public event EventHandler<ObjectEventArgs> SelectedChanged;

    /// <summary>Triggered when the activity of this object changes.</summary>
    public event EventHandler<ObjectEventArgs> ActivityChanged;

    /// <summary>Triggered when the visibility of this object changes.</summary>
    public event EventHandler<ObjectEventArgs> DisplayChanged;

    /// <summary>Triggers when the relevance of this object changes.</summary>
    public event EventHandler<ObjectEventArgs> RelevanceChanged;

    /// <summary>Triggered when the layout of this object needs to be amended.</summary>
    public event EventHandler<ObjectEventArgs> LayoutChanged;

    /// <summary>Triggered when this object is expired.</summary>
    public event EventHandler<ObjectEventArgs> Expired;

    /// <summary>
    /// Explicitly trigger a <see cref="DisplayChanged"/> event.
    /// </summary>
    public void OnDisplayChanged() => DisplayChanged?.Invoke(this, new(this));

    /// <summary>
    /// Explicitly trigger a <see cref="LayoutChanged"/> event.
    /// </summary>
    public void OnLayoutChanged() => LayoutChanged?.Invoke(this, new(this));

    /// <summary>
    /// Explicitly trigger the <see cref="Expired"/> event.
    /// </summary>
    protected internal void OnExpired() => Expired?.Invoke(this, new(this));

    #endregion

    #region Toolbar items

    /// <summary>
    /// Appends default properties to the given input panel.
    /// </summary>
    public virtual void AppendToInputPanel(InputPanel panel) { }

    /// <summary>The width of a shared option.</summary>
    protected static int SharedOptionWidth => 20;

    /// <summary>
    /// Adds options for nickname etc. to the given panel.
    /// </summary>
    protected void AppendUserNameInput(InputPanel panel)
    {
        using var cat = panel.BeginCategory("Name");

        var bar = panel.AddBar();

        bar.AddTextField(null, new("Custom Name",
            "Modify or set the custom name of this object."),
            UserName, "Custom Name")
            .TextChanged += (_, newName) => DoChangeCustomName(newName);
        bar.AddSpacer();

        string prefix = Nomen.Name;

        // Determine a context in which the object operates.
        var twig = "object";
        // The twig only changes the help wording; parameters count as such only when their
        // attributes are one of the standalone, input or output kinds.
        if (this is Component)
            twig = "component";
        else if (this is IParameter param && param.Attributes is FloatingParameterAttributes or InputParameterAttributes or OutputParameterAttributes)
            twig = "parameter";

        if (this is IAnimatableObject anim && anim.CanAnimate)
        {
            // The button label changes depending on whether the document already has an animation
            // for this object.
            var linkedToAnimation = Document?.Animations.FindByObject(this.InstanceId) is not null;

            bar.AddPushButton(AbstractIcon.FromName("Play"), new(
                linkedToAnimation ? "Animation" : "Animate",
                linkedToAnimation ? $"Show the animation associated with this {prefix}." : $"Animate this {prefix}.",
                "Animation", prefix),
                () =>
                {
                    if (Document is not null)
                        AnimationForm.ShowAnimationFor(Document, this.InstanceId);
                })
            .KeySelectable = false;
        }

        var btn_help = bar.AddPushButton(AbstractIcon.FromName("Help"), new(
            "Documentation",
            $"Open the documentation for the {prefix} {twig}."),
            () => RhinoApp.RunScript($"-_GH2Docs {GrasshopperIO.IO.GetIoId(GetType())}", false));
        btn_help.KeyCode = new('?', "Show the specification of this object in the documentation.");
        btn_help.KeySelectable = false;
    }

    /// <summary>
    /// Applies a new custom name with undo support.
    /// </summary>
    private void DoChangeCustomName(string newName)
    {
        // Text-field input is trimmed, so names that differ only in outer whitespace are ignored.
        newName = newName.Trim();
        if (string.Equals(UserName, newName))
            return;

        // The undo record is added before the name changes so the rename action can capture the
        // previous name.
        Document?.Undo.Do(new VerbNoun("Rename", Nomen.Name),
            new Grasshopper2.Undo.Actions.RenameAction(this));

        UserName = newName.Trim();
        ExpireDisplay();
    }

    /// <summary>
    /// Appends properties and attributes to the given panel.
    /// </summary>
    protected void AppendStateInput(InputPanel panel, bool enabledState, bool displayState)
    {
        using var cat = panel.BeginCategory("State");

        var enabledStateHelp =
            "Activity//Controls whether this object participates in computations.";
        var displayStateHelp =
            "Display//Controls whether this object draws its shapes in the Rhino viewports.";

        var btn_enabled = new RadioToggle(null, (Nomen)enabledStateHelp,
            FoundingObject.Activity == ObjectActivity.Enabled, state =>
            {
                // The undo record is added before the state change so it can capture the prior
                // state.
                this.AddUndoRecord(
                    new VerbNoun(state ? "Enable" : "Disable", "Object"),
                    new  Grasshopper2.Undo.Actions.ObjectActivityAction(this));

                FoundingObject.Activity = state ? ObjectActivity.Enabled : ObjectActivity.Disabled;
                // Changing activity needs a new solution; the object is expired first so the
                // restarted solution recomputes it.
                Expire();
                Document?.Solution.Start(SolutionMode.Regular);
            })
        { OnText = "Enabled", OffText = "Disabled" };
        // When a state is not applicable the toggle is both disabled and left uncoloured.
        btn_enabled.OnColour = enabledState ? OpenColor.Lime4 : default;
        btn_enabled.Enabled = enabledState;
        btn_enabled.KeyCode = new(Keys.A, "Toggle the enabled state of this object.");

        var btn_display = new RadioToggle(null, (Nomen)displayStateHelp,
            Display == ObjectDisplay.Visible, state =>
            {
                this.AddUndoRecord(
                    new VerbNoun(state ? "Show" : "Hide", "Object"),
                    new Grasshopper2.Undo.Actions.ObjectDisplayAction(this));

                Display = state ? ObjectDisplay.Visible : ObjectDisplay.Hidden;
                ExpireDisplay();

                // Parameters drop their modifier icons so the canvas reflects the new display
                // state.
                if (this is IParameter p)
                    p.ClearModifierIcons();

                Editor.Instance?.Canvas.Invalidate();

                Document?.Display.UpdateDisplay();
            })
        { OnText = "Visible", OffText = "Hidden" };
        btn_display.OnColour = displayState ? OpenColor.Cyan4 : default;
        btn_display.Enabled = displayState;
        btn_display.KeyCode = new(Keys.P, "Toggle the display state of this object.");

        btn_enabled.SetSizeLimits(SharedOptionWidth, 1000);
        btn_display.SetSizeLimits(SharedOptionWidth, 1000);

        panel.AddBar(false, btn_enabled, btn_display);

        AppendColourOverrideOptions(panel);
    }

    private OpenColor.Family? CurrentColourOverrideFamily()
    {
        if (this is IParameter parameter)
            return ColourToFamily(parameter.ColourOverride);

        return null;
    }

    private static OpenColor.Family? ColourToFamily(Colour colour)
    {
        if (colour is null)
            return null;

        var eto = colour.ToEto();

        foreach (var (family, standardColour) in StandardColourOverrides)
        {
            // Only exact matches with a preset colour map to a family; any other colour counts as
            // custom, so the family result is null.
            if (eto.Equals(standardColour))
                return family;
        }

        return null;
    }

    private static Colour FamilyToColour(OpenColor.Family colourOverrideFamily)
    {
        foreach(var (family, colour) in StandardColourOverrides)
        {
            if (family == colourOverrideFamily)
                return (Colour)colour;
        }

        return null;
    }

    /// <summary>
    /// Standard colour overrides.
    /// </summary>
    public static IEnumerable<(OpenColor.Family Family, Color Colour)> StandardColourOverrides
    {
        // The list order sets the keyboard shortcuts: the first family is key 1, the next key 2,
        // and so on, with custom after the last.
        get
        {
            yield return (OpenColor.Family.Violet, OpenColor.Violet8);
            yield return (OpenColor.Family.Blue, OpenColor.Blue8);
            yield return (OpenColor.Family.Cyan, OpenColor.Cyan8);
            yield return (OpenColor.Family.Teal, OpenColor.Teal8);
            yield return (OpenColor.Family.Lime, OpenColor.Lime8);
            yield return (OpenColor.Family.Yellow, OpenColor.Yellow8);
            yield return (OpenColor.Family.Orange, OpenColor.Orange8);
            yield return (OpenColor.Family.Red, OpenColor.Red8);
            yield return (OpenColor.Family.Pink, OpenColor.Pink8);
        }
    }

    /// <summary>
    /// Appends colour override features.
    /// </summary>
    private void AppendColourOverrideOptions(InputPanel panel)
    {
        if (this is IParameter parameter)
        {
            // Parameters that can neither display nor handle colour overrides get no colour
            // options.
            if (parameter is not IColourOverrideAwareParameter && !parameter.DisplayCapable)
                return;

            var currentFamily = CurrentColourOverrideFamily();
            var currentColour = parameter.ColourOverride;

            var optionNomen = new Nomen("{family} Override",
                "Override the unselected display with the '{family}' preset colour.",
                "Display", "Override");

            var bar = panel.AddBar();

            var noneOption = CreateNoneColourOverrideOption((parameter.ColourOverride is null));
            noneOption.KeyCode = new(Keys.D0, "Disable the display colour override of this object.");
            bar.Add(noneOption);

            // bump counts the families so each gets a digit key; with nine families, custom ends
            // up on D0 plus 10.
            int bump = 0;
            foreach (var (family, _) in StandardColourOverrides)
            {
                bump++;
                var option = CreateFamilyColourOverrideOption(optionNomen, family, family == currentFamily,
                    delegate (OpenColor.Family family)
                    {
                        // The undo record comes before the colour is assigned so the previous
                        // override can be restored.
                        AddUndoRecord(new VerbNoun("Assign", "Colour"),
                            new Grasshopper2.Undo.Actions.ParameterColourOverrideAction(parameter));

                        if (this.Attributes is not null)
                            this.Attributes.InvalidateLayout();

                        parameter.ColourOverride = FamilyToColour(family);

                        this.OnLayoutChanged();
                        this.OnDisplayChanged();
                    });

                option.KeyCode = new(Keys.D0 + bump, $"Set the display colour override to '{family}'.");
                bar.Add(option);
            }

            var customOption = CreateUserColourOverrideOption(
                (currentFamily is null && currentColour != null),
                currentColour?.ToEto() ?? OpenColor.Flat3);

            customOption.KeyCode = new(Keys.D0 + bump + 1, "Set a custom display colour override.");
            bar.Add(customOption);

            bar.ElementHeight = 16;

            bar.Style = bar.Style.WithoutCategories();
            foreach (var item in bar.Elements)
                item.SetSizeLimits(10, 1000);
        }
    }

    private RadioToggle CreateNoneColourOverrideOption(bool selected)
    {
        var nomen = new Nomen(
            "Clear Colour Override",
            "Use the standard display colours.",
            "Display", "Override");

        var radioToggle = new RadioToggle(null, nomen, selected, (s) =>
        {
            if (s)
            {
                if (this is IParameter parameter)
                {
                    AddUndoRecord(new VerbNoun("Unassign", "Colour"),
                        new Grasshopper2.Undo.Actions.ParameterColourOverrideAction(parameter));

                    parameter.Attributes?.InvalidateLayout();
                    parameter.ColourOverride = null;
                    parameter.OnLayoutChanged();
                    parameter.OnDisplayChanged();
                }
            }
        })
        {
            OnText = null,
            OffText = null,
            OnColour = OpenColor.Flat9,
            OffColour = OpenColor.Flat9
        };

        return radioToggle;
    }

    private static RadioToggle CreateFamilyColourOverrideOption(Nomen nomen, OpenColor.Family family, bool selected, Action<OpenColor.Family> assignment)
    {
        // The swatch shows shade 7 of the family, while the assigned preset uses shade 8 from
        // StandardColourOverrides.
        var colour = OpenColor.Create(family, 7);

        string strFamily = family.ToString();
        // The shared nomen template is filled in per family by replacing the {family} placeholder
        // in the name and info.
        var colourNomen = new Nomen(nomen.Name.Replace("{family}", strFamily),
            nomen.Info.Replace("{family}", strFamily),
            nomen.Chapter, nomen.Section, nomen.Slot, nomen.Rank, nomen.SortKey);

        var radioToggle = new RadioToggle(null, colourNomen, selected, state =>
        {
            if (state)
                assignment(family);

        })
        {
            OnText = null,
            OffText = null,
            OnColour = colour,
            OffColour = colour
        };

        return radioToggle;
    }

    private RadioToggle CreateUserColourOverrideOption(bool selected, Color colour)
    {
        // The picker may report many colour changes during one session; this flag makes sure only
        // the first one records an undo step, so a whole pick undoes in one step.
        bool undo = true;
        var nomen = new Nomen(
            "Custom Override",
            "Override the unselected display with a custom colour.",
            "Display", "Override");

        var radioToggle = new RadioToggle(null, nomen, selected, (s) =>
        {
            var obj = this as IParameter;

            if (s == true && obj is not null)
            {
                ColourPickerControl.Show(obj.ColourOverride ?? (Colour)OpenColor.Flat3, PickerLayout.Default, null,
                    null, picker =>
                    {
                        if (undo)
                        {
                            undo = false;
                            AddUndoRecord(new VerbNoun("Assign", "Colour"),
                                new Grasshopper2.Undo.Actions.ParameterColourOverrideAction(obj));
                        }

                        obj.Attributes?.InvalidateLayout();
                        obj.ColourOverride = picker.CurrentColour;
                        obj.OnLayoutChanged();
                        obj.OnDisplayChanged();
                    });
            }
        })
        {
            OnText = null,
            OffText = null,
            OnColour = colour,
            OffColour = colour
        };

        return radioToggle;
    }

    /// <summary>
    /// Appends bake options to the given panel.
    /// </summary>
    protected void AppendBakeInput(InputPanel panel)
    {
        if (this is not IBakeAware bakeAware)
            return;

        using var cat = panel.BeginCategory("Baking");

        string data_help = "all shapes";
        if (this is Component)
            data_help = "the shapes in all outputs";

        var icon_bake_egg = AbstractIcon.FromResourceLazy("BakeEgg", typeof(AbstractIcon));
        var nm_bake_egg = new Nomen("Bake Quick", $"Bake {data_help} using previously selected custom attributes.");

        var icon_bake_egg_dialog = AbstractIcon.FromResourceLazy("BakeEggDialog", typeof(AbstractIcon));
        var nm_bake_egg_dialog = new Nomen("Bake Custom", $"Bake {data_help} after manually setting attributes.");

        var icon_bake_egg_default = AbstractIcon.FromResourceLazy("BakeEggDefault", typeof(AbstractIcon));
        var nm_bake_egg_default = new Nomen("Bake Default", $"Bake {data_help} using default attributes.");

        var bar = panel.AddBar();
        var btn_bake_quick = bar.AddPushButton(icon_bake_egg, nm_bake_egg,
            () =>
            {
                // The quick bake reuses patterns saved by an earlier custom bake, and falls back
                // to defaults when none are stored.
                UserPattern usrPat = CustomValues.Get("UserBakePattern", default(UserPattern));
                MetaPattern metaPat = CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));
                var context = new BakeContext(string.Empty, InstanceId, RhinoDoc.ActiveDoc, null, usrPat, metaPat);
                DoBake(context, BakeUpdateMode.Add);
            }, new BarShortcut(Keys.B, "Quick bake the shapes in this parameter."));

        var btn_bake_param = bar.AddPushButton(icon_bake_egg_dialog, nm_bake_egg_dialog,
            () =>
            {
                UserPattern usrPat = CustomValues.Get("UserBakePattern", default(UserPattern));
                MetaPattern metaPat = CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));

                var bpf = new BakePropertiesForm(InstanceId.ToString(), usrPat, metaPat);
                var hdr = bpf.ShowModal(Editor.ThisOrRhino);
                // A null result means the dialog was cancelled; nothing is baked and the stored
                // patterns are kept.
                if (hdr is not null)
                    DoBake(hdr, BakeUpdateMode.Add);

                if (hdr is not null)
                    CustomValues.Set("UserBakePattern", (IStorable)hdr.UserPattern);
                if (hdr is not null)
                    CustomValues.Set("MetaBakePattern", (IStorable)hdr.MetaPattern);
            },
            new BarShortcut(Keys.Shift | Keys.Home, "Bake the shapes in this parameter using the full options."));

        var btn_bake_default = bar.AddPushButton(icon_bake_egg_default, nm_bake_egg_default,
            () =>
            {
                var context = new BakeContext(
                    string.Empty, InstanceId, RhinoDoc.ActiveDoc, null,
                    default, new MetaPattern(true, false));
                DoBake(context, BakeUpdateMode.Add);
            }, new BarShortcut(Keys.Home, "Bake the shapes in this parameter using default settings."));

        bar.AddSpacer();

        var icon_bake_update = AbstractIcon.FromResourceLazy("BakeUpdate", typeof(AbstractIcon));
        var nm_bake_update = new Nomen("Bake Update", $"Bake {data_help} or update previously baked versions.");
        bar.AddPushButton(icon_bake_update, nm_bake_update,
            () =>
            {
                var context = new BakeContext(string.Empty, InstanceId, RhinoDoc.ActiveDoc, null, default, new MetaPattern(true, false));
                DoBake(context, BakeUpdateMode.Update);
            });

        bar.ElementHeight = 24;
        // The bar is still built for objects that cannot bake, but it is disabled.
        bar.Enabled = bakeAware.BakeCapable;
    }

    /// <summary>
    /// Bakes the shapes of this object into the target document inside a single undo record.
    /// </summary>
    private void DoBake(BakeContext context, BakeUpdateMode mode)
    {
        if (this is IBakeAware bakeAware && bakeAware.BakeCapable)
        {
            // The bake is wrapped in a single undo record in the Rhino document, so one undo
            // removes everything it added.
            uint undoRecord = context.TargetDocument.BeginUndoRecord("Bake " + Nomen.Name);
            bakeAware.BakeShapes(context, mode);
            context.TargetDocument.EndUndoRecord(undoRecord);
            Document?.Display.UpdateDisplay();
        }
    }

    #endregion

    #region Undo and autosave

    /// <summary>
    /// Triggered when this object is being requested to autosave itself.
    /// </summary>
    public event EventHandler<ObjectAutoSaveEventArgs> AutosaveRequested;

    /// <summary>
    /// Request autosaving using this object's <see cref="InstanceId"/> as the autosave id.
    /// </summary>
    public AutoSaveResult RequestAutoSave(AutoSaveReason reason)
    {
        return RequestAutoSave(reason, InstanceId);
    }

    /// <summary>
    /// Request autosaving using a custom autosave id.
    /// </summary>
    public AutoSaveResult RequestAutoSave(AutoSaveReason reason, Guid autosaveId)
    {
        // Without a subscriber no host can save, which is reported as NoDocument.
        if (AutosaveRequested is not { } handler)
            return AutoSaveResult.NoDocument;

        var e = new ObjectAutoSaveEventArgs(this, reason, autosaveId);
        handler(this, e);
        return e.Result;
    }

    /// <summary>
    /// Adds undo record for this object if a document is available.
    /// This also sets 'last modified' document information.
    /// </summary>
    public void AddUndoRecord(Grasshopper2.Undo.VerbNoun name, Grasshopper2.Undo.Action action)
    {
        Document?.Undo.Do(name, action);

        // Layout-only actions do not count as modifications, so they leave the last-modified info
        // as it is.
        if (IsModifyingAction(action))
            this.SetModificationInfo();
    }

    public void AddUndoRecord(Grasshopper2.Undo.Record record)
    {
        Document?.Undo.Do(record);

        // A record holding just one layout-only action does not mark the object modified; any
        // other record does.
        if (record.Count == 1 && record[0].Response == Grasshopper2.Undo.Effects.ExpireLayout)
            return;

        SetModificationInfo();
    }

    private static bool IsModifyingAction(Grasshopper2.Undo.Action action)
    {
        return action.Response != Grasshopper2.Undo.Effects.ExpireLayout;
    }

    #endregion

    #region Family Management

    /// <summary>
    /// Gets the phase of the object.
    /// </summary>
    public virtual Phase Phase => State.Phase;

    /// <summary>
    /// Expire this object's display data.
    /// </summary>
    protected void ExpireDisplay()
    {
        // The layout is invalidated before LayoutChanged is raised so handlers see the invalid
        // layout and rebuild it.
        Attributes?.InvalidateLayout();
        LayoutChanged?.Invoke(this, new(this));
    }

    /// <summary>
    /// Returns a parent object if available, alternatively returns this object.
    /// </summary>
    public IDocumentObject FoundingObject => ParentObject?.FoundingObject ?? this;

    /// <summary>
    /// Gets the parent object to which this object is subordinate.
    /// </summary>
    public IDocumentObject ParentObject { get; set; }

    /// <summary>
    /// Gets the sibling objects of this object.
    /// </summary>
    public System.Collections.Generic.IEnumerable<IDocumentObject> SiblingObjects
    {
        get
        {
            var p = ParentObject;
            if (p is null)
                yield break;

            foreach (var sibling in p.ChildrenObjects)
            {
                if (!ReferenceEquals(this, sibling))
                    yield return sibling;
            }
        }
    }

    /// <summary>
    /// Gets the direct/shallow children objects.
    /// </summary>
    public virtual IEnumerable<IDocumentObject> ChildrenObjects
    {
        get { yield break; }
    }

    /// <summary>
    /// Gets both this object and all of the child objects recursively.
    /// </summary>
    public IEnumerable<IDocumentObject> EntireFamily
    {
        get
        {
            // Breadth-first from the founding object, so the root comes first, then its children
            // level by level. The search is lazy and is done again on each enumeration.
            var queue = new Queue<IDocumentObject>();
            queue.Enqueue(FoundingObject);

            while (queue.Count > 0)
            {
                var next = queue.Dequeue();
                foreach (var child in next.ChildrenObjects)
                    queue.Enqueue(child);

                yield return next;
            }
        }
    }

    #endregion

    #region Display

    /// <summary>
    /// Returns true if the object is able to display custom items, false if not.
    /// </summary>
    public virtual bool DisplayCapable => false;

    /// <summary>
    /// Display visible outlines of this object.
    /// </summary>
    public virtual void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
        // By default we do nothing. Descendants with shapes should override this.
    }

    /// <summary>
    /// Display visible faces when this object.
    /// </summary>
    public virtual void DisplayFaces(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
        // By default we do nothing. Descendants with shapes should override this.
    }

    /// <summary>Content stamp to detect changes in the stored object.</summary>
    internal virtual long DisplayContentStamp() => 0;

    /// <summary>
    /// Get the display bounding box.
    /// </summary>
    /// <returns>A bounding box in world coordinates that contains all display geometry in this
    /// DocumentObject in its 'Selected' or 'SelectedHalo' guise.</returns>
    public virtual BoundingBox DisplayBounds()
    {
        return BoundingBox.Empty;
    }

    /// <summary>
    /// Pre-calculate display data asynchronously.
    /// </summary>
    /// <param name="data">Solution data to read.</param>
    /// <param name="rules">Display rules to take into account.</param>
    /// <param name="token">Cancellation token that is triggered when update is no longer necessary.</param>
    public virtual void UpdateDisplay(SolutionData data, DisplayRules rules, CancellationToken token)
    {
        // By default we do nothing. Descendants with shapes should override this.
    }

    #endregion

    #region Serialisation

    /// <summary>
    /// Serialize this instance to a data stream.
    /// </summary>
    /// <param name="writer">Writer object to serialize to.</param>
    public virtual void Store(IWriter writer)
    {
        // Only non-default state is written, matching the fallbacks used by TryReadState, so files
        // stay small and defaults round-trip.
        writer.Guid128("id", InstanceId);
        writer.Storable("Nomen", Nomen);

        if (!string.IsNullOrEmpty(UserName))
            writer.String("UserName", UserName);

        if (Activity != ObjectActivity.Enabled)
            writer.Integer32("Activity", (int)Activity);

        if (Display != ObjectDisplay.Visible)
            writer.Integer32("Display", (int)Display);

        // Selection and Relevance compare against the enum default (zero), whereas the reader
        // falls back to Unselected and Primary; these agree only if those are the zero members.
        if (Selection != default)
            writer.Integer32("Selection", (int)Selection);

        if (Relevance != default)
            writer.Integer32("Relevance", (int)Relevance);

        if (DisplayStyle != ObjectDisplayStyle.Viewport)
            writer.Integer32("DisplayStyle", (int)DisplayStyle);

        if (this.CustomValues.Count > 0)
            this.CustomValues.Store(writer.CreateWriter("CustomValues"));

        // Only icons that are themselves storable survive saving; other custom icons are lost on
        // reload.
        if (_iconExtrinsic is IStorable storable)
            writer.Storable("_iconExtrinsic", storable);
    }

    /// <summary>
    /// Deserialize this instance from a data stream.
    /// </summary>
    /// <param name="reader">Reader object initialized to this item's data format.</param>
    protected DocumentObject(IReader reader)
    {
        // Setting InstanceId and the state properties raises their change events, but no handlers
        // can be attached yet inside the constructor.
        InstanceId = reader.Guid128("id");
        Nomen = reader.Storable<Nomen>("Nomen");

        Activity = TryReadState(reader, "Activity", ObjectActivity.Enabled);
        Relevance = TryReadState(reader, "Relevance", ObjectRelevance.Primary);
        Selection = TryReadState(reader, "Selection", ObjectSelection.Unselected);
        Display = TryReadState(reader, "Display", ObjectDisplay.Visible);
        DisplayStyle = TryReadState(reader, "DisplayStyle", ObjectDisplayStyle.Viewport);

        // A missing UserName loads as an empty string rather than null, so a loaded object differs
        // from a new one, whose name is null.
        if (reader.HasItem("UserName"))
            this.UserName = reader.String("UserName");
        else
            this.UserName = string.Empty;

        var values = reader.FindReader("CustomValues");
        CustomValues = values is null
            ? new KeyedValues()
            : new KeyedValues(values);

        // The extrinsic icon is only kept if the stored item deserialises to an IIcon; any other
        // type is ignored and the intrinsic icon is rebuilt lazily.
        if (reader.HasItemOrNode("_iconExtrinsic") && reader.Storable("_iconExtrinsic") is IIcon icon)
            _iconExtrinsic = icon;
    }

    /// <summary>
    /// Enum values are stored as 32-bit integers and cast back through object; a missing key yields
    /// the fallback so files that omitted defaults read correctly.
    /// </summary>
    private static T TryReadState<T>(IReader reader, string name, T fallback) where T : Enum =>
        reader.HasItem(name) ? (T)(object)reader.Integer32(name) : fallback;

    #endregion
}
