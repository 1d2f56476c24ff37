/*
 * Holds the numbers a finished run produced, which AnimationManifest.Record copies into the
 * manifest. The short constructor gives zero counts, zero duration and an empty failed list, while
 * the full constructor takes all of them. ToString leaves out the failed count when no frame
 * failed.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Animation
{
	/// <summary>
	/// What a completed animation amounted to, in numbers.
	/// </summary>
	public sealed class AnimationReport
	{
		#region Constructor

		/// <summary>
		/// Counts and duration stay at zero, so a manifest recording this report shows nothing
		/// written or skipped.
		/// </summary>
		internal AnimationReport(AnimationOutcome outcome, string message)
		{
			Outcome = outcome;
			Message = message ?? String.Empty;
			FailedFrames = Array.Empty<int>();
		}

		internal AnimationReport(AnimationOutcome outcome, string message, int written, int skipped, List<int> failed, TimeSpan duration)
		{
			Outcome = outcome;
			Message = message ?? String.Empty;
			FramesWritten = written;
			FramesSkipped = skipped;
			// ToArray copies the list, so later changes to the caller's list do not reach the
			// report.
			FailedFrames = failed == null ? Array.Empty<int>() : failed.ToArray();
			Duration = duration;
		}

		#endregion

		#region Properties

		public AnimationOutcome Outcome { get; }

		public string Message { get; }

		public int FramesWritten { get; }

		public int FramesSkipped { get; }

		/// <summary>
		/// The frames which could not be written. Never null.
		/// </summary>
		public int[] FailedFrames { get; }

		public TimeSpan Duration { get; }

		#endregion

		public override string ToString()
		{
			if (FailedFrames.Length == 0)
				return $"{Outcome}: {FramesWritten} written, {FramesSkipped} skipped, {Duration:hh\\:mm\\:ss}.";

			return $"{Outcome}: {FramesWritten} written, {FramesSkipped} skipped, {FailedFrames.Length} failed, {Duration:hh\\:mm\\:ss}.";
		}
	}
}
