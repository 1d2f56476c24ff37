/*
 * Reads the canvas preview and the notes of a .ghz file into the GreetFile, asking the archive
 * reader to decode only the three info entries. Any failure leaves the fields unset.
 */
using Eto.Drawing;
using GrasshopperIO.DataBase;
using System;
using System.IO;
using RhinoGreet.Layers;

namespace RhinoGreet.Models
{
	internal static class Grasshopper2IO
	{
		// Info entries of a .ghz archive.
		private const string G2_NOTES_ENTRY = "Notes.txt";

		private const string G2_PREVIEW_CANVAS_PNG = "canvas.png";
		private const string G2_PREVIEW_CANVAS_JPG = "canvas.jpg";

		public static void ReadInfo(GreetFile file, bool needPreview, bool needDescription)
		{
			try
			{
				// Selective read: only the info entries are decoded.
				Archive archive = Archive.Read(file.Path!, IsGh2InfoEntry);
				if (needPreview)
				{
					file.SetPreview(ReadThumbnail(archive));
				}
				if (needDescription)
				{
					// Missing notes become string.Empty, so the description counts as read.
					file.SetDescription(archive.GetText(G2_NOTES_ENTRY) ?? string.Empty);
				}
			}
			catch
			{
				return;
			}
		}

		private static Image? ReadThumbnail(Archive archive)
		{
			// The PNG canvas is tried first; the JPEG canvas is used only when no PNG entry comes
			// back.
			byte[]? bytes = archive.GetData(G2_PREVIEW_CANVAS_PNG) ?? archive.GetData(G2_PREVIEW_CANVAS_JPG);
			if (bytes is null)
			{
				return null;
			}
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				return Artist.Detach(new Bitmap(stream), true);
			}
		}

		private static bool IsGh2InfoEntry(string entry)
		{
			return string.Equals(entry, G2_PREVIEW_CANVAS_PNG, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(entry, G2_PREVIEW_CANVAS_JPG, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(entry, G2_NOTES_ENTRY, StringComparison.OrdinalIgnoreCase);
		}
	}
}
