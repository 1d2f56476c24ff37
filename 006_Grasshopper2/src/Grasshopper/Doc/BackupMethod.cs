namespace Grasshopper.Doc
{
    /// <summary>
    /// Default is -1 so it can never collide with a concrete method and defers to the Preferences
    /// value.
    /// </summary>
    public enum BackupMethod
    {
        /// <summary>
        /// Use 'Default' to specify that Grasshopper should use the current Preferences value.
        /// </summary>
        Default = -1,
        /// <summary>
        /// Use 'None' to specify that Grasshopper should not make any backups at all.
        /// </summary>
        None = 0,
        /// <summary>
        /// Use 'ChildFolder' to specify that Grasshopper should place all backups in a child folder.
        /// </summary>
        ChildFolder = 1,
        /// <summary>
        /// Use 'SameFolder' to specify that Grasshopper should place backups in the same folder.
        /// </summary>
        SameFolder = 2,
        /// <summary>
        /// Use 'UserFolder' to specify that Grasshopper should place backups in the Grasshopper\AutoSave folder.
        /// </summary>
        UserFolder = 3,
    }
}
