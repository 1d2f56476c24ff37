using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The outcome of looking at an assembly before installing it.
  /// </summary>
  sealed class PluginInstallCandidate
  {
    public PluginInstallCandidate(string location, PluginRuntime runtime, string alternative,
      PluginRuntime alternativeRuntime, PluginRuntime host)
    {
      Location = location;
      // Unknown parts become PluginRuntime.Unknown so Describe and FitnessFor never meet a null.
      Runtime = runtime ?? PluginRuntime.Unknown;
      Alternative = alternative;
      AlternativeRuntime = alternativeRuntime ?? PluginRuntime.Unknown;
      Host = host ?? PluginRuntime.Unknown;
      // Fitness is fixed at construction; a host change afterwards does not update it.
      Fitness = Runtime.FitnessFor(Host);
    }

    /// <summary>
    /// The plugin the user meant to install.
    /// </summary>
    public string Location { get; }

    /// <summary>
    /// What it was built for, or <see cref="PluginRuntime.Unknown"/> when it
    /// could not be read.
    /// </summary>
    public PluginRuntime Runtime { get; }

    /// <summary>
    /// How well Runtime suits Host, computed once from the two.
    /// </summary>
    public RuntimeFitness Fitness { get; }

    /// <summary>
    /// Another build of the same plugin, or null when there is none to offer.
    /// </summary>
    public string Alternative { get; }

    public PluginRuntime AlternativeRuntime { get; }

    public PluginRuntime Host { get; }

    /// <summary>
    /// Why the plugin cannot be installed at all, or null when there is a
    /// copy that can.
    /// </summary>
    public string Refusal
    {
      get
      {
        // A plugin is refused only when it cannot load and there is no other build to offer; a
        // Fallback build is never refused.
        if (Fitness != RuntimeFitness.Incompatible || Alternative != null)
        {
          return null;
        }

        return "This plugin was built for " + Runtime.Describe()
          + ", which Rhino cannot load while it is running on " + Host.Describe()
          + ". Grasshopper did not find a copy of this plugin for the current runtime either."
          + Environment.NewLine + Environment.NewLine
          + "Either install a build for " + Host.Describe() + ", or restart Rhino in "
          + Runtime.Describe() + " mode and install this one again.";
      }
    }

    /// <summary>
    /// The question to put to the user, or null when there is nothing to ask.
    /// </summary>
    public string Question
    {
      get
      {
        // With no alternative there is no choice to offer, even when the plugin is incompatible.
        if (Alternative == null) return null;

        // The wording differs by whether the original could load at all, so the user knows if
        // declining still works.
        string mismatch = Fitness == RuntimeFitness.Incompatible
          ? "This plugin was built for " + Runtime.Describe()
            + ", which Rhino cannot load while it is running on " + Host.Describe() + "."
          : "This plugin was built for " + Runtime.Describe()
            + ", while Rhino is running on " + Host.Describe() + ".";

        return mismatch
          + Environment.NewLine + Environment.NewLine
          + "Grasshopper found a copy built for " + AlternativeRuntime.Describe() + " at:"
          + Environment.NewLine + Alternative + Environment.NewLine + Environment.NewLine
          + "Install that copy instead?";
      }
    }
  }
}
