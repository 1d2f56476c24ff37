/*
 * Event arguments telling whether options were only changed or also applied, with two shared
 * immutable instances for reuse.
 */
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{

public class OptionsChangedArgs : EventArgs
{
	public static OptionsChangedArgs Changed { get; } = new OptionsChangedArgs( false );

	public static OptionsChangedArgs Applied { get; } = new OptionsChangedArgs( true );

	public bool IsApplied { get; }

	protected OptionsChangedArgs( bool isApplied )
	{
		IsApplied = isApplied;
	}
}

}
