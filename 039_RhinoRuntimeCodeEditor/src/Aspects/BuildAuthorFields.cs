/*
 * Holds the editable contact fields of one publisher and converts them to and from a
 * PublisherIdentity. Each setter trims its input, turns null into empty, and notifies only when
 * the trimmed text differs. Name and Email also rebuild Title. The constructor copies fields
 * straight from an identity without notifications, and TryCreateIdentity builds a fresh identity
 * from the current values. Equality compares those built identities, while hashing uses only the
 * email.
 */
using System;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public class BuildAuthorFields : Binder, IEquatable<BuildAuthorFields>
	{
		protected string m_email = string.Empty;

		protected string m_name = string.Empty;

		protected string m_company = string.Empty;

		protected string m_phone = string.Empty;

		protected string m_address = string.Empty;

		protected string m_country = string.Empty;

		protected string m_url = string.Empty;

		public string Title { get; protected set; } = string.Empty;

		public string Email
		{
			get
			{
				return m_email;
			}
			set
			{
				// Trimming happens before the comparison, so " a@b " stored as "a@b" and then set
				// again as "a@b  " raises nothing. The other setters work the same way.
				string text = value?.Trim() ?? string.Empty;
				if (m_email != text)
				{
					m_email = text;
					OnPropertyChanged("Email");
					ResetTitle();
				}
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_name != text)
				{
					m_name = text;
					OnPropertyChanged("Name");
					ResetTitle();
				}
			}
		}

		public string Company
		{
			get
			{
				return m_company;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_company != text)
				{
					m_company = text;
					OnPropertyChanged("Company");
				}
			}
		}

		public string Phone
		{
			get
			{
				return m_phone;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_phone != text)
				{
					m_phone = text;
					OnPropertyChanged("Phone");
				}
			}
		}

		public string Address
		{
			get
			{
				return m_address;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_address != text)
				{
					m_address = text;
					OnPropertyChanged("Address");
				}
			}
		}

		public string Country
		{
			get
			{
				return m_country;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_country != text)
				{
					m_country = text;
					OnPropertyChanged("Country");
				}
			}
		}

		public string Url
		{
			get
			{
				return m_url;
			}
			set
			{
				string text = value?.Trim() ?? string.Empty;
				if (m_url != text)
				{
					m_url = text;
					OnPropertyChanged("Url");
				}
			}
		}

		protected BuildAuthorFields(string title)
		{
			Title = title;
		}

		/// <summary>
		/// Writes the backing fields directly, so these values skip trimming and change
		/// notifications. A null Url is stored as an empty string.
		/// </summary>
		public BuildAuthorFields(PublisherIdentity publisher)
		{
			m_email = publisher.Email;
			m_name = publisher.Name;
			m_company = publisher.Company;
			m_phone = publisher.Phone;
			m_address = publisher.Address;
			m_country = publisher.Country;
			m_url = publisher.Url?.ToString() ?? string.Empty;
			ResetTitle();
		}

		/// <summary>
		/// Returns true on every call in this code. The Url text is converted through ToUri.
		/// </summary>
		public bool TryCreateIdentity(out PublisherIdentity publisher)
		{
			publisher = new PublisherIdentity(Email, Name, Company, Phone, Address, Country, Url.ToUri());
			return true;
		}

		protected void ResetTitle()
		{
			Title = BuildAuthor.GetTitle(Name, Email);
			OnPropertyChanged("Title");
		}

		public bool Equals(BuildAuthorFields other)
		{
			if (other == null)
			{
				return false;
			}
			if (TryCreateIdentity(out var publisher) && other.TryCreateIdentity(out var publisher2))
			{
				return publisher.Equals(publisher2);
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BuildAuthorFields);
		}

		/// <summary>
		/// Hashes only the email, case-insensitively, so rows that differ in other fields share a
		/// hash.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.InvariantCultureIgnoreCase.GetHashCode(m_email);
		}
	}
}
