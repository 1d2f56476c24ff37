/*
 * Base for the plug-in's commands: RunCommand is sealed, so each subclass only implements Run, and
 * every invocation is gated on the plug-in being valid, logged, and has any exception logged
 * before it propagates.
 */
using System;
using Grasshopper2.Diagnostics;
using Rhino;
using Rhino.Commands;

namespace GrasshopperPlugin
{
    public abstract class Grasshopper2AbstractCommand : Command
    {
        protected sealed override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Grasshopper2RhinoPlugIn.IsValid)
                return Result.Nothing;

            string fix = string.Empty;
            // Scripted runs are logged with a leading dash before the command name.
            if (mode == RunMode.Scripted)
                fix = "-";

            Logger.Add(Level.Info, $"'{fix}{EnglishName}' command invoked.");

            try
            {
                return Run(doc, mode);
            }
            catch (Exception ex)
            {
                Logger.Add(Level.Error, $"Exception in the '{EnglishName}' command:");
                Logger.Add(ex);
                throw;
            }
        }

        protected abstract Result Run(RhinoDoc doc, RunMode mode);
    }
}
