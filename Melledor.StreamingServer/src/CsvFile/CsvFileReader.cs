using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CsvFile
{
    /// <summary>
    /// Reads rows of Delimiter-separated fields. A field starting with Quote runs to the next
    /// single Quote and may hold the delimiter; a doubled Quote inside it stands for one Quote.
    /// </summary>
    public class CsvFileReader : CsvFileCommon, IDisposable
    {
        private readonly StreamReader _reader;

        /// <param name="emptyLineBehavior">NoColumns, the only behavior: an empty line reads as a row without columns.</param>
        public CsvFileReader(Stream stream, EmptyLineBehavior emptyLineBehavior)
        {
            _reader = new StreamReader(stream);
        }

        /// <summary>
        /// Reads the next line into columns (cleared first).
        /// </summary>
        /// <returns>False at the end of the data.</returns>
        public bool ReadRow(List<string> columns)
        {
            string line = _reader.ReadLine();
            if (line == null)
                return false;
            columns.Clear();
            if (line.Length == 0)
                return true;

            int pos = 0;
            while (true)
            {
                StringBuilder field = new StringBuilder();
                if (pos < line.Length && line[pos] == Quote)
                {
                    pos++;
                    while (pos < line.Length)
                    {
                        if (line[pos] == Quote)
                        {
                            if (pos + 1 < line.Length && line[pos + 1] == Quote)
                                pos++;
                            else
                                break;
                        }
                        field.Append(line[pos++]);
                    }
                    // Skip the closing quote; any text after it up to the delimiter is kept.
                    pos++;
                }
                while (pos < line.Length && line[pos] != Delimiter)
                    field.Append(line[pos++]);
                columns.Add(field.ToString());
                if (pos >= line.Length)
                    return true;
                // Step over the delimiter; a delimiter at the end gives a last, empty column.
                pos++;
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
