/*
 * Always a Reset notice; CollectionChanged tells whether the list's members or order changed, or
 * only file details.
 */
using System.Collections.Specialized;

namespace RhinoGreet.Models
{
	internal class GreetFilesChangedEventArgs : NotifyCollectionChangedEventArgs
	{
		public bool CollectionChanged { get; }

		public GreetFilesChangedEventArgs(bool collectionChanged) : base(NotifyCollectionChangedAction.Reset)
		{
			CollectionChanged = collectionChanged;
		}
	}
}
