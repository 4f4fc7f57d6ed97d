/*
 * Wraps common ADO.NET steps for a SqlCommand: adding typed parameters, turning Guids into a
 * quoted comma-separated string, and running a command to read one Guid, a column of Guids, or raw
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Viking.Data.SqlClient
{
    public static class DataHelper
    {
        public static void AddParameter(SqlCommand cmd, string parameterName, SqlDbType dbType, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, dbType);
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Each Guid is wrapped in single quotes and followed by a comma, then the last comma is
        /// cut, so two ids give 'id1','id2' and an empty list gives an empty string.
        /// </summary>
        public static string ToStringList(List<Guid> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Guid entityId in list)
            {
                sb.AppendFormat("'{0}',", entityId);
            }
            if (sb.Length > 0) sb.Remove(sb.Length - 1, 1); // remove trailing ','
            return sb.ToString();
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row; no rows (null) and SQL NULL
        /// (DBNull) both become Guid.Empty, and any other value is parsed from its string form.
        /// </summary>
        public static Guid GetGuid(SqlCommand cmd)
        {
            object result = cmd.ExecuteScalar();
            if (result != null && result != DBNull.Value) return new Guid(result.ToString());
            return Guid.Empty;
        }

        public static List<Guid> GetGuidList(SqlCommand cmd)
        {
            List<Guid> list = new List<Guid>();
            DataSet ds = new DataSet();
            using (SqlDataAdapter sda = new SqlDataAdapter())
            {
                sda.SelectCommand = cmd;
                sda.Fill(ds);
            }
            // Only the first column of the first result table is read, one Guid per row in row
            // order, with NULL cells turned into Guid.Empty.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string strId = dr[0].ToString();
                list.Add(dr[0] != DBNull.Value ? new Guid(strId) : Guid.Empty);
            }
            return list;
        }

        public static DataRowCollection GetDataRows(SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter sda = new SqlDataAdapter())
            {
                sda.SelectCommand = cmd;
                sda.Fill(ds);
            }
            return ds.Tables[0].Rows;
        }
    }
}
