/*
 * Event data that carries a file path and a growing list of image hot spots, into which null spots
 * are silently skipped.
 */
using System;
using System.Collections.Generic;
using DocumentationPlatform.Display;

namespace DocumentationPlatform
{
	public sealed class HotSpotsEventArgs : EventArgs
	{
		private readonly List<ImageHotSpot> _list;

		public HotSpotsEventArgs(string filePath)
		{
			FilePath = filePath;
			_list = new List<ImageHotSpot>();
		}

		public string FilePath { get; }
		
		/// <summary>
		/// Each read copies the list, so changing the array leaves the stored spots untouched.
		/// </summary>
		public ImageHotSpot[] HotSpots => _list.ToArray();
		public int HotSpotCount => _list.Count;
		
		public void AddHotSpot(ImageHotSpot spot)
		{
			if (spot != null)
				_list.Add(spot);
		}
	}
}
