namespace Rhino.Toolbars.IO.Structures
{
    /// <summary>
    /// What a container holds: a toolbar, a toolbar item or a panel.
    /// </summary>
    internal interface IToolbarOrPanel : IPluginDerivedNode
    {
    }
}
