using System;
using System.IO;
using Mono.Data.Sqlite;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    internal static class Repository
    {
        /// <summary>The checkout's top folder, above tests/bin/...</summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>Runs SQL against an Innovator database file; answers the first value</summary>
        internal static object Sql(string file, string sql)
        {
            using (SqliteConnection db = new SqliteConnection("Data Source=" + file))
            using (SqliteCommand command = db.CreateCommand())
            {
                db.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }
}
