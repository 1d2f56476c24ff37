/*
 * Splash command that hides the splash view when the scheduler runs it.
 */
namespace RhinoSplash
{
    internal class CmdCloseSplash : ISplashCommand
    {
        public void Execute()
        {
            SplashController.HideView();
        }
    }
}
