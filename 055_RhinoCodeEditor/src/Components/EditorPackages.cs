/*
 * Builds a resizable dialog in which the user enters package specs, may opt into inserting
 * references, and adds the packages through the IEditorAddPackage model in DataContext. Controls
 * bind to model properties through the DataContext. Each DataContext change passes the model's tip
 * card and spec aspect to the child views. Loading starts the model's web connection watching, and
 * unloading drops the spec connections and ends the watching. Closing is refused while the model
 * is busy. Selector shortcuts typed in the dialog or in the spec box pick the model's current
 * environment.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class EditorPackages : EditorDialog
{
    protected readonly PackageSpecBox m_specBox;
    protected readonly Label m_examples;

    public EditorPackages( Window owner ) : base( owner )
    {
        m_examples = new Label { Style = "dialogs.leftTopLabel", TextColor = SystemColors.DisabledText, Visible = false };

        m_specBox = new PackageSpecBox();
        m_specBox.ShowTipDotsBinding.Bind( this, c => c.ShowTipDots );
        m_specBox.ThemeBinding.Bind( this, c => c.Theme );
        // The null-conditional call makes the click do nothing while no model is set.
        m_specBox.LibraryFileOpenClicked += ( s, e ) => GetModel()?.OpenLibraryFile( FindParent<Window>() );
        m_specBox.Escaped += ( s, e ) => Cancel();
        // Key presses in the spec box are also checked for environment shortcuts.
        m_specBox.KeyDown += ( s, e ) => HandleEnvironsShortcuts( e );
        m_specBox.Focus();

        var addPackagesButton = new Button { Style = "dialogs.button", Width = 200 };
        addPackagesButton.TextBinding.BindDataContext( ( IEditorAddPackage m ) => m.AddButtonText );
        addPackagesButton.BindDataContext( b => b.Enabled, ( IEditorAddPackage m ) => m.CanAdd );
        addPackagesButton.Click += OnAddPackagesClick;

        var tipDots = new TipDot();
        tipDots.CardBinding.BindDataContext( ( IEditorAddPackage m ) => m.TipCard );
        tipDots.TipBinding.BindDataContext( ( IEditorAddPackage m ) => m.Tip );
        // Together with the next binding, this shows the dots only when both ShowTipDots and
        // IsInsertingReferencesOptional are true. Each binding reacts to one source and reads the
        // other directly, so a change on either side re-evaluates both. Example: optional true and
        // ShowTipDots false gives hidden.
        tipDots.VisibleBinding.Convert<bool>( null, ( v ) => v && ShowTipDots ).BindDataContext( ( IEditorAddPackage m ) => m.IsInsertingReferencesOptional );
        tipDots.VisibleBinding.Convert<bool>( null, ( v ) => v && GetModel()?.IsInsertingReferencesOptional is true ).Bind( this, c => c.ShowTipDots );
        tipDots.ThemeBinding.Bind( this, c => c.Theme );

        var addOptionReferences = new CheckBox();
        addOptionReferences.BindDataContext( c => c.Enabled, ( IEditorAddPackage m ) => m.IsInsertingReferencesOptional );
        // Two-way, so ticking the box writes IsInsertingReferences back to the model.
        addOptionReferences.BindDataContext( c => c.Checked, ( IEditorAddPackage m ) => m.IsInsertingReferences, DualBindingMode.TwoWay );
        addOptionReferences.TextBinding.BindDataContext( ( IEditorAddPackage m ) => m.AddPackageOptionText );

        var optionGroup = new GroupBox
        {
            Content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    new StackLayout
                    {
                        Style = "dialogs.horizStackLayout",
                        Items =
                        {
                            addOptionReferences,
                            tipDots
                        }
                    }
                }
            }
        };
        // The whole option group is disabled while the model reports the input as invalid.
        optionGroup.BindDataContext( c => c.Enabled, ( IEditorAddPackage m ) => m.IsValid );

        var footer = new StackLayout
        {
            HorizontalContentAlignment = HorizontalAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Padding = new( 0, Ruler.Padding, 0, 0 ),
            Items =
            {
                null,
                addPackagesButton,
            }
        };

        var body = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows =
            {
                new TableRow( m_specBox ) { ScaleHeight = true },
                optionGroup,
                footer
            }
        };

        Content = new TableLayout
        {
            Rows =
            {
                // Main content
                new TableRow { ScaleHeight = true, Cells = {  body } },
                // Status bar
                new TableRow { ScaleHeight = false, Cells = { m_statusBar } }
            }
        };


        TitleBinding.BindDataContext( ( IEditorAddPackage m ) => m.Title );
        MessagesBinding.BindDataContext( ( IEditorAddPackage m ) => m.Messages );
        ShowTipDotsTipBinding.BindDataContext( ( IEditorAddPackage m ) => m.ShowTipDotsButtonTip );
        // Two-way, so the dialog's tip-dot toggle is written back to the model.
        ShowTipDotsBinding.BindDataContext( ( IEditorAddPackage m ) => m.ShowTipDots, DualBindingMode.TwoWay );

        // Pressing Enter triggers the add button.
        DefaultButton = addPackagesButton;
        MinimumSize = new Size( 550, 400 );
        Resizable = true;
    }

    public EditorPackages( Window owner, IEditorAddPackage model )
        : this( owner )
    {
        DataContext = model;
    }

    protected IEditorAddPackage GetModel() =>
        DataContext as IEditorAddPackage;

    protected override void OnDataContextChanged( EventArgs e )
    {
        base.OnDataContextChanged( e );

        // Any other DataContext, including null, clears both child contexts.
        if ( DataContext is IEditorAddPackage model )
        {
            m_tipCard.DataContext = model.TipCard;
            m_specBox.DataContext = model.PackageSpecAspect;
        }
        else
        {
            m_tipCard.DataContext = null;
            m_specBox.DataContext = null;
        }
    }


    #region Input support

    protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
    {
        // Keeps the dialog open while the model is busy.
        if ( GetModel()?.IsBusy is true )
            e.Cancel = true;
        else
            base.OnClosing( e );
    }

    protected override void OnKeyDown( KeyEventArgs e )
    {
        base.OnKeyDown( e );
        HandleEnvironsShortcuts( e );
    }

    protected override void OnLoad( EventArgs e )
    {
        base.OnLoad( e );
        GetModel()?.BeginWatchingWebConnection();
    }

    protected override void OnUnLoad( EventArgs e )
    {
        // GetModel() is re-read for each call, so each call is skipped on its own when no model is
        // set.
        GetModel()?.PackageSpecAspect.DropConnections();
        GetModel()?.EndWatchingWebConnection();
        base.OnUnLoad( e );
    }

    #endregion


    #region Events

    /// <summary>
    /// The selection index is captured before awaiting. If no candidate was selected (index below
    /// 0), the dialog submits after adding; otherwise it stays open for more. Because this is async
    /// void, exceptions are caught here; on failure focus returns to the spec box and the dialog
    /// stays open.
    /// </summary>
    protected virtual async void OnAddPackagesClick( object sender, EventArgs e )
    {
        var model = GetModel();
        if ( model is null )
            return;

        try
        {
            var index = model.PackageSpecAspect.Candidates.CurrentIndex;
            await model.AddPackages();
            if ( index < 0 )
                Submit();
        }
        catch
        {
            m_specBox.Focus();
        }
    }

    protected void HandleEnvironsShortcuts( KeyEventArgs e )
    {
        var model = GetModel();
        if ( model is null )
            return;

        // Only a recognized shortcut changes the environment; other keys leave CurrentIndex alone.
        if ( UI.Extensions.TryHandleSelectorShortcut( e, out var index ) )
            model.PackageSpecAspect.Environs.CurrentIndex = index;
    }

    #endregion
}
