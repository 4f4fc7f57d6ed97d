/*
 * Writes a DataTable to a delimited text file using the separator, quote and line-end tokens from
 * CsvSettings: an optional header row of column names, then one line per DataRow. The short
 * overload writes headers, passes true for ignoreRightNullValues and quotes no column.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Viking.Data.CSV
{
    public static class CsvBuilder
    {
        public static void CreateCsvFile(DataTable dt, string filepath)
        {
            CreateCsvFile(dt, filepath, true, true, null);
        }

        public static void CreateCsvFile(DataTable dt, string filepath, bool writeHeaders, bool ignoreRightNullValues, string[] quotedFields)
        {
            StringBuilder sb = null;

            // Append is false, so an existing file is overwritten; Encoding.Default is the system
            // ANSI code page on .NET Framework.
            using (StreamWriter sw = new StreamWriter(filepath, false, Encoding.Default))
            {
                if (writeHeaders)
                {
                    sb = new StringBuilder();
                    foreach (DataColumn dataColumn in dt.Columns)
                    {
                        sb.AppendFormat("{0}{1}", dataColumn.ColumnName, CsvSettings.CellToken);
                    }
                    // Each name was followed by a separator, so trailing separators are trimmed
                    // before the line end is added.
                    sw.Write(sb.ToString().TrimEnd(CsvSettings.CellToken) + CsvSettings.EndOfLineToken);
                }
                foreach (DataRow dataRow in dt.Rows)
                {
                    int nbemptyvalues = 0;
                    // When ignoreRightNullValues is false, trailing DBNull cells are counted from
                    // the right and left out: a row [A, DBNull, DBNull] gives nbemptyvalues 2 and
                    // writes just A. When true, every cell is written.
                    if (!ignoreRightNullValues)
                    {
                        for (int i = dataRow.ItemArray.Length - 1; i >= 0; i--)
                        {
                            if (!(dataRow.ItemArray[i] is DBNull)) break;
                            nbemptyvalues++;
                        }
                    }
                    sb = new StringBuilder();
                    for (int i = 0; i < dataRow.ItemArray.Length - nbemptyvalues; i++)
                    {
                        string dataItem = null;
                        if (dataRow.ItemArray[i] is DBNull)
                        {
                            // A DBNull cell writes only its separator, leaving an empty field.
                            sb.Append(CsvSettings.CellToken.ToString());
                        }
                        else
                        {
                            // Quote tokens inside a value are always doubled, even when the column
                            // is not wrapped in quotes, so a"b becomes a""b.
                            dataItem = dataRow.ItemArray[i].ToString().Replace(CsvSettings.StringToken.ToString(), CsvSettings.StringToken.ToString() + CsvSettings.StringToken.ToString());
                            string quote_format = "{0}"+CsvSettings.CellToken.ToString();
                            if (quotedFields != null)
                            {
                                foreach (string str in quotedFields)
                                {
                                    // Column names match quotedFields entries case-insensitively;
                                    // a match wraps the value in quote tokens before its
                                    // separator.
                                    if (dt.Columns[i].ColumnName.ToUpper() == str.ToUpper())
                                        quote_format = CsvSettings.StringToken.ToString() + "{0}" + CsvSettings.StringToken.ToString() + CsvSettings.CellToken.ToString();
                                }
                            }
                            sb.AppendFormat(quote_format, dataItem);
                        }
                    }
                    // Remove tailling ';'
                    if (sb.Length > 0)
                        sb.Remove(sb.Length - 1, 1);
                    sw.Write(sb.ToString() + CsvSettings.EndOfLineToken);
                }
            }
        }
    }
}
