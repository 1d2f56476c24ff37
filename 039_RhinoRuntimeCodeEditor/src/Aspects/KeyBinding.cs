/*
 * Tracks a command's keys in three layers: the keys the command registered, the keys currently
 * bound, and keys pending assignment. Assign stages a change, Apply commits it to BoundKeys, Skip
 * discards it and Reset returns to the registered keys. Read-only registered keys override every
 * request.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{

public class KeyBinding : Binder
{

    #region Fields

    protected Commands.CommandKeys m_assigned;

	#endregion

	public Commands.ICommand Command { get; }

	public Commands.CommandKeys RegisteredKeys { get; }

	public Commands.CommandKeys BoundKeys { get; protected set; }

	public Commands.CommandKeys Keys { get; protected set; }

	public bool HasRegisteredKeys { get; }

	public bool IsBound { get; protected set; }

	public bool IsAssigned { get; protected set; }

	public KeyBinding( Commands.ICommand command )
	{
		Command = command;
		RegisteredKeys = command.Keys;
		BoundKeys = command.Keys;
		Keys = command.Keys;
		HasRegisteredKeys = !RegisteredKeys.IsNone;
		IsAssigned = false;
	}

	public void Bind( Commands.CommandKeys keys )
	{
		BoundKeys = RegisteredKeys.IsReadOnly ? RegisteredKeys : keys;
		Keys = BoundKeys;
		IsAssigned = false;
		// IsBound is true only when the bound keys differ from the registered ones, so binding
		// back to the registered keys clears it.
		IsBound = !RegisteredKeys.Equals( BoundKeys );
	}

	public void Assign( Commands.CommandKeys keys )
	{
		Keys = RegisteredKeys.IsReadOnly ? RegisteredKeys : keys;
		IsAssigned = !BoundKeys.Equals( Keys );
	}

	public void Apply( )
	{
		BoundKeys = Keys;
		IsAssigned = false;
		IsBound = !RegisteredKeys.Equals( BoundKeys );
	}

	public void Reset( )
	{
		BoundKeys = RegisteredKeys;
		Keys = RegisteredKeys;
		IsAssigned = false;
		IsBound = !RegisteredKeys.Equals( BoundKeys );
	}

	public void Skip( )
	{
		Keys = BoundKeys;
		IsAssigned = false;
	}
}

}
