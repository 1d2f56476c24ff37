// Stand-in for the Ed (Monaco) editor control's start-up buffer (Ed.Core): scripts sent to the page
// before it has asked for its start-up script (ed.startup.js) are kept, in order, and handed over
// once as that script; after that nothing is buffered.
using System.Text;

namespace Ed.Core
{
  public class EdStartup
  {
    readonly object m_lock = new object();
    StringBuilder m_scripts = new StringBuilder();

    /// <summary>Keeps the script and returns true while the page has not started; false after.</summary>
    public bool TryBufferScript(string script)
    {
      lock (m_lock)
      {
        if (m_scripts == null)
          return false;
        m_scripts.Append(script);
        if (!script.EndsWith(";"))
          m_scripts.AppendLine(";");
        return true;
      }
    }

    /// <summary>The scripts kept so far; from then on scripts are no longer buffered.</summary>
    public string GetAwaitingScripts()
    {
      lock (m_lock)
      {
        var scripts = m_scripts?.ToString() ?? string.Empty;
        m_scripts = null;
        return scripts;
      }
    }
  }
}
