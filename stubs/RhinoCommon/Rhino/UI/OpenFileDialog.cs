// Stand-in for the host SDK: Rhino.UI.OpenFileDialog. There is no screen: the dialog's title is written
// as a prompt and the file name is read from the host example's answers (Rhino.Input.HostInput); no
// answer or an empty one closes it as cancelled.
using Rhino.Input;

namespace Rhino.UI
{
  public class OpenFileDialog
  {
    public string Title { get; set; }
    public string Filter { get; set; }
    public string InitialDirectory { get; set; }
    public bool MultiSelect { get; set; }
    public string FileName { get; set; }

    public bool ShowOpenDialog()
    {
      var answer = HostInput.Next(string.IsNullOrEmpty(Title) ? "File to open" : Title);
      if (string.IsNullOrEmpty(answer))
        return false;
      FileName = answer;
      return true;
    }
  }
}
