using System;
using System.Collections.Generic;
using Rhino;

namespace RhinoSplash
{
    /// <summary>
    /// Singleton that holds splash actions in first-in, first-out order until Rhino is initialized
    /// and has a main window. It then runs every queued action on the UI thread.
    /// </summary>
    internal class CommandScheduler
    {
        private bool m_bInstallUpdate;
        private bool m_bRestartRhinoAfterInstall;
        private readonly Queue<ISplashCommand> m_command_queue = new Queue<ISplashCommand>();
        public Action RhinoCommandEnqueued;
        static readonly CommandScheduler instance = new CommandScheduler();
        private CommandScheduler() {}
        public static CommandScheduler Instance => instance;

        /// <summary>
        /// Queued behind _SaveAs so the flag is cleared only after the save command succeeds.
        /// </summary>
        private class SetDocModifiedFalse : ISplashCommand
        {
            private static bool s_saveSucceeded;

            public static void Track()
            {
                s_saveSucceeded = false;
                Rhino.Commands.Command.EndCommand -= OnEndCommand;
                Rhino.Commands.Command.EndCommand += OnEndCommand;
            }

            private static void OnEndCommand(object sender, Rhino.Commands.CommandEventArgs e)
            {
                if (e.CommandEnglishName == "SaveAs")
                    s_saveSucceeded = e.CommandResult == Rhino.Commands.Result.Success;
            }

            public void Execute() {
                Rhino.Commands.Command.EndCommand -= OnEndCommand;
                if (!s_saveSucceeded)
                    return;
                s_saveSucceeded = false;
                RhinoDoc.ActiveDoc.Modified = false;
            }
        }

        #region schedule_commands

        /// <summary>
        /// The open methods set this, and nothing in this class resets it.
        /// </summary>
        public bool IsFileOpenScheduled { get; set; }
    
        public bool IsUpdateScheduled => m_bInstallUpdate;
        public bool RestartRhinoAfterUpdate => m_bRestartRhinoAfterInstall;
        
        /// <summary>
        /// Open a Rhino template file
        /// </summary>
        /// <param name="TemplateFilePath"></param>
        public void OpenTemplateFile(string TemplateFilePath)
        {
            // convert from URL to file path if needed
            var uri = new Uri(TemplateFilePath);
            // LocalPath turns a file URL into a Windows path, and absolute paths pass through
            // unchanged. A relative or empty path makes the Uri constructor throw.
            var path = uri.LocalPath;

            if( !System.IO.File.Exists(path) )
                throw new System.IO.FileNotFoundException(path);

            SplashController.SetFileToOpen(path);

            var command = $"-_New \"{path}\"";

            // schedule the splash view to be closed
            EnqueueCommand(new CmdCloseSplash());

            // The opened template becomes the default only when none is set. The setting is queued
            // before the _New script, so it applies first.
            if (string.IsNullOrEmpty(Rhino.ApplicationSettings.FileSettings.TemplateFile) )
                EnqueueCommand(new CmdSetDefaultTemplateFile(path));

            // schedule the file to open in Rhino
            EnqueueCommand(new CmdRunScript(command));

            // Set only after every check passes and all commands are queued. A missing file throws
            // and leaves the flag unchanged.
            IsFileOpenScheduled = true;
        }

        public void ShowOpenDialog()
        {
            EnqueueCommand(new CmdCloseSplash());

            EnqueueCommand(new CmdRunScript("_Open"));

            IsFileOpenScheduled = true;
        }

        /// <summary>
        /// Set the working directory for the user
        /// </summary>
        /// <param name="FolderPath">Directory to use, can be a URL or root path</param>
        public void OpenFolder(string FolderPath)
        {
            // An empty folder path queues nothing.
            if (!string.IsNullOrEmpty(FolderPath))
            {
                // convert from URL to file path if needed
                var uri = new Uri(FolderPath);
                var path = uri.LocalPath;

                if( !System.IO.Directory.Exists(path) )
                    throw new System.IO.DirectoryNotFoundException(path);

                var command = $"-_SetWorkingDirectory \"{path}\"";

                // schedule the folder to be opened
                EnqueueCommand(new CmdRunScript(command));
            }
        }

        public void SaveModifiedDoc()
        {
            var command = $"_SaveAs";
            SetDocModifiedFalse.Track();
            EnqueueCommand(new CmdRunScript(command));

            // We need to set Modified = false, but after saving of course
            EnqueueCommand(new SetDocModifiedFalse());
        }


        /// <summary>
        /// Opens a model file
        /// </summary>
        /// <param name="FilePath"></param>
        public void OpenFile(string FilePath)
        {
            // A null or empty path is ignored silently, unlike OpenTemplateFile.
            if (string.IsNullOrEmpty(FilePath))
                return;

            var uri = new Uri(FilePath);
            var path = uri.LocalPath;

            if( !System.IO.File.Exists(path) )
                throw new System.IO.FileNotFoundException(path);

            var command = $"_Open \"{path}\"";

            SplashController.SetFileToOpen(path);

            // schedule the splash view to be closed
            EnqueueCommand(new CmdCloseSplash());
        
            // schedule the file to open in Rhino
            EnqueueCommand(new CmdRunScript(command));

            IsFileOpenScheduled = true;
        }

        /// <summary>
        /// Runs a rhino commandline
        /// </summary>
        /// <param name="CommandLine"></param>
        public void RunScript(string CommandLine)
        {
            EnqueueCommand(new CmdRunScript(CommandLine));
        }

        /// <summary>
        /// Schedules the close of the Splash window.  
        /// </summary>
        public void ScheduleCloseSplash()
        {
            EnqueueCommand(new CmdCloseSplash());
        }

        /// <summary>
        /// Take action in Command Scheduler after splash view is closed.
        /// </summary>
        public void OnCloseSplash()
        {
            SplashController.HideView();
        }

        public void CloseRhino()
        {
            EnqueueCommand(new CmdRunScript("_Exit"));
        }

        public void ChangeLicenseKey()
        {
            // Only one licence key change is queued at a time. A repeat request while one is
            // pending is ignored.
            foreach (var cmd in m_command_queue)
            {
                if (cmd.GetType() == typeof(CmdChangeLicenseKey))
                    return;
            }

            EnqueueCommand(new CmdChangeLicenseKey());
        }

        /// <summary>
        /// Schedules the install of Rhino updates and will restart Rhino upon successful update
        /// </summary>
        public void InstallUpdatesAndRestart()
        {
            // The first update request wins. Later calls to either install method leave the
            // restart flag unchanged and queue no further _Exit.
            if (!m_bInstallUpdate)
            {
                m_bInstallUpdate = true;
                m_bRestartRhinoAfterInstall = true;
                CloseRhino();
            }
        }

        /// <summary>
        /// Schedules the close of splash and install of updates
        /// </summary>
        public void InstallUpdates()
        {
            if (!m_bInstallUpdate)
            {
                m_bInstallUpdate = true;
                m_bRestartRhinoAfterInstall = false;
                CloseRhino();
            }
        }

        #endregion                                                            

        /// <summary>
        /// Every enqueue notifies RhinoCommandEnqueued listeners. If Rhino is already initialized,
        /// it also tries to drain the queue at once. Otherwise commands wait for a later
        /// ExecuteCommandQueue call.
        /// </summary>
        void EnqueueCommand(ISplashCommand command)
        {
            Program.DebugTrace($"Enqueuing command {command}");

            m_command_queue.Enqueue(command);

            RhinoCommandEnqueued?.Invoke();

            if ( SplashController.RhinoIsInitialized )
                ExecuteCommandQueue();
        }

        /// <summary>
        /// iterate through commands in the queue and execute them
        /// </summary>
        public void ExecuteCommandQueue()
        {
            // Nothing runs while Rhino is uninitialized, the queue is empty or the main window
            // handle is zero. The queued commands are kept for a later call.
            if ( SplashController.RhinoIsInitialized && m_command_queue.Count > 0 && RhinoApp.MainWindowHandle() != IntPtr.Zero)
                RhinoApp.InvokeOnUiThread(new Action(CommandQueueHelper));
        }


        private void CommandQueueHelper()
        {
            // Checked again because several UI-thread callbacks can be pending, and an earlier one
            // may already have emptied the queue.
            if (m_command_queue.Count < 1)
                return;

            SplashController.HideView();

            Program.DebugTrace("Executing Command Queue");
            // Commands run strictly in enqueue order. If Execute throws, the loop stops and the
            // commands after it stay queued.
            while (m_command_queue.Count > 0)
            {
                var cmd = m_command_queue.Dequeue();
                Program.DebugTrace("Executing command of type " + cmd.GetType());
                cmd.Execute();
            }
            Program.DebugTrace("Command Queue Execution complete");
        }
    }
}
