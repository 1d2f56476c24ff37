using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Grasshopper2.Animation
{
	/// <summary>
	/// The record an animation leaves behind in its output folder.
	///
	/// It lands beside the frames as a plain text file, named with a leading underscore
	/// so it sorts to the top, where somebody who opens the folder will find it ahead
	/// of several hundred image files.
	///
	/// It serves two readers. A person gets a sentence saying what the folder holds,
	/// what was planned, what was recorded, and what, if anything, went wrong. A machine
	/// gets the animation's id and fingerprint, which tell whether the folder was made
	/// by the same animation.
	/// </summary>
	public sealed class AnimationManifest
	{
		#region Static Members

		/// <summary>
		/// What the file is called, underscore first, so that it leads the files when
		/// they are sorted by name.
		/// </summary>
		public const string FileName = "_animation.txt";

		/// <summary>
		/// How moments are written into the file.
		///
		/// Fixed rather than culture dependent, because the file has to say the same
		/// thing whatever has been set on the machine it was written on, and has to be
		/// readable again on a machine that has been set the other way.
		/// </summary>
		private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// The column at which each value starts.
		///
		/// Keys and values are separated by padding so that the values line up, and a
		/// fixed column is what lines them up.
		/// </summary>
		private const int ValueColumn = 16;

		#endregion

		#region Constructor

		/// <summary>
		/// Build a manifest from data which is already in hand.
		///
		/// Private, and only reachable through <see cref="Read"/> and
		/// <see cref="Create"/>.
		/// </summary>
		private AnimationManifest(string id, string fingerprint, string name, int frameCount, bool cyclic, DateTime started)
		{
			// Null becomes empty here so that Compose, Matches and Pair never meet a null, whether
			// the value came from an animation or from a key missing in a file that was read back.
			Id = id ?? String.Empty;
			Fingerprint = fingerprint ?? String.Empty;
			Name = name ?? String.Empty;
			FrameCount = frameCount;
			Cyclic = cyclic;
			Started = started;
		}

		/// <summary>
		/// Capture the plan an animation has just been given.
		///
		/// Nothing has rendered yet at this point, so the frame count is what was asked
		/// for and the completion fields are empty. <see cref="Record"/> fills those in
		/// once there is something true to say.
		/// </summary>
		public static AnimationManifest Create(Animation animation)
		{
			if (animation == null)
				throw new ArgumentNullException(nameof(animation));

			return new AnimationManifest(
				id: animation.Id.ToString("N"),
				fingerprint: animation.Fingerprint(),
				name: animation.Name,
				frameCount: animation.FrameCount,
				cyclic: animation.Cyclic,
				started: DateTime.Now);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The animation's identity, as it stood when the file was written.
		///
		/// Whether a folder belongs to an animation is decided by the fingerprint, not
		/// by the id.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// What the animation was, in the form <see cref="Matches"/> compares.
		/// </summary>
		public string Fingerprint { get; }

		/// <summary>
		/// The animation's name when the file was written.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// How many frames the folder was planned to hold.
		/// </summary>
		public int FrameCount { get; }

		/// <summary>
		/// Whether the animation plays as a loop.
		/// </summary>
		public bool Cyclic { get; }

		/// <summary>
		/// When the run began.
		/// </summary>
		public DateTime Started { get; }

		/// <summary>
		/// When the run ended, or null while it has not.
		/// </summary>
		public DateTime? Completed { get; private set; }

		/// <summary>
		/// How long the run took.
		/// </summary>
		public TimeSpan Duration { get; private set; }

		/// <summary>
		/// Frames which completed on this run.
		/// </summary>
		public int Written { get; private set; }

		/// <summary>
		/// Frames which were already on disk and not needed again.
		/// </summary>
		public int Skipped { get; private set; }

		/// <summary>
		/// Frames which did not get onto disk.
		/// </summary>
		public int Failed { get; private set; }

		/// <summary>
		/// Whether every frame is accounted for.
		/// </summary>
		public bool IsComplete
		{
			// A run which ended with failures is not complete, and neither is one that never
			// recorded an end. Skipped frames count as accounted for.
			get { return Completed.HasValue && Failed == 0; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Record how a run ended.
		///
		/// Called once the run has finished, whatever way it finished, so that an
		/// abandoned folder records what it did without having to be guessed at by
		/// counting files.
		/// </summary>
		public void Record(AnimationReport report)
		{
			if (report == null)
				return;

			// The end is stamped here rather than taken from the report, so a report built without
			// counts still marks the run as ended, with zero written and a zero duration.
			Completed = DateTime.Now;
			Duration = report.Duration;
			Written = report.FramesWritten;
			Skipped = report.FramesSkipped;
			// Only the number of failures is kept, not which frames they were, so the file cannot
			// say which frames to render again.
			Failed = report.FailedFrames.Length;
		}

		/// <summary>
		/// Whether this folder was made by the animation now in hand, judged by the
		/// fingerprint rather than by the id.
		/// </summary>
		public bool Matches(Animation animation)
		{
			if (animation == null)
				return false;

			// Ordinal, because a fingerprint is a machine value and must match exactly, without
			// any culture rules for case or equivalence.
			return String.Equals(Fingerprint, animation.Fingerprint(), StringComparison.Ordinal);
		}

		/// <summary>
		/// Write the file into a folder, overwriting the previous one if there is one.
		///
		/// Returns false rather than throwing. The reason is logged so that it is still
		/// possible to find out why.
		/// </summary>
		public bool Write(string folder, string template = null)
		{
			if (String.IsNullOrWhiteSpace(folder))
				return false;

			try
			{
				// Creates the folder if needed, so the file can be written before any frame has
				// been.
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, FileName), Compose(template));
				return true;
			}
			catch (Exception error)
			{
				Diagnostics.Logger.Add(error, "AnimationManifest.Write()");
				return false;
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// Lay the file out.
		///
		/// Plain text, with keys padded with spaces to a common column so that the
		/// values line up, and so that <see cref="Parse"/> can split them again at the
		/// first run of two spaces.
		/// </summary>
		private string Compose(string template)
		{
			StringBuilder text = new StringBuilder();

			// The same fallback name goes into the title and into the Animation line, so a file
			// read back from an unnamed animation carries this text as its name.
			string name = String.IsNullOrWhiteSpace(Name) ? "Grasshopper Animation" : Name;

			/* A title first, underlined. */
			text.AppendLine(name);
			// The underline is as long as the title, for example seven '=' under "Frames1". The
			// title line has no double space unless the name has one, so Parse usually skips it.
			text.AppendLine(new string('=', name.Length));
			text.AppendLine();

			/* The headline says first whether the animation finished, so the answer
			 * is not a key in a table which somebody has to go and look for.
			 */
			if (Completed.HasValue)
			{
				if (Failed == 0)
					text.AppendLine(String.Format("Finished on {0}. All {1} frames are here.", Completed.Value.ToString(TimeFormat, CultureInfo.InvariantCulture), FrameCount));
				else
					text.AppendLine("Finished on " + Completed.Value.ToString(TimeFormat, CultureInfo.InvariantCulture) + ", but " + Describe(Failed, "frame") + " could not be written.");
			}
			else
				text.AppendLine("This animation has not finished. Run it again to carry on where it left off.");

			text.AppendLine();
			// Every key must stay shorter than ValueColumn, or it leaves no two-space gap and
			// Parse cannot split the line. "Fingerprint" is 11 characters and gets 5 spaces.
			Pair(text, "Animation", name);
			Pair(text, "Frames", FrameCount.ToString(CultureInfo.InvariantCulture));
			Pair(text, "Playback", Cyclic ? "loop" : "one shot");

			if (!String.IsNullOrWhiteSpace(template))
				Pair(text, "Files", template);

			text.AppendLine();
			Pair(text, "Started", Started.ToString(TimeFormat, CultureInfo.InvariantCulture));

			if (Completed.HasValue)
			{
				Pair(text, "Completed", Completed.Value.ToString(TimeFormat, CultureInfo.InvariantCulture));
				Pair(text, "Duration", Format(Duration));
				Pair(text, "Written", Describe(Written, "frame"));

				if (Skipped > 0)
					Pair(text, "Skipped", Describe(Skipped, "frame") + ", already on disk");

				// "none" has no leading digit, so Number reads it back as zero, the same count
				// that was written.
				Pair(text, "Failed", Failed == 0 ? "none" : Describe(Failed, "frame"));
			}

			text.AppendLine();
			Pair(text, "Id", Id);
			Pair(text, "Fingerprint", Fingerprint);
			text.AppendLine();

			text.AppendLine("Grasshopper reads this file to carry on where an interrupted animation left");
			text.AppendLine("off, and to keep a different animation from mixing its frames in with these.");
			text.AppendLine();
			text.AppendLine("Deleting it is safe. The next run simply renders every frame again.");

			return text.ToString();
		}

		/// <summary>
		/// One key and one value, padded out to a common column.
		/// </summary>
		private static void Pair(StringBuilder text, string key, string value)
		{
			text.Append(key.PadRight(ValueColumn));
			// A value that starts with spaces or contains a double space is still read back whole,
			// because Parse splits at the first gap and trims.
			text.AppendLine(value ?? String.Empty);
		}

		/// <summary>
		/// A count as a phrase which reads the same whether it is one or a thousand.
		/// </summary>
		private static string Describe(int count, string noun)
		{
			if (count == 1)
				return "1 " + noun;

			// Zero takes the plural, as in "0 frames".
			return count.ToString(CultureInfo.InvariantCulture) + " " + noun + "s";
		}

		/// <summary>
		/// How long a run took, in the largest units it split into.
		///
		/// Fixed rather than using the local elapsed-time string, because the file is
		/// meant to be readable as it stands on another machine.
		/// </summary>
		private static string Format(TimeSpan span)
		{
			if (span.TotalMinutes < 1d)
				return String.Format("{0}s", span.Seconds);

			if (span.TotalHours < 1d)
				return String.Format("{0}m {1}s", span.Minutes, span.Seconds);

			// Hours come from TotalHours, so a run of a day and a half reads as "36h 0m 0s" rather
			// than wrapping at 24.
			return String.Format("{0}h {1}m {2}s", (int)span.TotalHours, span.Minutes, span.Seconds);
		}

		#endregion

		#region Reading

		/// <summary>
		/// Read a folder's file back, if it has one which is readable.
		///
		/// Null rather than throwing: an unreadable file is treated as no file, and the
		/// reason is logged.
		/// </summary>
		public static AnimationManifest Read(string folder)
		{
			if (String.IsNullOrWhiteSpace(folder))
				return null;

			try
			{
				string path = Path.Combine(folder, FileName);

				if (!File.Exists(path))
					return null;

				Dictionary<string, string> values = Parse(File.ReadAllLines(path));

				string id;
				values.TryGetValue("Id", out id);

				string fingerprint;
				values.TryGetValue("Fingerprint", out fingerprint);

				string name;
				values.TryGetValue("Animation", out name);

				AnimationManifest manifest = new AnimationManifest(
					id,
					fingerprint,
					name,
					frameCount: Number(values, "Frames"),
					cyclic: IsLoop(values),
					started: Moment(values, "Started") ?? default(DateTime));

				DateTime? completed = Moment(values, "Completed");

				// The counts are only taken when a completion time parses, so a file from an
				// unfinished run reads back with Completed null and all counts zero.
				if (completed.HasValue)
				{
					manifest.Completed = completed;
					manifest.Written = Number(values, "Written");
					manifest.Skipped = Number(values, "Skipped");
					manifest.Failed = Number(values, "Failed");
				}

				return manifest;
			}
			catch (Exception error)
			{
				Diagnostics.Logger.Add(error, "AnimationManifest.Read()");
				return null;
			}
		}

		/// <summary>
		/// Turn the lines back into the keys and values that were written.
		///
		/// Split at the first run of two spaces, which is the gap that was padded. Both
		/// the key and the value are trimmed, and lines where either is empty are
		/// ignored.
		/// </summary>
		private static Dictionary<string, string> Parse(string[] lines)
		{
			// Keys are compared ignoring case. A key written twice keeps its last value.
			Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

			for (int which = 0; which < lines.Length; which++)
			{
				string line = lines[which];

				int gap = line.IndexOf("  ", StringComparison.Ordinal);

				/* A line with no gap is one with no value beside it, such as the title
				 * or the text at the end, and carries nothing the reading needs. */

				if (gap <= 0)
					continue;

				string key = line.Substring(0, gap).Trim();
				string value = line.Substring(gap).Trim();

				if (key.Length > 0 && value.Length > 0)
					values[key] = value;
			}

			return values;
		}

		/// <summary>
		/// The leading whole number of a value, tolerating what could be written after it.
		/// </summary>
		private static int Number(Dictionary<string, string> values, string key)
		{
			string text;

			if (!values.TryGetValue(key, out text))
				return 0;

			int end = 0;

			// Only leading digits are read, so "12 frames, already on disk" gives 12. A minus sign
			// gives zero.
			while (end < text.Length && Char.IsDigit(text[end]))
				end++;

			if (end == 0)
				return 0;

			int value;

			// Digits too long for an int make TryParse fail, and the value is then zero rather
			// than an exception.
			Int32.TryParse(text.Substring(0, end), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		/// <summary>
		/// A value read back as the moment it was written, or null if it never became one.
		/// </summary>
		private static DateTime? Moment(Dictionary<string, string> values, string key)
		{
			string text;

			if (!values.TryGetValue(key, out text))
				return null;

			DateTime value;

			// The format must match TimeFormat exactly, because Compose writes every moment with
			// it. Anything else reads as null.
			if (DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				return value;

			return null;
		}

		/// <summary>
		/// Whether the playback was written as a loop.
		///
		/// Compared against the same word <see cref="Compose"/> puts there.
		/// </summary>
		private static bool IsLoop(Dictionary<string, string> values)
		{
			string value;
			values.TryGetValue("Playback", out value);

			return String.Equals(value, "loop", StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
