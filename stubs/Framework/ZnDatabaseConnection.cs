// Stand-in for the maker's ZnDatabaseConnection framework (RunSqlCommon on PostgreSQL, ini reader, progress bar); not the real library.
using Npgsql;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZnDatabaseConnection
{
    public class RunSqlCommon
    {
        /// <summary>连接串：环境变量 ZENBERIO_DB，缺省为本机</summary>
        public static string _connectionString = Environment.GetEnvironmentVariable("ZENBERIO_DB")
            ?? "Host=127.0.0.1;Port=54329;Username=postgres;Database=zenberio";

        public DataTable GetDataTableSql(string sql, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            using (NpgsqlConnection cn = new NpgsqlConnection(_connectionString))
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(sql, cn) { MissingSchemaAction = MissingSchemaAction.AddWithKey })
            {
                da.Fill(dt);
            }
            return dt;
        }

        public int RunSql(string sql)
        {
            using (NpgsqlConnection cn = new NpgsqlConnection(_connectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, cn))
            {
                cn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>把行插入它所属的表</summary>
        public int RunDataAdd(DataRow row)
        {
            DataColumn[] cols = row.Table.Columns.Cast<DataColumn>().Where(c => row[c] != DBNull.Value).ToArray();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", row.Table.TableName,
                string.Join(",", cols.Select(c => c.ColumnName)), string.Join(",", cols.Select(c => "@p" + c.Ordinal)));
            return Execute(row, sql, cols, new DataColumn[0]);
        }

        /// <summary>按主键更新行中改过的列</summary>
        public int RunDataEdit(DataRow row)
        {
            bool hasOriginal = row.HasVersion(DataRowVersion.Original);
            DataColumn[] cols = row.Table.Columns.Cast<DataColumn>()
                .Where(c => !hasOriginal || !Equals(row[c, DataRowVersion.Original], row[c])).ToArray();
            DataColumn[] keys = row.Table.PrimaryKey;
            if (cols.Length == 0 || keys.Length == 0)
            {
                return 0;
            }
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", row.Table.TableName,
                string.Join(",", cols.Select(c => c.ColumnName + "=@p" + c.Ordinal)),
                string.Join(" AND ", keys.Select(c => c.ColumnName + "=@k" + c.Ordinal)));
            return Execute(row, sql, cols, keys);
        }

        private int Execute(DataRow row, string sql, DataColumn[] cols, DataColumn[] keys)
        {
            DataRowVersion keyVersion = row.HasVersion(DataRowVersion.Original) ? DataRowVersion.Original : DataRowVersion.Current;
            using (NpgsqlConnection cn = new NpgsqlConnection(_connectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, cn))
            {
                foreach (DataColumn c in cols)
                {
                    cmd.Parameters.AddWithValue("p" + c.Ordinal, row[c]);
                }
                foreach (DataColumn c in keys)
                {
                    cmd.Parameters.AddWithValue("k" + c.Ordinal, row[c, keyVersion]);
                }
                cn.Open();
                int n = cmd.ExecuteNonQuery();
                row.AcceptChanges();
                return n;
            }
        }
    }
}

namespace ZnDatabaseConnection.ZnPub
{
    public class ZnRw
    {
        /// <summary>读取程序目录下 ini 文件中 KEY=VALUE 的值</summary>
        public string IniReadN(string file, string key, string defaultValue)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0 && line.Substring(0, i).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(i + 1).Trim();
                    }
                }
            }
            return defaultValue;
        }
    }

    public static class DataPublic
    {
        public static readonly ZnRw _znrw = new ZnRw();
    }
}

namespace ZnDatabaseConnection.ZnProgressBar
{
    /// <summary>进度条窗口：PtValue 显示进度，到 100 关闭</summary>
    public class MyProgressBar : Form
    {
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Fill };

        public MyProgressBar()
        {
            Text = "下载中…";
            Width = 360;
            Height = 80;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_bar);
        }

        public void PtValue(int value)
        {
            if (value >= 100)
            {
                Dispose();
                return;
            }
            if (!Visible)
            {
                Show();
            }
            _bar.Value = Math.Max(0, value);
            Application.DoEvents();
        }
    }
}
