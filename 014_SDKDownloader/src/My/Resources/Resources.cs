using System.Drawing;

namespace SDKDownloader.My.Resources
{
	/// <summary>
	/// The progress animation's frames. Their images are not in the repository: frame n is a plain
	/// window-coloured image of the panel's size with a bar n/21 of its width; the form draws the
	/// megabytes and percentage on it.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap _01 => Frame(1);
		internal static Bitmap _02 => Frame(2);
		internal static Bitmap _03 => Frame(3);
		internal static Bitmap _04 => Frame(4);
		internal static Bitmap _05 => Frame(5);
		internal static Bitmap _06 => Frame(6);
		internal static Bitmap _07 => Frame(7);
		internal static Bitmap _08 => Frame(8);
		internal static Bitmap _09 => Frame(9);
		internal static Bitmap _10 => Frame(10);
		internal static Bitmap _11 => Frame(11);
		internal static Bitmap _12 => Frame(12);
		internal static Bitmap _13 => Frame(13);
		internal static Bitmap _14 => Frame(14);
		internal static Bitmap _15 => Frame(15);
		internal static Bitmap _16 => Frame(16);
		internal static Bitmap _17 => Frame(17);
		internal static Bitmap _18 => Frame(18);
		internal static Bitmap _19 => Frame(19);
		internal static Bitmap _20 => Frame(20);
		internal static Bitmap _21 => Frame(21);

		static Bitmap Frame(int n)
		{
			var bitmap = new Bitmap(268, 201);
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(SystemColors.Window);
				graphics.FillRectangle(Brushes.LightSteelBlue, 5, 5, (bitmap.Width - 10) * n / 21, 12);
			}
			return bitmap;
		}
	}
}
