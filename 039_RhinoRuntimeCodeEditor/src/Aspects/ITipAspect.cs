/*
 * Declares a tip that raises property-change notifications. Flags tell whether a tip, extra text
 * and a link are present, alongside the tip's kind, header, main text, extra text, link caption
 * and link address.
 */
using System;
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;


public interface ITipAspect : IAspect, INotifyPropertyChanged
{
    public bool HasTip { get; }
    public bool HasMore { get; }
    public bool HasLink { get; }

    MessageKind TipKind { get; }
    public string TipHeader { get; }
    string TipText { get; }
    string TipMoreText { get; }
    string TipLinkText { get; }
    Uri TipLinkUri { get; }
}
