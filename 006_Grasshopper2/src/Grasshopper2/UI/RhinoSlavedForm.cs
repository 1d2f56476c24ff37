/*
 * Provides a base for a floating Eto form that follows whichever Rhino document is active and is
 * owned by that document's main window. Document, application-closing and LooseWindow events
 * update the tracked document and window. The window setter moves location and state handlers onto
 * the new Rhino window. Every change then funnels into SyncOwnership, which decides whether the
 * form is owned and whether it may minimise. Closing sets a flag that stops further updates, and
 * Closed removes all global subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace Grasshopper2.UI;

/// <summary>
/// A floating window that attempts to follow the state of the active Rhino document.
/// </summary>
public abstract class RhinoSlavedForm : Form
{
    /// <summary>
    /// Once set, SyncOwnership and the document handler do nothing; it is never reset.
    /// </summary>
    private bool _closing;
    private Window? _rhinoWindow;

    protected RhinoSlavedForm()
    {
        // Prefers the window of the active document and falls back to Rhino's main window when
        // there is no document or it has no window.
        CurrentDocument = RhinoDoc.ActiveDoc;
        if (CurrentDocument != null)
            CurrentRhinoWindow = RhinoEtoApp.MainWindowForDocument(CurrentDocument);

        if (CurrentRhinoWindow == null)
            CurrentRhinoWindow = RhinoEtoApp.MainWindow;

        // Each of these global subscriptions has a matching removal in Unsubscribe, which runs on
        // Closed.
        RhinoDoc.NewDocument += NewDocumentHandler;
        RhinoDoc.EndOpenDocument += ActiveDocumentChangedHandler;
        RhinoDoc.ActiveDocumentChanged += ActiveDocumentChangedHandler;
        RhinoApp.Closing += RhinoClosingHandler;

        // Ownership is re-evaluated when this form moves, because the screen comparison in
        // SyncOwnership depends on its bounds.
        LocationChanged += (_, __) => SyncOwnership();
        LoadComplete += (_, __) => SyncOwnership();

        Settings.LooseWindow.Changed += LooseWindowChangedHandler;

        Closed += (_, __) => Unsubscribe();
    }

    private void Unsubscribe()
    {
        // _closing is set first so that clearing CurrentRhinoWindow, whose setter calls
        // SyncOwnership, leaves Owner untouched.
        _closing = true;
        CurrentDocument = null;
        CurrentRhinoWindow = null;

        RhinoDoc.NewDocument -= NewDocumentHandler;
        RhinoDoc.EndOpenDocument -= ActiveDocumentChangedHandler;
        RhinoDoc.ActiveDocumentChanged -= ActiveDocumentChangedHandler;
        RhinoApp.Closing -= RhinoClosingHandler;

        Settings.LooseWindow.Changed -= LooseWindowChangedHandler;
    }

    /// <summary>
    /// The handler is wrapped in a DelayedMethod with a 500 ms span and marshalled through
    /// Application.Instance.Invoke onto the UI thread; the _closing check still guards it if the
    /// form has closed meanwhile.
    /// </summary>
    private void NewDocumentHandler(object? sender, DocumentEventArgs e) => new DelayedMethod(() =>
        Application.Instance.Invoke(() =>
            ActiveDocumentChangedHandler(sender, e)), TimeSpan.FromMilliseconds(500), int.MaxValue, true);

    /// <summary>
    /// Clears the tracked document and window and lets the subclass react; event subscriptions
    /// remain until Closed runs Unsubscribe.
    /// </summary>
    private void RhinoClosingHandler(object? sender, EventArgs e)
    {
        _closing = true;

        CurrentDocument = null;
        CurrentRhinoWindow = null;

        HandleShutDown();
    }

    protected abstract void HandleShutDown();

    private void ActiveDocumentChangedHandler(object? sender, DocumentEventArgs e)
    {
        if (_closing)
            return;

        // Documents that are null or have no main window are ignored, so the previous pairing
        // stays in place.
        RhinoDoc? document = e.Document;
        if (document == null)
            return;

        Window? window = RhinoEtoApp.MainWindowForDocument(document);
        if (window == null)
            return;

        CurrentDocument = document;
        CurrentRhinoWindow = window;
    }

    protected RhinoDoc? CurrentDocument
    {
        get;
        private set;
    }

    [MaybeNull]
    protected Window CurrentRhinoWindow
    {
        get => _rhinoWindow;
        private set
        {
            // Setting the same window again neither rewires handlers nor resynchronises ownership.
            if (ReferenceEquals(value, _rhinoWindow))
                return;

            // Handlers are detached from the old window before attaching to the new one, so only
            // the current Rhino window drives SyncOwnership.
            if (_rhinoWindow != null)
            {
                _rhinoWindow.LocationChanged -= RhinoWindowLocationChangedHandler;
                _rhinoWindow.WindowStateChanged -= RhinoWindowStateChangedHandler;

                _rhinoWindow = null;
            }

            _rhinoWindow = value;
            if (_rhinoWindow != null)
            {
                _rhinoWindow.LocationChanged += RhinoWindowLocationChangedHandler;
                _rhinoWindow.WindowStateChanged += RhinoWindowStateChangedHandler;
            }

            SyncOwnership();
        }
    }

    private void RhinoWindowLocationChangedHandler(object? sender, EventArgs e) => SyncOwnership();

    private void RhinoWindowStateChangedHandler(object? sender, EventArgs e) => SyncOwnership();

    /// <summary>
    /// Sets Owner to the tracked Rhino window unless ownership is refused or the two windows sit on
    /// screens with different bounds, in which case the form becomes unowned.
    /// </summary>
    private void SyncOwnership()
    {
        if (_closing)
            return;

        Window? window = _rhinoWindow;

        if (window != null)
        {
            if (RefuseOwnership)
            {
                window = null;
            }
            else
            {
                Screen s0 = Screen.FromRectangle(window.Bounds);
                Screen s1 = Screen.FromRectangle(Bounds);
                if (s0.Bounds != s1.Bounds) // Avoid blinking when refusing association which can happen when hopping across monitors.
                    window = null;
            }
        }

        if (!ReferenceEquals(Owner, window))
        {
            // OnOwnerRemoved runs while Owner still holds the old window, and OnOwnerAssigned runs
            // after the new owner is set.
            if (window == null)
                OnOwnerRemoved();

            Owner = window;

            if (window != null)
                OnOwnerAssigned();
        }

        // Only an unowned form can be minimised.
        Minimizable = Owner == null;
    }

    /// <summary>
    /// Defaults to the LooseWindow setting; its Changed event triggers a resync through
    /// LooseWindowChangedHandler.
    /// </summary>
    internal virtual bool RefuseOwnership => Settings.LooseWindow;

    private void LooseWindowChangedHandler(object sender, EventArgs e) => SyncOwnership();

    protected virtual void OnOwnerRemoved()
    {
    }

    protected virtual void OnOwnerAssigned()
    {
    }
}
