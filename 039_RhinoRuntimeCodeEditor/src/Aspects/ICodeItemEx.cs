/*
 * Extends a code item with its edit context, tagged with three proxied interfaces.
 */
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ICodeItemEx : ICodeItem
{
	[ProxyInterface(typeof(IEditableItem), typeof(IOverlayItem), typeof(IPreviewItem))]
	ICodeEditContext Editor { get; }
}
