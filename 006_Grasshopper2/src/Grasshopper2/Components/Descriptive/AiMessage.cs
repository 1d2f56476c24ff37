namespace Grasshopper2.Components.Descriptive;

/// <summary>
/// One step of the chat transcript. <see cref="AiMessageRole.Tool"/> messages carry the
/// result of a tool call; <see cref="AiMessageRole.Assistant"/> messages may
/// also carry a tool call when the model emits one inline.
/// </summary>
public sealed class AiMessage
{
  /// <summary>
  /// Private so every message goes through a factory that fixes which fields apply to each role.
  /// </summary>
  AiMessage(
    AiMessageRole role,
    string text,
    AiToolCall toolCall,
    string toolName,
    string toolUseId,
    string reasoningContent)
  {
    Role = role;
    Text = text;
    ToolCall = toolCall;
    ToolName = toolName;
    ToolUseId = toolUseId;
    ReasoningContent = reasoningContent;
  }

  public AiMessageRole Role { get; }
  public string Text { get; }
  public AiToolCall ToolCall { get; }
  public string ToolName { get; }
  public string ToolUseId { get; }

  /// <summary>
  /// Provider-side chain-of-thought produced during this turn, if any.
  /// </summary>
  public string ReasoningContent { get; }

  public static AiMessage System(string text)
    => new AiMessage(AiMessageRole.System, text, null, null, null, null);

  public static AiMessage User(string text)
    => new AiMessage(AiMessageRole.User, text, null, null, null, null);

  public static AiMessage Assistant(string text, string reasoningContent = null)
    => new AiMessage(AiMessageRole.Assistant, text, null, null, null, reasoningContent);

  /// <summary>
  /// Assistant tool-call messages have null text; the call carries the content.
  /// </summary>
  public static AiMessage AssistantToolCall(AiToolCall call, string reasoningContent = null)
    => new AiMessage(AiMessageRole.Assistant, null, call, null, null, reasoningContent);

  /// <summary>
  /// Tool results copy the name and id of the call so they can be matched to it; a null call leaves
  /// both null.
  /// </summary>
  public static AiMessage ToolResult(AiToolCall call, string content)
    => new AiMessage(AiMessageRole.Tool, content, null, call?.Name, call?.Id, null);
}
