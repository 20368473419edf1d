// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which exists on Windows only:
// off Windows the program's configuration (stubs/App.config) registers this factory and names it
// to the .bv reader in place of System.Data.OleDb. It answers "SELECT * FROM Name;" on the
// connection string's Data Source by handing the reading to mdbtools (mdb-schema for the column
// types, mdb-export for the rows).
// Members that the program doesn't call throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BoardViewer.Stubs
{
    public sealed class JetProviderFactory : DbProviderFactory
    {
        public static readonly JetProviderFactory Instance = new JetProviderFactory();

        public override DbConnection CreateConnection() => new JetConnection();

        public override DbCommand CreateCommand() => new JetCommand();
    }

    public sealed class JetConnection : DbConnection
    {
        public override string ConnectionString { get; set; }

        internal string FileName;

        public override void Open()
        {
            // Open only records the Data Source path and never touches the file, so a missing or
            // unreadable file fails later, when a command runs, as an InvalidOperationException
            // carrying the mdbtools message; the Jet provider fails in Open.
            FileName = (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"];
        }

        public override void Close() => throw new NotSupportedException();
        public override string Database => throw new NotSupportedException();
        public override string DataSource => throw new NotSupportedException();
        public override string ServerVersion => throw new NotSupportedException();
        public override ConnectionState State => throw new NotSupportedException();
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => throw new NotSupportedException();
    }

    public sealed class JetCommand : DbCommand
    {
        // Access's column types, as mdb-schema names them, and the types the Jet provider reads
        // them as.
        private static readonly Dictionary<string, Type> ColumnTypes = new Dictionary<string, Type>
        {
            { "Double", typeof(double) },
            { "Single", typeof(float) },
            { "Long Integer", typeof(int) },
            { "Integer", typeof(short) },
            { "Text", typeof(string) },
        };

        public override string CommandText { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var match = Regex.Match(CommandText, @"^\s*SELECT \* FROM (\w+);?\s*$", RegexOptions.IgnoreCase);
            // Only SELECT * FROM a single table name is read; any other text throws
            // NotSupportedException, where the Jet provider runs full Access SQL.
            if (!match.Success)
                throw new NotSupportedException(CommandText);

            var fileName = ((JetConnection)DbConnection).FileName;
            var tableName = match.Groups[1].Value;

            var types = new Dictionary<string, Type>();
            foreach (Match column in Regex.Matches(Run("mdb-schema", "-T", tableName, fileName, "access"), @"^\s*\[([^\]]+)\]\s+([A-Za-z ]+?)\s*(\(\d+\))?,?\s*$", RegexOptions.Multiline))
            {
                // Access types outside the table above, such as Yes/No or Date/Time, come back as
                // strings here, whereas the Jet provider gives bool and DateTime.
                types[column.Groups[1].Value] = ColumnTypes.TryGetValue(column.Groups[2].Value, out var type) ? type : typeof(string);
            }

            var rows = ParseCsv(Run("mdb-export", fileName, tableName));
            var table = new DataTable(tableName);
            foreach (var name in rows[0])
            {
                table.Columns.Add(name, types.TryGetValue(name, out var type) ? type : typeof(string));
            }
            for (var i = 1; i < rows.Count; i++)
            {
                var values = new object[table.Columns.Count];
                for (var j = 0; j < values.Length; j++)
                {
                    var text = rows[i][j];
                    values[j] = text == null || (text.Length == 0 && table.Columns[j].DataType != typeof(string))
                        ? DBNull.Value
                        : Convert.ChangeType(text, table.Columns[j].DataType, CultureInfo.InvariantCulture);
                }
                table.Rows.Add(values);
            }
            return table.CreateDataReader();
        }

        private static string Run(string program, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(program, string.Join(" ", Array.ConvertAll(arguments, a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + ": " + error.Trim());
                return output;
            }
        }

        /// <summary>
        /// mdb-export's CSV: fields separated by commas, text in double quotes with a quote
        /// doubled inside; an unquoted empty field is NULL (null here).
        /// </summary>
        private static List<string[]> ParseCsv(string csv)
        {
            var rows = new List<string[]>();
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, inQuotes = false;

            for (var i = 0; i < csv.Length; i++)
            {
                var c = csv[i];
                if (inQuotes)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"')
                        field.Append(csv[++i]);
                    else
                        inQuotes = false;
                }
                else if (c == '"')
                {
                    inQuotes = quoted = true;
                }
                else if (c == ',' || c == '\n')
                {
                    fields.Add(quoted || field.Length > 0 ? field.ToString() : null);
                    field.Clear();
                    quoted = false;
                    if (c == '\n')
                    {
                        rows.Add(fields.ToArray());
                        fields.Clear();
                    }
                }
                else if (c != '\r')
                {
                    field.Append(c);
                }
            }
            return rows;
        }

        public override int CommandTimeout { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override CommandType CommandType { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override bool DesignTimeVisible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override UpdateRowSource UpdatedRowSource { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction DbTransaction { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Cancel() => throw new NotSupportedException();
        public override int ExecuteNonQuery() => throw new NotSupportedException();
        public override object ExecuteScalar() => throw new NotSupportedException();
        public override void Prepare() => throw new NotSupportedException();
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();
    }
}
