using Eto.Forms;
using Rhino.Runtime.Code;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Serialization;
using Eto.Drawing;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Environments;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Derives from EditorPanel, whose Theme, Card and ShowTipDots properties the child controls bind
/// to, and whose MaybeCancelDialog receives key presses from the text inputs.
/// </summary>
public class ProjectIdentityBox : EditorPanel
{


    /// <summary>
    /// Backing field for IsGuidLocked. Writes through the property raise change notifications;
    /// writes to this field do not.
    /// </summary>
    protected bool m_isGuidLocked;

    /// <summary>
    /// Provides an Eto Forms Binding linking to a boolean indicating whether or not the Guid has been locked to prevent modification.
    /// </summary>
    public BindableBinding<ProjectIdentityBox, bool> IsGuidLockedBinding => new BindableBinding<ProjectIdentityBox, bool>(this, Binding.Property<bool>("IsGuidLocked"));

    /// <summary>
    /// Gets or sets whether or not the Guid has been locked to prevent modification.
    /// </summary>
    public bool IsGuidLocked
    {
        get => m_isGuidLocked;
        // The setter is protected, so outside code can read or bind the lock state but only this
        // class and its subclasses can change it. Inside this class, the lock button's click
        // handler is the only writer.
        protected set
        {
            // Comparing first means assigning the same value again raises no PropertyChanged, so
            // bound controls refresh only on a real flip.
            if (m_isGuidLocked != value)
            {
                m_isGuidLocked = value;
                // This notification updates the reset and paste buttons, their spacers and the
                // lock button's toggled look, because all of them are bound to IsGuidLocked on
                // this panel.
                OnPropertyChanged(nameof(IsGuidLocked));
            }
        }
    }

    /// <summary>
    /// Creates, binds and lays out every control in one pass; owner is only handed to the image
    /// selector. Bindings made with BindDataContext resolve against this panel's DataContext,
    /// expected to be an IMainPublisher, so they take effect once one is assigned.
    /// </summary>
    public ProjectIdentityBox(Window owner)
    {
        // Set on the field rather than the property, so no change notification fires before any
        // control exists. The id therefore starts out locked.
        m_isGuidLocked = true;

        var imageSelector = new SVGSelector(owner);
        // Two way, so picking an image writes back to Identity.ImageSet.Value, and model changes
        // refresh the selector.
        imageSelector.SvgSetBinding.BindDataContext<IMainPublisher>(m => m.Identity.ImageSet.Value, DualBindingMode.TwoWay);
        // Inverse turns the model's IsBusy into Enabled, so the selector is disabled while IsBusy
        // is true. The same pattern recurs on most inputs below.
        imageSelector.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        imageSelector.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // Each field gets its own TipDot, bound to the panel's Card, ShowTipDots and Theme and to
        // that field's Tip in the model. This block repeats for every row.
        var imageTip = new TipDot();
        imageTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        imageTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.ImageSet.Tip, DualBindingMode.OneWay);
        imageTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        imageTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var guidLabel = new ProjectFieldLabel(true, VerticalAlignment.Center);
        guidLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.GuidLabelText, DualBindingMode.OneWay);
        var guidTip = new TipDot();
        guidTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        guidTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.UniqueId.Tip, DualBindingMode.OneWay);
        guidTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        guidTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // The id box shows Identity.UniqueId.ValueStr one way only. It is also disabled below, so
        // the text cannot be typed; the command buttons are the only controls here that act on the
        // id.
        var guidBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        guidBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.UniqueId.ValueStr, DualBindingMode.OneWay);
        guidBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.UniqueId.Status, DualBindingMode.OneWay);
        guidBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        // This is fixed rather than bound to IsBusy or to the lock, so the id box stays disabled
        // whether the id is locked or unlocked.
        guidBox.Enabled = false;
        var resetGuidButton = new PushButton(true);
        resetGuidButton.CommandBinding.BindDataContext<IMainPublisher>(m => m.ResetUniqueIdCommand, DualBindingMode.OneWay);
        // Visible is the inverse of IsGuidLocked, so the reset button appears only while the id is
        // unlocked. For example, IsGuidLocked true gives Visible false.
        resetGuidButton.VisibleBinding.Inverse().Bind(this, c => c.IsGuidLocked, DualBindingMode.OneWay);
        resetGuidButton.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // The id row has zero table spacing, so gaps are separate spacer cells. Each spacer is
        // bound like its button and hides with it, leaving no stray gap while locked.
        var resetGuidSpacer = SpacerPanel.NewH();
        resetGuidSpacer.VisibleBinding.Inverse().Bind(this, c => c.IsGuidLocked, DualBindingMode.OneWay);
        var pasteGuidButton = new PushButton(true);
        pasteGuidButton.CommandBinding.BindDataContext<IMainPublisher>(m => m.PasteUniqueIdCommand, DualBindingMode.OneWay);
        pasteGuidButton.VisibleBinding.Inverse().Bind(this, c => c.IsGuidLocked, DualBindingMode.OneWay);
        pasteGuidButton.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var pasteGuidSpacer = SpacerPanel.NewH();
        pasteGuidSpacer.VisibleBinding.Inverse().Bind(this, c => c.IsGuidLocked, DualBindingMode.OneWay);
        // Copying stays available in either lock state, because its visibility is not bound.
        var copyGuidButton = new PushButton(true);
        copyGuidButton.CommandBinding.BindDataContext<IMainPublisher>(m => m.CopyUniqueIdCommand, DualBindingMode.OneWay);
        copyGuidButton.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var lockButton = new IconButton(Icons.Lock);
        // The toggled look is the inverse of the lock, so the button reads as pressed while the id
        // is unlocked. Because the binding is one way, clicks do not write back through it; the
        // Click handler below does that.
        lockButton.ToggledBinding.Inverse().Bind(this, c => c.IsGuidLocked, DualBindingMode.OneWay);
        lockButton.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        lockButton.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // Flipping the flag through the property raises the notification that shows or hides the
        // reset and paste controls and updates this button's toggled look.
        lockButton.Click += (s, e) => IsGuidLocked = !IsGuidLocked;

        // Each label's IsModified binding lets it mark its field whenever the model reports that
        // field's IsModified as true. The same binding is repeated for the later rows.
        var nameLabel = new ProjectFieldLabel(true, VerticalAlignment.Center);
        nameLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.NameLabelText, DualBindingMode.OneWay);
        nameLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Name.IsModified, DualBindingMode.OneWay);
        nameLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var nameTip = new TipDot();
        nameTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        nameTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Name.Tip, DualBindingMode.OneWay);
        nameTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        nameTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var nameBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        // The two way text binding writes each edit straight into Identity.Name.Value, and Status
        // comes back one way to style the box.
        nameBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Name.Value, DualBindingMode.TwoWay);
        nameBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Name.Status, DualBindingMode.OneWay);
        nameBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        nameBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        // Key presses in the inner text box are passed to the base panel's MaybeCancelDialog. The
        // same hook is attached to every typable field below.
        nameBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        var descLabel = new ProjectFieldLabel(true, VerticalAlignment.Top);
        descLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.DescLabelText, DualBindingMode.OneWay);
        descLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Description.IsModified, DualBindingMode.OneWay);
        descLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // This label shares a StackLayout with its tip instead of sitting in its own table cell,
        // so it is widened by one Ruler.Spacing. The author label gets the same adjustment.
        descLabel.Width += Ruler.Spacing;
        var descTip = new TipDot();
        descTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        descTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Description.Tip, DualBindingMode.OneWay);
        descTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        descTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // A multi line SafeTextArea placed in the only row whose height scales, so the description
        // takes up spare vertical space.
        var descArea = new SafeTextArea() { Style = "dialogs.safeTextArea" };
        descArea.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Description.Value, DualBindingMode.TwoWay);
        descArea.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Description.Status, DualBindingMode.OneWay);
        descArea.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        descArea.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        descArea.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        var versionLabel = new ProjectFieldLabel(true, VerticalAlignment.Center);
        versionLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.VersionLabelText, DualBindingMode.OneWay);
        versionLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.IsModified, DualBindingMode.OneWay);
        versionLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var versionTip = new TipDot();
        versionTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        versionTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.Tip, DualBindingMode.OneWay);
        versionTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        versionTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // Major, minor and patch are separate 50 wide boxes, each bound two way to its own string
        // part of Identity.Version.
        var majorBox = new SafeTextBox() { Style = "dialogs.safeTextBox", Width = 50 };
        majorBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.MajorStr, DualBindingMode.TwoWay);
        // All three parts share Version.Status, while ThickBorder is bound per part to pick out
        // which one is in error. For example, when only HasMinorError is true, all three boxes
        // show the same status but only minorBox gets the thick border.
        majorBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.Status, DualBindingMode.OneWay);
        majorBox.ThickBorderBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.HasMajorError, DualBindingMode.OneWay);
        majorBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        majorBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        majorBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        var minorBox = new SafeTextBox() { Style = "dialogs.safeTextBox", Width = 50 };
        minorBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.MinorStr, DualBindingMode.TwoWay);
        minorBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.Status, DualBindingMode.OneWay);
        minorBox.ThickBorderBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.HasMinorError, DualBindingMode.OneWay);
        minorBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        minorBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        minorBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        var patchBox = new SafeTextBox() { Style = "dialogs.safeTextBox", Width = 50, HidePlaceholderWhenDisabled = false };
        patchBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.PatchStr, DualBindingMode.TwoWay);
        patchBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.Status, DualBindingMode.OneWay);
        patchBox.ThickBorderBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.HasPatchError, DualBindingMode.OneWay);
        patchBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        patchBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        patchBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        var betaCheck = new PureCheckBox();
        betaCheck.CheckedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Version.IsBeta, DualBindingMode.TwoWay);
        betaCheck.TextBinding.BindDataContext<IMainPublisher>(m => m.VersionBetaOptionText, DualBindingMode.OneWay);
        betaCheck.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        betaCheck.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        // This tip reads the model's VersionTip rather than a Tip on Identity.Version, and sits
        // beside the read-only package version text.
        var packageTip = new TipDot();
        packageTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        packageTip.TipBinding.BindDataContext<IMainPublisher>(m => m.VersionTip, DualBindingMode.OneWay);
        packageTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        packageTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var packageVersionLabel = new Label() { Style = "dialogs.rightLabel", Font = SystemFonts.Bold() };
        // The converter shows a null PackageVersion as an empty string and otherwise uses its
        // ToString. The null first argument is the reverse direction, which a one way binding
        // never uses.
        packageVersionLabel.TextBinding.Convert<PackageVersion>(null, v => v?.ToString() ?? string.Empty).BindDataContext<IMainPublisher>(m => m.Identity.Version.PackageVersion, DualBindingMode.OneWay);

        var authorLabel = new ProjectFieldLabel(true, VerticalAlignment.Top);
        authorLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.AuthorLabelText, DualBindingMode.OneWay);
        authorLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Authors.IsModified, DualBindingMode.OneWay);
        authorLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        authorLabel.Width += Ruler.Spacing;
        var authorTip = new TipDot();
        authorTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        authorTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Authors.Tip, DualBindingMode.OneWay);
        authorTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        authorTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // The dropdown and the grid list the same Identity.Authors, and both sit inside the swap
        // panel built further down.
        var authorDropDown = new ChoiceListDropDown() { Width = 200, Height = Ruler.ButtonHeight };
        // Convert turns the authors aspect into an enumerable of objects for the DataStore, and a
        // null aspect gives a null DataStore. The first lambda maps control to model and returns
        // null, which one way mode never calls.
        authorDropDown.DataStoreBinding
            .Convert<IBuildAuthorsAspect>(e => null, e => e?.CastEnumerableOfObject())
            .BindDataContext<IMainPublisher>(m => m.Identity.Authors, DualBindingMode.OneWay);
        // The two way selected index keeps the dropdown choice and Authors.CurrentIndex in step,
        // in both directions.
        authorDropDown.SelectedIndexBinding.BindDataContext<IMainPublisher>(m => m.Identity.Authors.CurrentIndex, DualBindingMode.TwoWay);
        // Each entry's text is read from the Title property of its BuildAuthor.
        authorDropDown.ItemTextBinding = Binding.Property<BuildAuthor, string>(m => m.Title);
        authorDropDown.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        authorDropDown.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // Twice the button height, unlike the single line dropdown. The group binding below
        // switches the side stacks between top and center alignment to match.
        var authorGrid = new ProjectAuthorsGridView() { Width = 200, Height = Ruler.ButtonHeight * 2 };
        authorGrid.DataStoreBinding
            .Convert<IBuildAuthorsAspect>(e => null, e => e?.CastEnumerableOfObject())
            .BindDataContext<IMainPublisher>(m => m.Identity.Authors, DualBindingMode.OneWay);
        authorGrid.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        authorGrid.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // The group toggle and edit buttons only run model commands and, unlike the inputs, have
        // no IsBusy binding here.
        var authorGroupButton = new ToggleButton(true);
        authorGroupButton.CommandBinding.BindDataContext<IMainPublisher>(m => m.ToggleAuthorGroupCommand, DualBindingMode.OneWay);
        authorGroupButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        var editAuthorsButton = new PushButton(true);
        editAuthorsButton.CommandBinding.BindDataContext<IMainPublisher>(m => m.EditAuthorsCommand, DualBindingMode.OneWay);
        editAuthorsButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

        var authLStack = new StackLayout()
        {
            Orientation = Orientation.Horizontal,
            VerticalContentAlignment = VerticalAlignment.Center,
            AlignLabels = true,
            Items = { authorLabel, authorTip }
        };
        // Holds the dropdown and the grid. Its Toggled flag, set by the delegate binding below,
        // chooses between them.
        var authCenter = new SimpleSwapPanel(authorDropDown, authorGrid);
        var authRStack = new StackLayout()
        {
            Orientation = Orientation.Horizontal,
            VerticalContentAlignment = VerticalAlignment.Center,
            Items = { authorGroupButton, SpacerPanel.NewH(), editAuthorsButton }
        };

        // A setter-only delegate binding: the null getter means it only receives values, which
        // fits the one way link to Authors.IsGroup made below.
        var authorGroupBinding = Binding.Delegate<ProjectIdentityBox, bool>(null, (c, group) =>
        {
            // When group is true, Toggled becomes true and both side stacks align Top; when it is
            // false, they align Center. The alignment always moves together with the swap state.
            var alignment = group ? VerticalAlignment.Top : VerticalAlignment.Center;
            authCenter.Toggled = group;
            authLStack.VerticalContentAlignment = alignment;
            authRStack.VerticalContentAlignment = alignment;
        });
        // Binds the delegate to the model's Authors.IsGroup through this panel's DataContext, so
        // each change of the flag reruns the switch above.
        this.BindDataContext(authorGroupBinding, Binding.Property<IMainPublisher, bool>(m => m.Identity.Authors.IsGroup), DualBindingMode.OneWay);

        var copyrightLabel = new ProjectFieldLabel(false, VerticalAlignment.Center);
        copyrightLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.CopyrightLabelText, DualBindingMode.OneWay);
        copyrightLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Copyright.IsModified, DualBindingMode.OneWay);
        copyrightLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var copyrightTip = new TipDot();
        copyrightTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        copyrightTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Copyright.Tip, DualBindingMode.OneWay);
        copyrightTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        copyrightTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var copyrightBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        copyrightBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Copyright.Value, DualBindingMode.TwoWay);
        copyrightBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Copyright.Status, DualBindingMode.OneWay);
        copyrightBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        copyrightBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        copyrightBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        var copyrightButton = new IconButton(Icons.Copyright);
        copyrightButton.TooltipBinding.BindDataContext<IMainPublisher>(m => m.CopyrightButtonTip, DualBindingMode.OneWay);
        copyrightButton.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        copyrightButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        copyrightButton.Click += (s, e) => ((IPublisherAspect)GetModel())?.Identity.Copyright.SetDefaultMessage();

        var licenseLabel = new ProjectFieldLabel(false, VerticalAlignment.Center);
        licenseLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.LicenseLabelText, DualBindingMode.OneWay);
        licenseLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.License.IsModified, DualBindingMode.OneWay);
        licenseLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var licenseTip = new TipDot();
        licenseTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        licenseTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.License.Tip, DualBindingMode.OneWay);
        licenseTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        licenseTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var licenseBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        licenseBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.License.Value, DualBindingMode.TwoWay);
        licenseBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.License.Status, DualBindingMode.OneWay);
        licenseBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        licenseBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        licenseBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        var tagsLabel = new ProjectFieldLabel(false, VerticalAlignment.Center);
        tagsLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.TagsLabelText, DualBindingMode.OneWay);
        tagsLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Tags.IsModified, DualBindingMode.OneWay);
        tagsLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var tagsTip = new TipDot();
        tagsTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        tagsTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Tags.Tip, DualBindingMode.OneWay);
        tagsTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        tagsTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var tagsBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        tagsBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Tags.Value, DualBindingMode.TwoWay);
        tagsBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Tags.Status, DualBindingMode.OneWay);
        tagsBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        tagsBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        tagsBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        var urlLabel = new ProjectFieldLabel(false, VerticalAlignment.Center);
        urlLabel.TextBinding.BindDataContext<IMainPublisher>(m => m.UrlLabelText, DualBindingMode.OneWay);
        urlLabel.IsModifiedBinding.BindDataContext<IMainPublisher>(m => m.Identity.Url.IsModified, DualBindingMode.OneWay);
        urlLabel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var urlTip = new TipDot();
        urlTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        urlTip.TipBinding.BindDataContext<IMainPublisher>(m => m.Identity.Url.Tip, DualBindingMode.OneWay);
        urlTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        urlTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var urlBox = new SafeTextBox() { Style = "dialogs.safeTextBox" };
        // Like the id box, this binds to ValueStr rather than Value, but two way, so the URL is
        // edited through its string form.
        urlBox.TextBinding.BindDataContext<IMainPublisher>(m => m.Identity.Url.ValueStr, DualBindingMode.TwoWay);
        urlBox.StatusBinding.BindDataContext<IMainPublisher>(m => m.Identity.Url.Status, DualBindingMode.OneWay);
        urlBox.EnabledBinding.Inverse().BindDataContext<IMainPublisher>(m => m.IsBusy, DualBindingMode.OneWay);
        urlBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
        urlBox.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        // Each visual row is its own nested TableLayout, so rows keep independent column widths.
        // The outer table stacks them top to bottom.
        var table = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows =
            {
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            // The empty scaling cell takes the free width and pushes the tip and
                            // image selector to the right edge.
                            Cells = { new TableCell() { ScaleWidth = true }, imageTip, imageSelector }
                        }
                    }
                },
                new TableLayout()
                {
                    Spacing = Size.Empty,
                    Rows =
                    {
                        new TableRow()
                        {
                            // With zero spacing, gaps come only from SpacerPanel cells. The order
                            // is label, tip, scaling id box, optional reset and paste, lock, then
                            // copy.
                            Cells =
                            {
                                guidLabel,
                                SpacerPanel.NewH(),
                                guidTip,
                                SpacerPanel.NewH(),
                                new TableCell() { ScaleWidth = true, Control = guidBox },
                                resetGuidSpacer,
                                resetGuidButton,
                                pasteGuidSpacer,
                                pasteGuidButton,
                                SpacerPanel.NewH(),
                                lockButton,
                                SpacerPanel.NewH(),
                                copyGuidButton
                            }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            // Only the text box cell scales, so label and tip keep their natural
                            // width and the box fills the rest. Later rows repeat this shape.
                            Cells = { nameLabel, nameTip, new TableCell() { ScaleWidth = true, Control = nameBox } }
                        }
                    }
                },
                new TableRow()
                {
                    ScaleHeight = true,
                    Cells =
                    {
                        new TableLayout()
                        {
                            // Wrapped in a TableRow with ScaleHeight, so the description is the
                            // one row that grows with the panel's height.
                            Style = "dialogs.tableLayout",
                            Rows =
                            {
                                new TableRow()
                                {
                                    Cells =
                                    {
                                        new StackLayout()
                                        {
                                            // Top alignment keeps the label and tip level with the
                                            // first line of the multi line description.
                                            Orientation = Orientation.Horizontal,
                                            VerticalContentAlignment = VerticalAlignment.Top,
                                            AlignLabels = true,
                                            Items = { descLabel, descTip }
                                        },
                                        new TableCell() { ScaleWidth = true, Control = descArea }
                                    }
                                }
                            }
                        }
                    }
                },
                new TableLayout()
                {
                    Spacing = Size.Empty,
                    Rows =
                    {
                        new TableRow()
                        {
                            // Zero spacing again, with explicit spacers. The dot labels separate
                            // the three number boxes, and the empty scaling cell pushes the
                            // package tip and version text to the right end.
                            Cells =
                            {
                                versionLabel,
                                SpacerPanel.NewH(),
                                versionTip,
                                SpacerPanel.NewH(),
                                majorBox,
                                SpacerPanel.NewH(),
                                new Label() { Text = "." },
                                SpacerPanel.NewH(),
                                minorBox,
                                SpacerPanel.NewH(),
                                new Label() { Text = "." },
                                SpacerPanel.NewH(),
                                patchBox,
                                SpacerPanel.NewH(),
                                betaCheck,
                                new TableCell() { ScaleWidth = true },
                                packageTip,
                                SpacerPanel.NewH(),
                                packageVersionLabel
                            }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            // The left stack, the scaling swap panel and the right stack are the
                            // three cells whose alignment and swap state the group binding
                            // changes.
                            Cells = { authLStack, new TableCell() { ScaleWidth = true, Control = authCenter }, authRStack }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            Cells = { copyrightLabel, copyrightTip, new TableCell() { ScaleWidth = true, Control = copyrightBox }, copyrightButton }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            Cells = { licenseLabel, licenseTip, new TableCell() { ScaleWidth = true, Control = licenseBox } }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            Cells = { tagsLabel, tagsTip, new TableCell() { ScaleWidth = true, Control = tagsBox } }
                        }
                    }
                },
                new TableLayout()
                {
                    Style = "dialogs.tableLayout",
                    Rows =
                    {
                        new TableRow()
                        {
                            Cells = { urlLabel, urlTip, new TableCell() { ScaleWidth = true, Control = urlBox } }
                        }
                    }
                }
            }
        };

        // Assigning Content last attaches the fully built table, which places the child controls
        // under this panel and its DataContext.
        Content = table;
    }
    /// <summary>
    /// Returns the DataContext as an IMainPublisher, or null when it is unset or of another type,
    /// so callers must allow for null.
    /// </summary>
    protected IMainPublisher GetModel()
    {
        return DataContext as IMainPublisher;
    }
}
