using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;
using Rhino.Geometry;
using MouseEventArgs = Eto.Forms.MouseEventArgs;

namespace RhinoWindows.ViewModels
{
  /// <summary>
  /// Base class for any ViewModel class, providing support for property change notifications.
  /// </summary>
  public abstract class NotificationObject : INotifyPropertyChanged
  {
    /// <summary>
    /// Raised when a property on this object has a new value.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The property that has a new value.</param>
    protected virtual void RaisePropertyChanged(string propertyName)
    {
      // The handler is copied to a local so that a subscriber removed on another thread between
      // the check and the call does not cause a null call.
      var handler = this.PropertyChanged;
      if (handler != null)
      {
        var e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <typeparam name="T">The type of the property that has a new value</typeparam>
    /// <param name="propertyExpression">A Lambda expression representing the property that has a new value.</param>
    protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
    {
      var propertyName = ExtractPropertyName(propertyExpression);
      RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Gets the name of the instance property accessed by the expression.
    /// </summary>
    public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
    {
      if (propertyExpression == null)
      {
        throw new ArgumentNullException("propertyExpression");
      }
      MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
      if (memberExpression == null)
      {
        throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
      }
      PropertyInfo propertyInfo = memberExpression.Member as PropertyInfo;
      if (propertyInfo == null)
      {
        throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
      }
      // Passing true also finds a non-public getter. A property with only a setter has no getter,
      // so getMethod is null and IsStatic throws NullReferenceException.
      MethodInfo getMethod = propertyInfo.GetGetMethod(true);
      if (getMethod.IsStatic)
      {
        throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
      }
      return memberExpression.Member.Name;
    }

    /// <summary>
    /// Checks if a property already matches a desired value. Sets the property and
    /// notifies listeners only when necessary.
    /// </summary>
    /// <typeparam name="T">Type of the property.</typeparam>
    /// <param name="value">Desired value for the property.</param>
    /// <param name="member">Reference to the field backing the property.</param>
    /// <param name="propertyName">Name of the property used to notify listeners. This
    /// value is optional and can be provided automatically when invoked from compilers that
    /// support CallerMemberName.</param>
    protected bool SetProperty<T>(T value, ref T member, [CallerMemberName] string propertyName = null)
    {
      // object.Equals is used, so null equals null, value types are boxed, and reference types use
      // their own Equals override.
      if (Equals(member, value))
      {
        return false;
      }
      member = value;
      RaisePropertyChanged(propertyName);
      return true;
    }

    /// <summary>
    /// If the property is different to what is already passed, then we raise property changed on the property.
    /// </summary>
    /// <returns>Whether the property is actually different and needed updating or not</returns>
    protected bool SetPropertyX(double value, ref Point3d member, [CallerMemberName] string propertyName = null)
    {
      // NaN is rejected but still triggers a deferred change notification, so a bound control
      // reverts to the stored value. A NaN could never be skipped by the equality test anyway,
      // because NaN never equals itself.
      if (double.IsNaN(value))
      {
        RaiseInvalidPropertyValue(propertyName);
        return false;
      }
      // Exact comparison is used, so even a tiny difference such as 1.0 versus 1.0000001 counts as
      // a change.
      if (value == member.X) return false;
      member.X = value;
      RaisePropertyChanged(propertyName);
      return true;
    }

    /// <summary>
    /// If the property is different to what is already passed, then we raise property changed on the property.
    /// </summary>
    /// <returns>Whether the property is actually different and needed updating or not</returns>
    protected bool SetPropertyY(double value, ref Point3d member, [CallerMemberName] string propertyName = null)
    {
      if (double.IsNaN(value))
      {
        RaiseInvalidPropertyValue(propertyName);
        return false;
      }
      if (value == member.Y) return false;
      member.Y = value;
      RaisePropertyChanged(propertyName);
      return true;
    }

    /// <summary>
    /// If the property is different to what is already passed, then we raise property changed on the property.
    /// </summary>
    /// <returns>Whether the property is actually different and needed updating or not</returns>
    protected bool SetPropertyZ(double value, ref Point3d member, [CallerMemberName] string propertyName = null)
    {
      if (double.IsNaN(value))
      {
        RaiseInvalidPropertyValue(propertyName);
        return false;
      }
      if (value == member.Z) return false;
      member.Z = value;
      RaisePropertyChanged(propertyName);
      return true;
    }

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <typeparam name="T">The type of the property that has a new value</typeparam>
    /// <param name="propertyExpression">A Lambda expression representing the property that has a new value.</param>
    protected void RaiseInvalidPropertyValue<T>(Expression<Func<T>> propertyExpression)
    {
      var propertyName = ExtractPropertyName(propertyExpression);
      RaiseInvalidPropertyValue(propertyName);
    }

    void RaiseInvalidPropertyValue(string propertyName)
    {
      // workaround for Eto not updating UI after a mouse leave event
      // see https://github.com/picoe/Eto/issues/1720
      Eto.Forms.Application.Instance.AsyncInvoke(() =>
      {
        // The notification is posted asynchronously through Eto, so it runs after the current UI
        // event completes rather than inside it.
        this.RaisePropertyChanged(propertyName);
      });
    }
  }
}
