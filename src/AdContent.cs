namespace RotatePart
{
    /// <summary>
    /// A value type. Copies still share the same imageBytes array.
    /// </summary>
    public struct AdContent
    {
        public string url;
        public byte[] imageBytes;
    }
}
