/*
 * Shows the publishers as an editable list with add and remove buttons, backed by an observable
 * collection of PublisherViewModels. The selection drives SelectedPublisher and a property-change
 * notification. GetIdentity turns the selection into a PublisherIdentity, SetFromIdentity selects
 * the entry whose identity matches, and Save replaces the global registry with the valid entries.
 * Edits to an item surface as collection resets so the list redraws.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Eto.Forms;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Models;

using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class PublisherListBox : HeaderedPanel, IStyledControl, INotifyPropertyChanged
{
    #region Fields

    private readonly PublishersCollection _publishers;

    private readonly IconButton _addItemCmd;
    private readonly IconButton _removeItemCmd;

    public PublisherViewModel SelectedPublisher
    {
        get
        {
            // With nothing selected, a fresh default model is returned rather than null, so
            // callers can read its fields without a check.
            if (_publishersList.SelectedIndex >= 0)
            {
                return _publishers.ElementAt(_publishersList.SelectedIndex);
            }
            else
            {
                return new PublisherViewModel();
            }
        }
    }

    private readonly ListBox _publishersList;

    #endregion

    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        UpdateTheme();
        _addItemCmd.UpdateStyle(rce);
        _removeItemCmd.UpdateStyle(rce);
    }

    #endregion

    public void Save()
    {
        // Entries whose ValidationResult is a failure produce null and are dropped by OfType, so
        // the registry is built only from valid publishers; with none valid it gets an empty
        // sequence.
        RCE.Publishers = new PublishersRegistry(_publishers
            .Select(p => p.TryCreateIdentity(out var identity) ? identity : null)
            .OfType<PublisherIdentity>());
    }

    public PublisherIdentity GetIdentity()
    {
        var publisher = SelectedPublisher;

        // An invalid selection falls back to PublisherIdentity.Empty. With no selection, the
        // default model is valid, so an identity is built from its placeholder values.
        if (publisher != null && publisher.TryCreateIdentity(out var identity))
        {
            return identity;
        }

        return PublisherIdentity.Empty;
    }

    public void SetFromIdentity(PublisherIdentity publisher)
    {
        int selectedIdx = -1;
        int index = 0;

        // The scan doesn't stop at a match, so if several entries share the identity the last one
        // is selected; with no match the current selection is kept.
        foreach (var v in _publishers)
        {
            if (v.Identity == publisher)
            {
                selectedIdx = index;
            }
            index++;
        }

        if (selectedIdx >= 0)
        {
            _publishersList.SelectedIndex = selectedIdx;
        }
    }

    private void OnAddItem(object sender, EventArgs e)
    {
        _publishers.Add(new PublisherViewModel());
    }

    private void OnRemoveItem(object sender, EventArgs e)
    {
        // Nothing is removed when no row is selected.
        if (_publishersList.SelectedIndex >= 0)
        {
            _publishers.RemoveAt(_publishersList.SelectedIndex);
        }
    }

    private void OnSelectedPublisherChanged(object s, EventArgs e)
    {
        OnPropertyChanged(nameof(SelectedPublisher));
    }

    private sealed class PublishersCollection : ObservableCollection<PublisherViewModel>
    {
        protected override void InsertItem(int index, PublisherViewModel item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            // Unsubscribing before removal keeps a removed model's later edits from resetting this
            // collection.
            this[index].PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Reset makes bound views reload every item, so a field edit on one publisher
            // updates its row in the list.
            OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
    }
}
