/*
 * Reads a .csv file one record at a time, splitting on the CsvSettings separator and rejoining
 * quoted fields that span separators or lines. ExecuteReader must run first: it asks the ODBC text
 * driver for the row and column counts, then loads every physical line into memory. Read then
 * walks those lines, builds the current row and pads it with nulls up to the column count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;

namespace Viking.Data.CSV
{
    public sealed class CsvReader
    {
        private string directory;
        private string tablename;

        private List<string> lines;
        private int currentLine;

        private bool isClosed;
        private List<string> currentRowContent = null;

        private int rowCount;
        private int columnCount;

        public CsvReader(string directory, string tablename)
        {
            // Trailing backslashes are trimmed because one is added again when the file path is
            // built.
            this.directory = directory.TrimEnd('\\');
            this.tablename = tablename;
            this.isClosed = true;
        }

        public void ExecuteReader()
        {
            string ConnexionString;
            OdbcCommand command = new OdbcCommand();
            DataTable dataTable;
            DataRow[] dataRows;
            string currentLineContent;

            ConnexionString = string.Format("Driver={{Microsoft Text Driver (*.txt; *.csv)}};Dbq={0};Extensions=asc,csv,tab,txt;", directory);
            command.Connection = new OdbcConnection(ConnexionString);
            command.Connection.Open();

            //On récupère le nombre de lignes
            command.CommandText = string.Format("SELECT COUNT(*) AS RES FROM [{0}.csv]", tablename.Replace("]", string.Empty));
            // The table name has ']' removed so it cannot end the bracketed identifier early.
            rowCount = int.Parse(command.ExecuteScalar().ToString());

            dataTable = command.Connection.GetSchema("Columns");
            // Single quotes are doubled for the Select filter; the number of matching schema rows
            // becomes FieldCount.
            dataRows = dataTable.Select(string.Format("TABLE_NAME = '{0}.csv'", tablename.Replace("'", "''")));
            columnCount = dataRows.Length;

            command.Connection.Close();

            //On lit toutes les lignes du fichier.
            lines = new List<string>();
            // All lines are kept, including any header, so the first Read returns the file's first
            // line.
            using (StreamReader sr = new StreamReader(directory + "\\" + tablename + ".csv", Encoding.Default))
            {
                while ((currentLineContent = sr.ReadLine()) != null)
                {
                    lines.Add(currentLineContent);
                }
            }

            this.isClosed = false;
            this.currentLine = 0;
        }

        public bool HasRows
        {
            get { return lines.Count > 0; }
        }

        public int RecordsAffected
        {
            get { return rowCount; }
        }

        public int FieldCount
        {
            get { return columnCount; }
        }

        public bool IsClosed
        {
            get { return isClosed; }
        }

        public string[] CurrentRow
        {
            get
            {
                // After a Read that returned false, this gives an empty array rather than
                // throwing.
                if (currentRowContent == null) throw new InvalidOperationException("Vous devez effectuer un Read() pour lire une ligne avant de pouvoir accéder à cette propriétée.");
                return currentRowContent.ToArray();
            }
        }

        public bool Read()
        {
            currentRowContent = new List<string>();
            if (currentLine >= lines.Count) return false;
            string[] lineItems = lines[currentLine].Split(CsvSettings.CellToken);
            string content;

            for (int i = 0; i < lineItems.Length; i++)
            {
                content = lineItems[i];
                // Unquoted fields are taken as they are, with an empty field stored as null.
                if (!content.StartsWith(CsvSettings.StringToken.ToString()))
                {
                    if (content == string.Empty)
                        currentRowContent.Add(null);
                    else
                        currentRowContent.Add(content);
                    continue;
                }

                string line = content;
                // Counts quote tokens at the end of the field after its opening one; an even count
                // means the field is still open. "a gives 0 and "a"" gives 2, so the next piece is
                // appended; "a,b" gives 1 and the field ends.
                while ((content.Length - 1 - content.Substring(1).TrimEnd(CsvSettings.StringToken).Length) % 2 == 0) // un nombre impair de guillemets termine le champ
                {
                    i++;
                    // Past the last piece, the field continues on the next stored line: the
                    // end-of-line token replaces the line break and currentLine advances, so that
                    // line is not read again as its own record.
                    if (i == lineItems.Length)
                    {
                        currentLine++;
                        i = 0;
                        lineItems = lines[currentLine].Split(CsvSettings.CellToken);
                        line = CsvSettings.EndOfLineToken + lineItems[i];
                    }
                    else if (i > 0)
                        line = CsvSettings.CellToken + lineItems[i];
                    else
                        line = lineItems[i];
                    content += line;
                }

                // Drops the outer quote tokens and turns each doubled quote back into one.
                content = content.Substring(1, content.Length - 2).Replace(CsvSettings.StringToken.ToString() + CsvSettings.StringToken.ToString(), CsvSettings.StringToken.ToString());

                currentRowContent.Add(content);
            }

            int addcount = currentRowContent.Count;
            // Short rows are padded with nulls to FieldCount; longer rows keep all their fields.
            while (addcount < FieldCount)
            {
                currentRowContent.Add(null);
                addcount++;
            }

            currentLine++;
            return true;
        }

        public void Close()
        {
            // Only sets the flag; Read does not check it.
            this.isClosed = true;
        }
    }
}
