namespace DocumentationPlatform
{
    /// <summary>
    /// Paints the image described by <paramref name="description"/> to <paramref name="path"/>.
    /// </summary>
    public delegate bool PaintImage(string description, string path);
}
