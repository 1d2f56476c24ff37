using System;

namespace DocumentationPlatform
{
	/// <summary>
	/// Free-floating event argument class, not part of the documentation exception class
	/// hierarchy.
	/// </summary>
	public sealed class TermLoadedEventArgs : EventArgs
	{
		/// <param name="term">Main field, cannot be null.</param>
		public TermLoadedEventArgs(Term term) => Term = term ?? throw new ArgumentNullException(nameof(term));

		/// <summary>Mandatory field.</summary>
		public Term Term { get; }
	}
}
