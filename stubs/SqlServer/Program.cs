// Stand-in for SQL Server, which these machines can't have. It listens on 127.0.0.1, speaks the
// part of TDS 7.4 that SqlClient uses for intelliPaper.DB's calls (see TdsSession.cs), and hands
// every statement to SQLite in one database file. A new database file is built from the schema
// file. Only the T-SQL forms that the project's SQL uses and SQLite reads otherwise are
// translated (Translate below); every other statement goes through as given.
//
// Usage: SqlServer <database file> <schema.sql> [port, default 1433]
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: SqlServer <database file> <schema.sql> [port]");
            return 2;
        }
        string connectionString = new SqliteConnectionStringBuilder { DataSource = args[0], Pooling = false }.ToString();
        int port = args.Length > 2 ? int.Parse(args[2]) : 1433;

        bool isNew = !File.Exists(args[0]);
        using (var db = new SqliteConnection(connectionString))
        {
            db.Open();
            using var cmd = db.CreateCommand();
            if (isNew)
            {
                Translate(cmd, File.ReadAllText(args[1]));
                cmd.ExecuteNonQuery();
            }
            // WAL lets one connection write while another holds a read transaction open.
            cmd.CommandText = "PRAGMA journal_mode=WAL";
            cmd.Parameters.Clear();
            cmd.ExecuteNonQuery();
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, database {1}", port, args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, connectionString).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Sets the command's text to the SQLite form of a T-SQL statement.</summary>
    public static void Translate(SqliteCommand cmd, string sql)
    {
        Match pkeys = Regex.Match(sql, @"^\s*sp_pkeys\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        if (pkeys.Success)
        {
            // SQL Server's column order; the caller reads COLUMN_NAME at index 3.
            sql = "select null as TABLE_QUALIFIER, 'dbo' as TABLE_OWNER, @pkeys_table as TABLE_NAME, name as COLUMN_NAME, pk as KEY_SEQ, 'PK_' || @pkeys_table as PK_NAME from pragma_table_info(@pkeys_table) where pk > 0 order by pk";
            cmd.Parameters.AddWithValue("@pkeys_table", pkeys.Groups[1].Value);
        }
        sql = Regex.Replace(sql, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"^(\s*delete)\s+(?!from\b)", "$1 from ", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)\s+primary\s+key\b", "integer primary key autoincrement", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bnvarchar\s*\(\s*max\s*\)", "nvarchar", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "(datetime('now','localtime'))", RegexOptions.IgnoreCase);
        cmd.CommandText = sql;
    }
}
