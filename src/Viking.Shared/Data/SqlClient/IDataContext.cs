/*
 * Provides DataConnection instances, either freshly created or held as a settable current
 * connection.
 */
namespace Viking.Data.SqlClient
{
    public interface IDataContext
    {
        DataConnection CreateConnection();
        DataConnection DataConnection { get; set; } 
    }
}
