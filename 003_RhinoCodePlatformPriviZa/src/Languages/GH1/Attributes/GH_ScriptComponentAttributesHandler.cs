namespace RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;

/// <summary>
/// Reports the progress a script component's attributes show.
/// </summary>
public delegate void GH_ScriptComponentAttributesHandler(GH_ScriptComponentAttributes sender, float progress, string message);
