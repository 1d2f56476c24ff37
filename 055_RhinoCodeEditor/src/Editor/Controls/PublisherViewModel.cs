/*
 * View model for one publisher entry. Every settable property raises PropertyChanged with its own
 * name, which is how PublisherListBox's collection notices edits. ValidationResult is set from
 * outside by the identity editor and gates identity creation: while it is a failure,
 * TryCreateIdentity returns false with null and CreateIdentity throws. Identity holds the
 * PublisherIdentity the model was built from, or PublisherIdentity.Empty for a new entry.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class PublisherViewModel : INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// Starts as Ok, so a new entry counts as valid until an editor stores a failure.
    /// </summary>
    private Result _result = Result.Ok;
    private string _email = string.Empty;
    private string _name = string.Empty;
    private string _company = string.Empty;
    private string _phone = string.Empty;
    private string _address = string.Empty;
    private string _country = string.Empty;
    private Uri _url = StorageExtensions.EmptyUri;

    #endregion

    #region Properties

    public Result ValidationResult
    {
        get => _result;
        set
        {
            _result = value;
            OnPropertyChanged();
        }
    }

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            OnPropertyChanged();
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged();
        }
    }

    public string Company
    {
        get => _company;
        set
        {
            _company = value;
            OnPropertyChanged();
        }
    }

    public string Phone
    {
        get => _phone;
        set
        {
            _phone = value;
            OnPropertyChanged();
        }
    }

    public string Address
    {
        get => _address;
        set
        {
            _address = value;
            OnPropertyChanged();
        }
    }

    public string Country
    {
        get => _country;
        set
        {
            _country = value;
            OnPropertyChanged();
        }
    }

    public Uri Url
    {
        get => _url;
        set
        {
            _url = value;
            OnPropertyChanged();
        }
    }

    public PublisherIdentity Identity { get; } = PublisherIdentity.Empty;

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
        PropertyChanged?.Invoke(this, new(memberName));
    }

    #endregion

    #region Constructor

    /// <summary>
    /// The placeholder email and name are written straight to the fields, so no PropertyChanged is
    /// raised during construction.
    /// </summary>
    public PublisherViewModel()
    {
        _email = "author@company.com";
        _name = "Author";
    }

    public PublisherViewModel(PublisherIdentity publisher)
    {
        _email = publisher.Email;
        _name = publisher.Name;
        _company = publisher.Company;
        _phone = publisher.Phone;
        _address = publisher.Address;
        _country = publisher.Country;
        _url = publisher.Url;

        // Only this constructor sets Identity, which is the value PublisherListBox compares
        // against when selecting an entry.
        Identity = publisher;
    }

    #endregion

    public bool TryCreateIdentity(out PublisherIdentity publisher)
    {
        // Reports failure through the return value instead of throwing, leaving publisher null.
        if (ValidationResult.Failure)
        {
            publisher = null;
            return false;
        }

        publisher = CreateIdentity();
        return true;
    }

    public PublisherIdentity CreateIdentity()
    {
        if (ValidationResult.Failure)
        {
            throw new Exception("Can not create publisher identity from invalid data");
        }

        // Builds a new identity from the current field values, not from the stored Identity.
        return new(Email, Name, Company, Phone, Address, Country, Url);
    }
}
