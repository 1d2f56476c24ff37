namespace Grasshopper.Doc
{
    public enum ObjectRelevance
    {
        Primary,
        Auxiliary,
    }
}
