/*
 * Gathers the reference assembly paths of every registered scripting platform into one text block.
 * Each platform's group starts with a blank line and a header naming its id. The text is then
 * written to the log as info and shown in an editor console opened under a localized header.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Rhino.Runtime.Code;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;

using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Lists assemblies provided by platform
/// </summary>
[CommandId("editor.listPlatformAssemblies", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ListPlatformAssembliesCommand : WithInitCommand
{
	/// <summary>
	/// The header is shared by every run of the command and is resolved once, when the class is
	/// initialised.
	/// </summary>
	static readonly string s_header = LocalizeString("Platform Assemblies", 31);

	public ListPlatformAssembliesCommand()
	{
		Title       = LocalizeString("List Platform Assemblies", 712);
		Description = LocalizeString("List assemblies provided by each scripting platform", 713);
	}

	public override Task ExecuteWith(RCE rce)
	{
		var sb = new StringBuilder();
		foreach(var plaform in RhinoCode.Platforms)
		{
			sb.AppendLine();
			sb.AppendLine($"> Platform reference assemblies ({plaform.Id})");
			foreach(var reference in plaform.GetReferences())
			{
				sb.AppendLine(reference.Path);
			}
		}

		string text = sb.ToString();
		RhinoCode.Logger.Info(text);
		Components.Console.Open(rce, s_header, text);

		return Task.CompletedTask;
	}
}
