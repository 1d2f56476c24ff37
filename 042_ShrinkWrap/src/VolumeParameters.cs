/*
 * Holds five volume and adaptive-meshing parameters, lets the user edit them at the Rhino command
 * line, and stores them in a hidden child of the given persistent settings. Get first loads stored
 * values over the constructor's defaults and edits local copies in a loop. When the user presses
 * Enter, it applies the copies through the properties and saves them. Any other result returns
 * Cancel with the edits neither applied nor saved. With null settings, loading and saving do
 * nothing.
 */
using System;

namespace ShrinkWrap
{
  class VolumeParameters
  {
    readonly Rhino.PersistentSettings m_settings;
    public VolumeParameters(Rhino.PersistentSettings settings)
    {
      m_settings = settings;
      SetDefaults();
    }

    public void SetDefaults()
    {
      m_voxelSize = 0.5;
      m_exteriorBandWidth = 3;
      m_interiorBandWidth = 3;
      m_isoValue = 0;
      m_adaptivity = 0;
    }

    static string SettingsKey { get { return "VolumeParameters"; } }

    // These are the adjustable parameters for creating a volume in Rhino
    double m_voxelSize;
    public double VoxelSize
    {
      get { return m_voxelSize; }
      set { m_voxelSize = value; }
    }

    double m_exteriorBandWidth;
    public double ExteriorBandWidth
    {
      get { return m_exteriorBandWidth; }
      set { m_exteriorBandWidth = value; }
    }

    double m_interiorBandWidth;
    public double InteriorBandWidth
    {
      get { return m_interiorBandWidth; }
      set { m_interiorBandWidth = value; }
    }
    double m_isoValue;

    public double IsoValue
    {
      get { return m_isoValue; }
      set { m_isoValue = value; }
    }

    double m_adaptivity;
    public double Adaptivity
    {
      get { return m_adaptivity; }
      // Values are clamped to the range 0 to 1, so a stored or typed 1.5 becomes 1.0. The other
      // properties accept any value.
      set { m_adaptivity = Rhino.RhinoMath.Clamp(value, 0.0, 1.0); }
    }

    public Rhino.Commands.Result Get(string prompt = null)
    {
      LoadSettings();
      double adaptivity = Adaptivity;
      double exterior = ExteriorBandWidth;
      double interior = InteriorBandWidth;
      double iso = IsoValue;
      double voxel_size = VoxelSize;

      if (string.IsNullOrEmpty(prompt))
      {
        prompt = "Specify volume and adaptive meshing options";
      }

      Rhino.Input.Custom.GetOption go = new Rhino.Input.Custom.GetOption();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(true);
      // The options are rebuilt on every pass so that the prompt shows the current local values.
      // Choosing an option updates one local and loops again.
      for (; ; )
      {
        go.ClearCommandOptions();
        // The adaptivity option itself is limited to the range 0 to 1.
        Rhino.Input.Custom.OptionDouble opAdaptivity = new Rhino.Input.Custom.OptionDouble(adaptivity, 0, 1);
        Rhino.Input.Custom.OptionDouble opExteriorBandWidth = new Rhino.Input.Custom.OptionDouble(exterior);
        Rhino.Input.Custom.OptionDouble opInteriorBandWidth = new Rhino.Input.Custom.OptionDouble(interior);
        Rhino.Input.Custom.OptionDouble opIso = new Rhino.Input.Custom.OptionDouble(iso);
        Rhino.Input.Custom.OptionDouble opVoxelSize = new Rhino.Input.Custom.OptionDouble(voxel_size);

        int opAdaptivity_index = go.AddOptionDouble("Adaptivity", ref opAdaptivity);
        int opExteriorBandWidth_index = go.AddOptionDouble("ExteriorBandWidth", ref opExteriorBandWidth);
        int opInteriorBandWidth_index = go.AddOptionDouble("InteriorBandWidth", ref opInteriorBandWidth);
        int opIso_index = go.AddOptionDouble("IsoValue", ref opIso);
        int opVoxelSize_index = go.AddOptionDouble("VoxelSize", ref opVoxelSize);
        int reset = go.AddOption("Reset");
        Rhino.Input.GetResult res = go.Get();
        if (res == Rhino.Input.GetResult.Option)
        {
          Rhino.Input.Custom.CommandLineOption option = go.Option();
          if (null != option)
          {
            if (opAdaptivity_index == option.Index)
              adaptivity = opAdaptivity.CurrentValue;
            else if (opExteriorBandWidth_index == option.Index)
              exterior = opExteriorBandWidth.CurrentValue;
            else if (opInteriorBandWidth_index == option.Index)
              interior = opInteriorBandWidth.CurrentValue;
            else if (opIso_index == option.Index)
              iso = opIso.CurrentValue;
            else if (opVoxelSize_index == option.Index)
              voxel_size = opVoxelSize.CurrentValue;
            else if (reset == option.Index)
            {
              // Reset uses 0.01 for the iso value and adaptivity, while SetDefaults uses 0.
              voxel_size = 0.5;
              exterior = 3;
              interior = 3;
              iso = 0.01;
              adaptivity = 0.01;
            }
          }
          continue;
        }
        // Nothing is what Enter with no input returns, and AcceptNothing allows it; it accepts the
        // values. Any other result, such as Cancel, ends the command.
        if (res != Rhino.Input.GetResult.Nothing)
          return Rhino.Commands.Result.Cancel;
        break;
      }

      // Applying through the properties clamps adaptivity before it is saved.
      Adaptivity = adaptivity;
      ExteriorBandWidth = exterior;
      InteriorBandWidth = interior;
      IsoValue = iso;
      VoxelSize = voxel_size;

      SaveSettings();

      return Rhino.Commands.Result.Success;
    }

    void LoadSettings()
    {
      if (m_settings != null)
      {
        try
        {
          // Each key is applied only if it is stored, so a partial record keeps the current values
          // for the rest. A missing child or any exception leaves everything unchanged.
          Rhino.PersistentSettings settings = m_settings.GetChild(SettingsKey);
          if (settings != null)
          {
            settings.HiddenFromUserInterface = true;
            double d;
            if (settings.TryGetDouble("VoxelSize", out d))
              VoxelSize = d;
            if (settings.TryGetDouble("ExteriorBandWidth", out d))
              ExteriorBandWidth = d;
            if (settings.TryGetDouble("InteriorBandWidth", out d))
              InteriorBandWidth = d;
            if (settings.TryGetDouble("IsoValue", out d))
              IsoValue = d;
            if (settings.TryGetDouble("Adaptivity", out d))
              Adaptivity = d;
          }
        }
        catch { }
      }
    }

    void SaveSettings()
    {
      if (m_settings != null)
      {
        try
        {
          // AddChild gives the child under the key that LoadSettings reads. Exceptions are
          // swallowed, so a failed save goes unreported.
          Rhino.PersistentSettings settings = m_settings.AddChild(SettingsKey);
          if (settings != null)
          {
            settings.HiddenFromUserInterface = true;
            settings.SetDouble("VoxelSize", VoxelSize);
            settings.SetDouble("ExteriorBandWidth", ExteriorBandWidth);
            settings.SetDouble("InteriorBandWidth", InteriorBandWidth);
            settings.SetDouble("IsoValue", IsoValue);
            settings.SetDouble("Adaptivity", Adaptivity);
          }
        }
        catch { }
      }
    }
  }
}
