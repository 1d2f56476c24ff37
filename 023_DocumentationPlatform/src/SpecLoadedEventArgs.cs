/*
 * Event data that wraps one loaded Spec, and rejects a null spec at construction.
 */
using System;

namespace DocumentationPlatform
{
	public sealed class SpecLoadedEventArgs : EventArgs
	{
		public SpecLoadedEventArgs(Spec spec)
		{
			Spec = spec ?? throw new ArgumentNullException(nameof(spec));
		}

		public Spec Spec { get; }
	}
}
