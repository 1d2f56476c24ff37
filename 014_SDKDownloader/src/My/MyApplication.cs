using System;
using System.Windows.Forms;

namespace SDKDownloader.My
{
	/// <summary>
	/// VB's generated application start: runs the main form.
	/// </summary>
	internal static class MyApplication
	{
		[STAThread]
		internal static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new SDKDownloaderForm());
		}
	}
}
