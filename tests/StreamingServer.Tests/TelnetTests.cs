using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvFile;
using Xunit;

namespace StreamingServer.Tests
{
    public class TelnetTests
    {
        [Fact]
        public void CsvReaderKeepsQuotedDelimitersAndDoubledQuotes()
        {
            using (CsvFileReader reader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes("admin|\"a|b\"|\"pa\"\"ss\"|")), EmptyLineBehavior.NoColumns))
            {
                reader.Delimiter = '|';
                List<string> fields = new List<string>();
                Assert.True(reader.ReadRow(fields));
                Assert.Equal(new[] { "admin", "a|b", "pa\"ss", "" }, fields);
                Assert.False(reader.ReadRow(fields));
            }
        }
    }
}
