/*
 * Checks the CSV text CsvBuilder writes for a three-row table holding quotes and nulls: semicolon
 * separators, CRLF line ends and doubled inner quotes.
 */
using System;
using System.Data;
using System.IO;
using Viking.Data.CSV;
using Xunit;

namespace Viking.Tests
{
    public class CsvBuilderTests
    {
        private static DataTable CreateTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Note", typeof(string));
            dt.Rows.Add(1, "Say \"hi\"", "x");
            dt.Rows.Add(2, DBNull.Value, "y");
            dt.Rows.Add(3, "Bob", DBNull.Value);
            return dt;
        }

        [Fact]
        public void WritesHeaderCellsAndQuotedFields()
        {
            string path = Path.GetTempFileName();
            // Name is quoted although it is listed as NAME, so the column list matches
            // case-insensitively; null cells are written empty and unquoted.
            CsvBuilder.CreateCsvFile(CreateTable(), path, true, true, new[] { "NAME" });

            Assert.Equal("Id;Name;Note\r\n1;\"Say \"\"hi\"\"\";x\r\n2;;y\r\n3;\"Bob\";\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void DropsTrailingNullCellsWhenAsked()
        {
            string path = Path.GetTempFileName();
            // Row 3 ends after Bob, because its trailing null Note and that cell's separator are
            // dropped, while row 2's null in the middle stays as an empty field.
            CsvBuilder.CreateCsvFile(CreateTable(), path, false, false, null);

            Assert.Equal("1;Say \"\"hi\"\";x\r\n2;;y\r\n3;Bob\r\n", File.ReadAllText(path));
        }
    }
}
