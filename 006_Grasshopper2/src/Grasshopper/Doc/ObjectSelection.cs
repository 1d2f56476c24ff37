namespace Grasshopper.Doc
{
    public enum ObjectSelection
    {
        Unselected,
        Selected
    }
}
