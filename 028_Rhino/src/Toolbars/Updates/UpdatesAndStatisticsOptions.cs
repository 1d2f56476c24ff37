/*
 * An options dialog page that shows the updates and statistics panel under a localized title and
 * opens its help topic.
 */
using Rhino.UI;

namespace Toolbars.Updates
{
  class UpdatesAndStatisticsOptions : OptionsDialogPage
  {
    /// <summary>
    /// The panel is created once with the page, and PageControl returns this same instance on every
    /// call.
    /// </summary>
    private readonly TelteRaUpdateOptionsPageControl m_page_control = new TelteRaUpdateOptionsPageControl();

    public UpdatesAndStatisticsOptions() : base("Updates and Statistics")
    {
    }

    public override string LocalPageTitle =>
      Localization.LocalizeString("Updates and Statistics", this, 409); // 409 "Updates and Statistics"

    public override object PageControl => m_page_control;

    public override void OnHelp()
    {
      RhinoHelp.Show("Options/Updates_and_Statistics.htm");
    }
  }
}
