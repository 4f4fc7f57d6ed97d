/*
 * Sets the CSV tokens: semicolon cell separators, double-quoted strings and CRLF row endings.
 */
namespace Viking.Data.CSV
{
    internal static class CsvSettings
    {
        public const char CellToken = ';';

        public const char StringToken = '\"';

        public const string EndOfLineToken = "\r\n";
    }
}
