// Stand-in for the SAP MaxDB ADO.NET provider (MaxDB.Data): SAP MaxDB does not run here, so the
// connection goes to a PostgreSQL server with the same Server, Database, User Id and Password,
// through unixODBC's "PostgreSQL Unicode" driver.
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace MaxDB.Data
{
    public class MaxDBConnection : DbConnection
    {
        private readonly OdbcConnection odbc;

        public MaxDBConnection(string connectionString)
        {
            var maxdb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            odbc = new OdbcConnection("Driver={PostgreSQL Unicode};Server=" + maxdb["Server"] + ";Database=" + maxdb["Database"]
                + ";Uid=" + maxdb["User Id"] + ";Pwd=" + maxdb["Password"] + ";ByteaAsLongVarBinary=1");
        }

        public override string ConnectionString { get { return odbc.ConnectionString; } set { odbc.ConnectionString = value; } }
        public override string Database { get { return odbc.Database; } }
        public override string DataSource { get { return odbc.DataSource; } }
        public override string ServerVersion { get { return odbc.ServerVersion; } }
        public override ConnectionState State { get { return odbc.State; } }
        public override void ChangeDatabase(string databaseName) { odbc.ChangeDatabase(databaseName); }
        public override void Open() { odbc.Open(); }
        public override void Close() { odbc.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return odbc.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return odbc.CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                odbc.Dispose();
            base.Dispose(disposing);
        }
    }
}
