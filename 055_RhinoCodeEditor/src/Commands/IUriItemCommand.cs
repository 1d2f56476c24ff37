/*
 * Marks a command that carries a target as a Uri and as a string.
 */
using System;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands;

public interface IUriItemCommand : Rhino.Runtime.Code.Editor.Commands.ICommand
{
  Uri Uri { get; }
  string UriString { get; }

}
