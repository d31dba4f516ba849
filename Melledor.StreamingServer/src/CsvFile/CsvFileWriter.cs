using System;
using System.Collections.Generic;
using System.IO;

namespace CsvFile
{
    /// <summary>
    /// Writes rows of Delimiter-separated fields, one line per row. A field holding the delimiter,
    /// the quote or a line break is written in quotes, with its quotes doubled.
    /// </summary>
    public class CsvFileWriter : CsvFileCommon, IDisposable
    {
        private readonly StreamWriter _writer;

        public CsvFileWriter(Stream stream)
        {
            _writer = new StreamWriter(stream);
        }

        public void WriteRow(List<string> columns)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0)
                    _writer.Write(Delimiter);
                string column = columns[i] ?? String.Empty;
                if (column.IndexOfAny(SpecialChars) != -1)
                    column = Quote + column.Replace(Quote.ToString(), new string(Quote, 2)) + Quote;
                _writer.Write(column);
            }
            _writer.WriteLine();
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
