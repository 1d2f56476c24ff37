/*
 * Reads a file's preview and description, plus model settings for .3dm files, and stores them on
 * the GreetFile. LoadAsync works out which pieces are still missing, then picks a reader by
 * extension and runs it on a thread-pool task. Each reader swallows its own errors, so a broken
 * file just leaves its fields unset.
 */
using Eto.Drawing;
using GH_IO.Serialization;
using Rhino;
using Rhino.FileIO;
using Rhino.UI;
using System;
using System.IO;
using System.Threading.Tasks;
using RhinoGreet.Layers;

namespace RhinoGreet.Models
{
	internal static class FileInfo
	{
		public readonly struct ModelSettings
		{
			public readonly double Tolerance;
			public readonly UnitSystem Units;
			public readonly DistanceDisplayMode Display;

			public ModelSettings(double tolerance, UnitSystem units, DistanceDisplayMode display)
			{
				Tolerance = tolerance;
				Units = units;
				Display = display;
			}
		}

		public static async Task LoadAsync(GreetFile file, GreetFileFormatter? formatter)
		{
			// Read only what's still missing; a file whose info is already known
			// is skipped right away.
			bool needPreview = file.Preview is null;
			bool needDescription = file.Description is null;
			// Settings are wanted only when a formatter is given, and only the .3dm branch reads
			// them; .gh, .ghx and .ghz files get no settings here.
			bool needSettings = formatter is not null && !file.HasSettings;
			if (!needPreview && !needDescription && !needSettings)
			{
				return;
			}

			string? path = file.Path;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return;
			}

			// Any other extension, such as .rws, falls through and leaves the file untouched.
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".3dm":
					await Task.Run(() => Read3dmInfo(file, formatter, needPreview, needDescription, needSettings));
					break;
				case ".gh":
				case ".ghx":
					await Task.Run(() => Grasshopper1IO.ReadInfo(file, needPreview, needDescription));
					break;
				case ".ghz":
					await Task.Run(() => Grasshopper2IO.ReadInfo(file, needPreview, needDescription));
					break;
			}
		}

		private static void Read3dmInfo(GreetFile file, GreetFileFormatter? formatter, bool needPreview ,bool needDescription ,bool needSettings)
		{
			try
			{
				// File3dm is IDisposable - the header read must be disposed.
				using File3dm? model = File3dm.ReadSettings(file.Path!);
				if (model is null)
				{
					return;
				}

				if (needPreview)
				{
					file.SetPreview(ToEtoImage(model.GetPreviewImage()));
				}
				if (needDescription)
				{
					file.SetDescription(Normalize3dmNotes(model.Notes.Notes));
				}
				if (needSettings)
				{
					File3dmSettings settings = model.Settings;
					ModelSettings data = new ModelSettings(settings.ModelAbsoluteTolerance, settings.ModelUnitSystem, settings.ModelDistanceDisplayMode);
					file.SetSettings(data, formatter);
				}
			}
			catch
			{
				// An unreadable header ends the read; fields set before the failure keep their
				// values.
				return;
			}
		}

		public static Image? ToEtoImage(System.Drawing.Bitmap? source)
		{
			if (source is null)
			{
				return null;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				source.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				// Rewind so the Eto Bitmap decodes the PNG from its first byte rather than from
				// the end of what was just written.
				stream.Position = 0;
				return Artist.Detach(new Bitmap(stream), true);
			}
		}

		// 3DM notes: leading whitespace, quotes and "//" prefixes are stripped.
		private static string Normalize3dmNotes(string? notes)
		{
			if (string.IsNullOrEmpty(notes))
			{
				return string.Empty;
			}
			// Example: "  '// note\r\nmore" first loses the spaces and quote, then the slashes and
			// space, and its \r becomes \n, giving "note\n\nmore".
			notes = notes.TrimStart(" \r\n\t'".ToCharArray());
			if (notes.StartsWith("//"))
			{
				notes = notes.TrimStart(" /\r\n\t".ToCharArray());
			}
			return notes.Replace('\r', '\n');
		}
	}
}
