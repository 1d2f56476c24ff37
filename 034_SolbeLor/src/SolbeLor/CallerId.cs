/*
 * Identifies the calling user by a GUID kept under the current user's registry key, an optional
 * email read from the same key, the login name and a domain-qualified machine name. ForCurrentUser
 * builds an empty instance and then runs Initialize to fill it. HashKey joins all four values in
 * lowercase, and Clone copies them into a new instance.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace SolbeLor
{
  [Serializable]
  public class CallerId : ICloneable
  {
    public static CallerId ForCurrentUser()
    {
      CallerId id = new CallerId();
      id.Initialize();
      return id;
    }

    void Initialize()
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TelteRa\"))
      {
        // If no key could be opened or created, every property keeps its default of Guid.Empty or
        // null.
        if (key == null)
          return;

        // Read the uid value in the registry.  If it's missing, create a new one.
        string UID = key.GetValue("uid") as string;
        if (!string.IsNullOrWhiteSpace(UID))
        {
          Guid tmpUID;
          if (Guid.TryParse(UID, out tmpUID))
            UserId = tmpUID;
        }

        // Still empty when the stored value is missing, blank or not a GUID; the new GUID is
        // written back so later runs reuse the same id.
        if (UserId == Guid.Empty)
        {
          UserId = Guid.NewGuid();
          key.SetValue("uid", UserId.ToString());
        }

        UserEmail = key.GetValue("email") as string;

        UserName = Environment.UserName;
        var domainName = Environment.UserDomainName;
        if (!String.IsNullOrWhiteSpace(domainName))
        {
          // For domain CORP and machine PC01 this gives CORP\PC01.
          ComputerName = domainName + @"\" + Environment.MachineName;
        }
        else
        {
          ComputerName = Environment.MachineName;
        }
      }
    }

    public Guid UserId { get; set; }
    public string UserEmail { get; set; }
    public string UserName { get; set; }
    public string ComputerName { get; set; }

    public string HashKey
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(UserId.ToString());
        sb.Append(UserEmail);
        sb.Append(UserName);
        sb.Append(ComputerName);

        return sb.ToString().ToLowerInvariant();
      }
    }

    public object Clone()
    {
      return new CallerId
      {
        ComputerName = ComputerName,
        UserId = UserId,
        UserEmail = UserEmail,
        UserName = UserName
      };
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("UserID: ").Append(UserId).Append(", ");
      if (!string.IsNullOrEmpty(UserEmail))
        sb.Append("UserEmail: ").Append(UserEmail).Append(", ");
      return sb.ToString();
    }
  }
}
