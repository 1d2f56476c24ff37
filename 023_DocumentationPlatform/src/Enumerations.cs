namespace DocumentationPlatform
{
    /// <summary>
    /// Expresses the process state of a content item.
    /// </summary>
    public enum ProcessState
    {
        Create,
        Write,
        Proof,
        Review,
        Finished,
        Rewrite,
        Postpone
    }

    /// <summary>
    /// Field a search can match against.
    /// </summary>
    enum SearchField
    {
        Name,
        Keys,
        Text
    }

    /// <summary>
    /// Grammatical class of a term; Unspecified comes first so it is the default value.
    /// </summary>
    public enum WordClass
    {
        Unspecified, 
        Noun, 
        Verb, 
        Adjective
    }

    /// <summary>
    /// Kinds of content item the platform holds.
    /// </summary>
    enum ContentKind
    {
        Term, 
        Spec,   
        Topic,   
    }
}
