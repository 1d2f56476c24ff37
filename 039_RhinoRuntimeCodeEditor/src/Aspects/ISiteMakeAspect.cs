/*
 * Declares naming state with a tip and messages; CanCreate gates creation and TryGet yields the
 * resulting URI.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

public interface ISiteMakeAspect : IAspectWithPrefs
{
  IMessageTipAspect Tip { get; }

  string Title { get; }

  bool HasName { get; }

  string Name { get; set; }

  bool CanCreate { get; }

  bool TryGet(out Uri uri);

  MessageStack Messages { get; }
}
