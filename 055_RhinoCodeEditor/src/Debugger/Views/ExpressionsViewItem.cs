using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Debugger.Views;

/// <summary>
/// Represents a view element in the expressions view hierarchy.
/// </summary>
internal abstract class ExpressionsViewItem<TResult> : ExpressionViewItem, IExpressionsViewItem<TResult>
    where TResult : IDebugExpressionResult
{
    /// <summary>
    /// Gets a value indicating whether to include the private scope section for variables.
    /// </summary>
    /// <returns><c>true</c> to include the private scope; <c>false</c> otherwise.</returns>
    public static bool INCLUDE_PRIVATE_SCOPE_DEFAULT { get; } = false;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display a static scope marker.
    /// </summary>
    protected Icon? m_staticScopeMarker = null;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display a private scope marker.
    /// </summary>
    protected Icon? m_privateScopeMarker = null;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display an unset marker.
    /// </summary>
    protected Icon? m_unsetMarker = null;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display a confirmed value marker.
    /// </summary>
    protected Icon? m_okMarker = null;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display a modified value marker.
    /// </summary>
    protected Icon? m_modifiedMarker = null;

    /// <summary>
    /// Caches the <see cref="Icon"/> used to display an error marker.
    /// </summary>
    protected Icon? m_errorMarker = null;

    /// <summary>
    /// Set once Expand has produced children, so a later empty expansion keeps the existing
    /// children instead of turning into an error.
    /// </summary>
    protected bool m_hasExpandedCache = false;
    protected bool m_isModified;
    protected TResult? m_result;

    protected ExpressionsViewItem()
    {
        Expanded = false;
        // Column slots: 0 icon, 1 expression name, 2 value text, 3 type text, matching the cell
        // indices the view binds.
        Values = new object[4];
        // Runs before any result is set, so here it only loads the marker icons and leaves the row
        // icon empty.
        UpdateTheme();
    }

    /// <param name="result">The result this element represents.</param>
    /// <param name="isModified">Whether the result represents a modified value or not.</param>
    /// <param name="canBeModified">Whether the result may be shown as modified.</param>
    protected ExpressionsViewItem(TResult result, bool isModified, bool canBeModified) : this()
    {
        m_result = result;
        m_isModified = isModified;
        m_canBeModified = canBeModified;
        // Needs m_result set first, since MakeExpandable reads m_result without a null check.
        MakeExpandable();
    }

    /// <summary>
    /// Gets a value indicating whether to include the private scope section for variables.
    /// </summary>
    /// <returns><c>true</c> to include the private scope; <c>false</c> otherwise.</returns>
    public bool IncludePrivateScope { get; set; } = INCLUDE_PRIVATE_SCOPE_DEFAULT;

    /// <summary>
    /// Gets the description, to be used as a tooltip when the item is in an error state.
    /// </summary>
    public string Description { get; protected set; } = string.Empty;

    /// <inheritdoc/>
    public bool CanExpand => (m_result?.CanExpand ?? false) && m_canExpand;

    /// <summary>
    /// Gets a value indicating whether the item is in an error state.
    /// </summary>
    public bool IsErrored { get; protected set; } = false;

    protected bool m_canExpand = true;

    /// <summary>
    /// Defines whether modifying the current result is allowed.
    /// </summary>
    protected bool m_canBeModified = true;

    protected abstract bool IsPrivate(IDebugExpressionResult result);
    protected abstract bool TryCreateItem(IDebugExpressionResult result, out ExpressionsViewItem<TResult>? item);

    /// <inheritdoc/>
    public virtual void Expand()
    {
        if (CanExpand && m_result is not null)
        {
            try
            {
                // Expanding may throw; the catch below turns that into an error row with the
                // message as its tooltip.
                var expanded = m_result.Expand();
                if (expanded.Any())
                {
                    // Clears the placeholder child added by MakeExpandable, along with any
                    // children from an earlier expansion.
                    Children.Clear();

                    ExpressionViewItem? privateScope = null;
                    if (IncludePrivateScope)
                    {
                        // The private scope node is added first even when no private children turn
                        // up, so it can stay empty.
                        privateScope = CreatePrivateScope(m_privateScopeMarker);
                        Children.Add(privateScope);
                    }

                    foreach (var child in expanded)
                    {
                        if (TryCreateItem(child, out var item))
                        {
                            // Children take this item's setting, so the whole subtree keeps or
                            // drops private scopes together.
                            item!.IncludePrivateScope = IncludePrivateScope;

                            if (IsPrivate(child))
                            {
                                // With IncludePrivateScope off, privateScope is null and private
                                // children are dropped.
                                privateScope?.Children.Add(item);
                            }
                            else
                            {
                                Children.Add(item);
                            }
                        }
                    }

                    m_hasExpandedCache = true;
                    // Stays collapsed if every child was rejected by TryCreateItem.
                    Expanded = Children.Any();
                }
                else if (m_hasExpandedCache)
                {
                    Expanded = Children.Any();
                }
                else
                {
                    // A first expansion that returns nothing marks the item as errored and removes
                    // its expander.
                    SetError();
                }
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
    }

    /// <inheritdoc/>
    public virtual void Collapse()
    {
        if (m_canExpand)
        {
            // Puts back the single placeholder child, so the next expansion reloads children from
            // the result.
            MakeExpandable();
        }
        else
        {
            ClearExpandable();
        }
    }

    public virtual void SetResult(TResult result, bool isModified)
    {
        (m_result, m_isModified) = (result, isModified);
        // Resetting drops any children, so they are rebuilt from the new result on the next
        // expansion.
        MakeExpandable();
    }

    public virtual void SetError()
    {
        IsErrored = true;
        SetIcon(m_errorMarker);
        // An errored row shows no stale value or type.
        SetValueAndType(string.Empty, string.Empty);
        ClearExpandable();
    }

    public virtual void SetError(string message)
    {
        Description = message;
        SetError();
    }

    public virtual void Freeze()
    {
        // After debugging stops, values are no longer live, so the row shows the unset marker and
        // cannot expand.
        SetIcon(m_unsetMarker);
        ClearExpandable();
    }

    /// <inheritdoc/>
    public override void UpdateTheme()
    {
        var theme = ThemeRegistry.ActiveTheme;

        if (theme.TryGetIcon("editor.consoles.expressions.unsetMarker", out var icon, IconStyle.Default, IconSize.Compact))
        {
            m_unsetMarker = icon;
        }

        if (theme.TryGetIcon("editor.consoles.expressions.okMarker", out icon, IconStyle.Default, IconSize.Compact))
        {
            m_okMarker = icon;
        }

        if (theme.TryGetIcon("editor.consoles.expressions.modifiedMarker", out icon, IconStyle.Default, IconSize.Compact))
        {
            m_modifiedMarker = icon;
        }

        if (theme.TryGetIcon("editor.consoles.expressions.errorMarker", out icon, IconStyle.Default, IconSize.Compact))
        {
            m_errorMarker = icon;
        }

        if (theme.TryGetIcon("editor.consoles.expressions.privateScope", out icon, IconStyle.Default, IconSize.Compact))
        {
            m_privateScopeMarker = icon;
        }

        if (theme.TryGetIcon("editor.consoles.expressions.staticScope", out icon, IconStyle.Default, IconSize.Compact))
        {
            m_staticScopeMarker = icon;
        }

        // Items without a result, such as scope headers, keep whatever icon they were given.
        if (m_result is not null)
        {
            SetIcon(m_isModified && m_canBeModified ? m_modifiedMarker : m_okMarker);
        }
    }

    public string GetValueRepr() => Values[2] as string ?? string.Empty;

    protected string GetExpressionString() => Values[1] as string ?? string.Empty;

    protected void SetIcon(Icon? icon) => Values[0] = icon;

    protected void SetExpressionString(string expression) => Values[1] = expression;

    protected void SetValueAndType(ExecVariable variable)
    {
        SetValueAndType(variable.GetValueRepr(), variable.Id.TypeIdentifier);
    }

    protected void SetValueAndType(string? valueRepr, string? typeRepr)
    {
        // Only the first line fits a grid row; a multi-line value shows just its opening line.
        Values[2] = valueRepr?.FirstLine() ?? string.Empty;
        Values[3] = typeRepr ?? string.Empty;
    }

    private void MakeExpandable()
    {
        // Removes old children first, so at most one placeholder child exists.
        ClearExpandable();

        if (m_result!.CanExpand)
        {
            m_canExpand = true;
            // An empty placeholder child makes the tree draw an expander before the real children
            // are loaded.
            Children.Add(new TreeGridItem());
        }
    }

    private void ClearExpandable()
    {
        Children.Clear();
        m_canExpand = false;
        Expanded = false;
    }

    public IEnumerable<IExpressionsViewItem<TResult>> Expandables => Children.OfType<IExpressionsViewItem<TResult>>();
    public abstract bool IsSameExpandable(IExpandable<IExpressionsViewItem<TResult>> other);
}
