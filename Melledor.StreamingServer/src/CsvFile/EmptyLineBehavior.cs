namespace CsvFile
{
    /// <summary>
    /// How CsvFileReader.ReadRow treats an empty line.
    /// </summary>
    public enum EmptyLineBehavior
    {
        /// <summary>
        /// An empty line is a row with no columns.
        /// </summary>
        NoColumns
    }
}
