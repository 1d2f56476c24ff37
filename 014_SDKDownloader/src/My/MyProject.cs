using Microsoft.VisualBasic.Devices;

namespace SDKDownloader.My
{
	/// <summary>
	/// The part of VB's generated My namespace that the form uses: My.Computer.
	/// </summary>
	internal static class MyProject
	{
		internal static Computer Computer { get; } = new Computer();
	}
}
