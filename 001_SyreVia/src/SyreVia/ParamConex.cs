namespace SyreVia
{
    /// <summary>
    /// Connection parameters handed to DataBase(ParamConex): Dsn, UserId and LogPass for ODBC,
    /// Server and Database for SQL Server and Oracle.
    /// </summary>
    public class ParamConex
    {
        public string Database { get; set; }
        public string Dbms { get; set; }
        public string LogPass { get; set; }
        public string Server { get; set; }
        public string UserId { get; set; }
        public string Dsn { get; set; }
    }
}
