/*
 * Creates bindings that run an action when a named property of a notifier changes, keeps each one
 * in a list, and unbinds them all on Unbind or Dispose. A single property name yields a plain
 * trigger or setter binding. A path of names yields a parent binding that starts at index 0 and
 * follows nested properties. The expression overloads turn a lambda such as x => x.A.B into the
 * name array and choose between the two forms.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Rhino.Runtime.Code.Editor;


using static Binding;

/// <summary>
/// A container that helps with the management of data-binding.
/// </summary>
public class BinderBindings
  : IBinderBindings, IDisposable
{
  protected bool m_disposed;

  protected readonly List<IBinding> m_bindings = new List<IBinding>();

  public IBinding Bind(Action trigger, INotifier notifier, string name)
  {
    TriggerBinding binding = new TriggerBinding(trigger, notifier, name);
    m_bindings.Add(binding);
    return binding;
  }

  public IBinding Bind(Action trigger, INotifier notifier, params string[] names)
  {
    ParentTriggerBinding binding = new ParentTriggerBinding(trigger, notifier, names, 0);
    m_bindings.Add(binding);
    return binding;
  }

  public IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, string name)
  {
    SetterBinding<TValue> binding = new SetterBinding<TValue>(setter, notifier, name);
    m_bindings.Add(binding);
    return binding;
  }

  public IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, params string[] names)
  {
    ParentSetterBinding<TValue> binding = new ParentSetterBinding<TValue>(setter, notifier, names, 0);
    m_bindings.Add(binding);
    return binding;
  }

  public IBinding Bind<T>(Action trigger, T notifier, Expression<Func<T, object>> expr) where T : INotifier
  {
    string[] names = GetPropNames(expr);
    if (names.Length <= 1)
    {
      // A one-element array goes to the single-name overload; an empty array cannot reach here
      // because GetPropNames throws first.
      return Bind(trigger, notifier, names[0]);
    }
    else
    {
      return Bind(trigger, notifier, names);
    }
  }

  public IBinding Bind<T, TValue>(Action<TValue> setter, T notifier, Expression<Func<T, TValue>> expr) where T : INotifier
  {
    string[] names = GetPropNames(expr);
    if (names.Length <= 1)
    {
      return Bind(setter, notifier, names[0]);
    }
    else
    {
      return Bind(setter, notifier, names);
    }
  }

  public void Unbind()
  {
    // Each binding detaches its PropertyChanged handler before the list is emptied, so later Bind
    // calls start from an empty set.
    m_bindings.ForEach(b => b.Unbind());
    m_bindings.Clear();
  }

  /// <summary>
  /// Walks the member chain from the outermost access inward and pushes each name. The stack then
  /// yields the root first: for x =&gt; x.A.B it pushes B, then A, and returns [A, B].
  /// </summary>
  protected static string[] GetPropNames(LambdaExpression expr)
  {
    Stack<string> stack = new Stack<string>();
    Expression body = expr.Body;
    // A lambda typed to return object wraps value-type properties in a conversion node, and
    // unwrapping it exposes the member access.
    if (body is UnaryExpression uExpr && uExpr.Operand is Expression uOperand)
    {
      body = uOperand;
    }

    while (body is MemberExpression memberExpr)
    {
      if (!(memberExpr.Member is PropertyInfo))
      {
        // Fields are rejected because the bindings look names up as component-model properties.
        throw new ArgumentException($"'{memberExpr.Member.Name}' is a field, not a property");
      }
      stack.Push(memberExpr.Member.Name);
      body = memberExpr.Expression;
    }

    if (stack.Count == 0)
    {
      throw new ArgumentException("Expression must be a property access");
    }

    return stack.ToArray();
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      foreach (IBinding binding in m_bindings)
      {
        binding.Unbind();
      }
      m_bindings.Clear();
    }
  }

  public void Dispose()
  {
    m_disposed = true;
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
