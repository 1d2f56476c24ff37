/*
 * Event delegate shapes: a sender with arguments, or the aspect alone.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public delegate void AspectEventHandler<TSender, TArgs>(TSender sender, TArgs args);

public delegate void AspectEventHandler<TAspect>(TAspect aspect);
