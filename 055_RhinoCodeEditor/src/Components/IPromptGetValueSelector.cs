/*
 * A free-text prompt: CanSelect returns a Result for a candidate string and Select takes the
 * string, but nothing here enforces calling one before the other.
 */
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components;

public interface IPromptGetValueSelector
{
    string Prompt { get; }
    Result CanSelect(string value);
    void Select(string value);
}
