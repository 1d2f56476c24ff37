namespace RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;

/// <summary>
/// Reports the progress contextual attributes show on behalf of the component with the given instance id.
/// </summary>
public delegate void GH_ScriptComponentAttributes_ContextualHandler(GH_ScriptComponentAttributes_Contextual sender, System.Guid id, float progress, string message);
