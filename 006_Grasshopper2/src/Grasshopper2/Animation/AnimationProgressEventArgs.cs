using System;

namespace Grasshopper2.Animation
{
	/// <summary>
	/// What an animation reports at the end of each frame.
	/// </summary>
	public sealed class AnimationProgressEventArgs : EventArgs
	{
		#region Constructor

		internal AnimationProgressEventArgs(
			Animation animation,
			int frame,
			int frameCount,
			bool skipped,
			TimeSpan elapsed,
			TimeSpan remaining,
			string message,
			string[] values,
			string[] files)
		{
			Animation = animation;
			Frame = frame;
			FrameCount = frameCount;
			Skipped = skipped;
			Elapsed = elapsed;
			Remaining = remaining;
			Message = message ?? String.Empty;
			Values = values ?? Array.Empty<string>();
			Files = files ?? Array.Empty<string>();
		}

		#endregion

		#region Properties

		public Animation Animation { get; }

		/// <summary>
		/// The zero-based index of the frame which has just completed.
		/// </summary>
		public int Frame { get; }

		public int FrameCount { get; }

		/// <summary>
		/// Whether this frame was already on disk and has only been visited, rather than
		/// rendered.
		/// </summary>
		public bool Skipped { get; }

		/// <summary>
		/// Time since the run began.
		/// </summary>
		public TimeSpan Elapsed { get; }

		/// <summary>
		/// An estimate of the time left.
		/// </summary>
		public TimeSpan Remaining { get; }

		/// <summary>
		/// A message describing this frame, never null.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// The values which belong to this frame, as text. Never null.
		/// </summary>
		public string[] Values { get; }

		/// <summary>
		/// The files which belong to this frame. Never null.
		/// </summary>
		public string[] Files { get; }

		/// <summary>
		/// Frames out of total, as a fraction between zero and one.
		/// </summary>
		public double Progress
		{
			get
			{
				if (FrameCount <= 0)
					return 0.0;

				// Frame is zero-based, so the last of 100 frames (index 99) reports 1.0. A frame
				// count of zero or less gives zero instead of dividing by it.
				return (double)(Frame + 1) / FrameCount;
			}
		}

		#endregion
	}
}
