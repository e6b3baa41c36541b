// Stand-in for SQL Server (System.Data.SqlClient), which cannot be had here: an ADO.NET provider that hands
// every command to SQLite through Mono's own Mono.Data.Sqlite provider, after rewriting the few pieces of
// T-SQL that LINQ to SQL sends and SQLite does not speak.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public sealed class Factory : DbProviderFactory
    {
        public static readonly Factory Instance = new Factory();

        /// <summary>
        /// Only connections are made here. SqlClientFactory also overrides CreateCommand,
        /// CreateParameter and the other factory methods, which this class leaves at
        /// DbProviderFactory's base versions.
        /// </summary>
        public override DbConnection CreateConnection() { return new Connection(); }
    }

    public class Connection : DbConnection
    {
        internal readonly DbConnection Inner = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
        internal readonly List<DbCommand> Commands = new List<DbCommand>();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        // SQLite keeps the file open while a command of the connection is undisposed; SQL Server's Close ends them all.
        public override void Close() { Commands.ForEach(c => c.Dispose()); Commands.Clear(); Inner.Close(); }
        protected override DbCommand CreateDbCommand() { return new Command { Connection = this }; }

        // LINQ to SQL checks that the transaction's Connection is the connection it was handed.
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new Transaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Close(); Inner.Dispose(); }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Dispose is not overridden, so disposing an uncommitted Transaction leaves the inner one as
    /// it was. SqlTransaction's Dispose rolls back an uncommitted transaction.
    /// </summary>
    public class Transaction : DbTransaction
    {
        readonly Connection connection;
        internal readonly DbTransaction Inner;

        public Transaction(Connection connection, DbTransaction inner) { this.connection = connection; Inner = inner; }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public class Command : DbCommand
    {
        Connection connection;
        Transaction transaction;
        DbCommand inner;

        public override string CommandText { get; set; }
        /// <summary>
        /// These start at 0 and never reach the inner command, while SqlCommand defaults to a
        /// 30-second timeout and CommandType.Text.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (Connection)value;
                inner = connection.Inner.CreateCommand();
                connection.Commands.Add(inner);
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (Transaction)value;
                inner.Transaction = transaction == null ? null : transaction.Inner;
            }
        }

        public override void Cancel() { inner.Cancel(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        public override int ExecuteNonQuery() { Prepare(); return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Prepare(); return inner.ExecuteScalar(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Prepare();
            return inner.ExecuteReader(behavior);
        }

        /// <summary>
        /// Here Prepare only rewrites CommandText for SQLite, and every Execute method runs it
        /// first. SqlCommand.Prepare instead creates a prepared statement on the server.
        /// </summary>
        public override void Prepare()
        {
            string sql = CommandText;
            // SELECT TOP (n) ...  ->  SELECT ... LIMIT n
            Match top = Regex.Match(sql, @"^SELECT TOP \((\d+)\) ");
            if (top.Success)
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            // the id of an inserted row
            sql = sql.Replace("\n\nSELECT CONVERT(Int,SCOPE_IDENTITY()) AS [value]", ";\nSELECT last_insert_rowid() AS [value]");
            inner.CommandText = sql;
        }
    }
}
