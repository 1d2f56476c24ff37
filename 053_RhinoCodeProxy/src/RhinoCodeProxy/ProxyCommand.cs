/*
 * Forwards a Rhino command to a replaceable inner Command. The proxy keeps a fixed Id and English
 * name, while Bind and Unbind swap or clear its target. RunCommand reaches the target's protected
 * RunCommand through a cached reflection handle. An unbound proxy returns Cancel, and an exception
 * thrown inside the target arrives as TargetInvocationException and becomes Failure.
 */
using System.Reflection;

using Rhino;
using Rhino.Commands;

using Rhino.Runtime.Code;

#pragma warning disable RhinoExperimental001
namespace RhinoCodeProxy;

[CommandStyle(Style.ScriptRunner)]
class ProxyCommand : Command
{
    protected readonly Guid m_id;
    protected readonly string m_name;
    protected Command? m_inner;

    public override Guid Id => m_id;
    public override string EnglishName => m_name;

    public ProxyCommand(Guid id, string name, Command inner)
    {
        m_id = id;
        m_name = name;
        m_inner = inner;
    }

    /// <summary>
    /// Rebinding leaves Id and EnglishName untouched, so the command Rhino already registered keeps
    /// working against the new target.
    /// </summary>
    public void Bind(Command inner) => m_inner = inner;
    public void Unbind() => m_inner = null;

    protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        if (m_inner is null)
        {
            RhinoApp.WriteLine($"Command '{EnglishName}' is not bound.");
            return Rhino.Commands.Result.Cancel;
        }
        try
        {
            // RunCommand is protected in Rhino.Command; reflect to call it
            return (Rhino.Commands.Result)s_runCommand.Invoke(m_inner, new object[] { doc, mode })!;
        }
        catch (TargetInvocationException tex)
        {
            RhinoCode.Logger.Error($"Proxy command caught inner command exception | {tex}");
            // The inner exception's message is shown when present, because the wrapper's own
            // message only says the invocation threw.
            RhinoApp.WriteLine($"Command '{EnglishName}' threw: {tex.InnerException?.Message ?? tex.Message}");
            return Rhino.Commands.Result.Failure;
        }
    }

    /// <summary>
    /// Looked up once on the base Command type; Invoke then dispatches virtually to the inner
    /// command's override.
    /// </summary>
    protected static readonly MethodInfo s_runCommand = typeof(Command).GetMethod(
            "RunCommand",
            BindingFlags.Instance | BindingFlags.NonPublic
    )!;
}
