/*
 * Saves a path as Rhino's default template; the scheduler queues it only while that setting is
 * empty.
 */
namespace RhinoSplash
{
    internal class CmdSetDefaultTemplateFile : ISplashCommand
    {
        readonly string m_path;

        public CmdSetDefaultTemplateFile(string path) {
            m_path = path;
        }

        public void Execute() {
            Rhino.ApplicationSettings.FileSettings.TemplateFile = m_path;
        }
    }
}
