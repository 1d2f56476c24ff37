/*
 * Diff-view handler that adds nothing to the shared WebView setup it inherits.
 */
using Eto.Forms;
using Eto.Mac.Forms.Controls;

using WebKit;

using Foundation;
using AppKit;
using Eto.Mac;

using Ed;
using Ed.Core;

namespace Ed.Eto.macOS;

public class EdDiffHandler : EdCommonHandler, EdDiff.IHandler
{
    public EdDiffHandler () {
    }
}
