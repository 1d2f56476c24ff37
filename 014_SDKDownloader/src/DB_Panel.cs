using System.Windows.Forms;

namespace SDKDownloader
{
	/// <summary>
	/// A panel drawn double-buffered, so that the progress animation does not flicker.
	/// </summary>
	public class DB_Panel : Panel
	{
		public DB_Panel()
		{
			DoubleBuffered = true;
		}
	}
}
