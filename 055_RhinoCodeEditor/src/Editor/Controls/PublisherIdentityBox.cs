/*
 * Groups the publisher's email, name, company, phone, address, country and website fields and
 * keeps them in step with a PublisherViewModel. Setting Publisher copies the model into the
 * fields. Each field's edit handler copies that one value back, stores the combined Result on the
 * model and raises Edited. Only the email and website fields take part in the combined Result,
 * because the other fields accept any text. Restyling cascades to every child field.
 */
using System.Net.Mail;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class PublisherIdentityBox : BaseTableLayout, IValidatedContext, IStyledControl
{
    #region Fields

    private readonly PublisherEmailBox _email;
    private readonly PublisherTextBox _name;
    private readonly PublisherTextBox _company;
    private readonly PublisherTextBox _phone;
    private readonly PublisherTextBox _address;
    private readonly PublisherTextBox _country;
    private readonly PublisherWebsiteBox _website;

    private PublisherViewModel _vm;

    #endregion

    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();

        ((IStyledControl)_email).UpdateStyle(rce);
        ((IStyledControl)_name).UpdateStyle(rce);
        ((IStyledControl)_company).UpdateStyle(rce);
        ((IStyledControl)_phone).UpdateStyle(rce);
        ((IStyledControl)_address).UpdateStyle(rce);
        ((IStyledControl)_country).UpdateStyle(rce);
        ((IStyledControl)_website).UpdateStyle(rce);
    }

    #endregion

    public PublisherViewModel Publisher
    {
        get => _vm;
        set
        {
            // A null assignment is ignored, so the previous model and field texts stay in place.
            if (value == null)
            {
                return;
            }

            _vm = value;

            _email.Text = _vm.Email;
            _name.Text = _vm.Name;
            _company.Text = _vm.Company;
            _phone.Text = _vm.Phone;
            _address.Text = _vm.Address;
            _country.Text = _vm.Country;
            _website.Url = _vm.Url;
        }
    }

    public Result Result
    {
        get
        {
            // Example: an invalid email with a valid website fails with the email message. If both
            // fail, the website check runs second and its message wins.
            var allValid = _email.Result.Success && _website.Result.Success;
            var msg = String.Empty;

            if (_email.Result.Failure)
            {
                msg = _email.Result.Message;
            }

            if (_website.Result.Failure)
            {
                msg = _website.Result.Message;
            }

            return allValid ? Result.Ok : Result.Fail(msg);
        }
    }

    public event ValidatedContextHandler Edited;

    /// <summary>
    /// These handlers dereference _vm, so Publisher must be set before any edit. ValidationResult
    /// takes the combined Result whichever field is edited.
    /// </summary>
    private void OnEmailEdited(IValidatedContext field)
    {
        _vm.Email = _email.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnNameEdited(IValidatedContext field)
    {
        _vm.Name = _name.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnCompanyEdited(IValidatedContext field)
    {
        _vm.Company = _company.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnPhoneEdited(IValidatedContext field)
    {
        _vm.Phone = _phone.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnAddressEdited(IValidatedContext field)
    {
        _vm.Address = _address.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnCountryEdited(IValidatedContext field)
    {
        _vm.Country = _country.Text;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }

    private void OnWebsiteEdited(IValidatedContext field)
    {
        // The website value is read from Url rather than Text, matching how the Publisher setter
        // fills it.
        _vm.Url = _website.Url;
        _vm.ValidationResult = Result;

        Edited?.Invoke(this);
    }
}
