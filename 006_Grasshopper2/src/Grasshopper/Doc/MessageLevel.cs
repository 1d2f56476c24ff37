namespace Grasshopper.Doc
{
    /// <summary>
    /// Ordered by severity, so comparisons such as level &gt;= Warning hold.
    /// </summary>
    public enum MessageLevel
    {
        None = 0,      //Does not really exist.
        Remark = 1,    //May be console spam, but is generally a good thing.
        Warning = 2,   //Something isn't right, but we can compute without terminal error.
        Error = 3,     //We cannot compute. Everything is terrible.
    }
}
