/*
 * Reads the thumbnail and description of a .gh or .ghx file through the GH_IO archive reader and
 * stores them on the GreetFile. A file that fails to open or parse leaves both unset.
 */
using Eto.Drawing;
using GH_IO.Serialization;
using System.IO;

namespace RhinoGreet.Models
{
	internal static class Grasshopper1IO
	{
		public static void ReadInfo(GreetFile file, bool needPreview, bool needDescription)
		{
			try
			{
				GH_Archive archive = new GH_Archive();
				if (!archive.ReadFromFile(file.Path))
				{
					return;
				}
				GH_Chunk root = archive.GetRootNode;
				if (needPreview)
				{
					file.SetPreview(ReadThumbnail(root));
				}
				if (needDescription)
				{
					file.SetDescription(ReadDescription(root));
				}
			}
			catch
			{
				return;
			}
		}

		private static Image? ReadThumbnail(GH_Chunk root)
		{
			// Thumbnail is an optional top-level chunk of a .gh/.ghx archive.
			GH_IReader? chunk = root.FindChunk("Thumbnail");
			return chunk is not null ? FileInfo.ToEtoImage(chunk.GetDrawingBitmap("Thumbnail")) : null;
		}

		private static string ReadDescription(GH_Chunk root)
		{
			GH_IReader? chunk = root.FindChunk("DefinitionProperties");
			if (chunk is null)
			{
				return string.Empty;
			}
			string description = string.Empty;
			// The result is never null: a missing chunk or a null value gives string.Empty, which
			// LoadAsync treats as already read.
			chunk.TryGetString("Description", ref description);
			return description ?? string.Empty;
		}
	}
}
