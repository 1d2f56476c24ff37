/*
 * The roles a message in an AI conversation can carry: System, User, Assistant and Tool.
 */
namespace Grasshopper2.Components.Descriptive;

public enum AiMessageRole
{
  System,
  User,
  Assistant,
  Tool
}
