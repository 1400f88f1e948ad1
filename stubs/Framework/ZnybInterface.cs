// Stand-in for the maker's ZnybInterface host screens (LoadMenu, FrmShowGrid, Frm医保信息下载, FrmYbsfxmdm),
// znproc's FkfssetClass and DockPanelSuite's DockPanel (not served by NuGet); plain Windows Forms, not the real libraries.
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ZnDatabaseConnection;

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>停靠面板：普通面板</summary>
    public class DockPanel : Panel
    {
    }
}

namespace znproc.MyClass
{
    /// <summary>接口设置（按接口名称）</summary>
    public class FkfssetClass
    {
        public FkfssetClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace ZnybInterface.MainClass
{
    public static class LoadMenu
    {
        /// <summary>宿主的停靠面板</summary>
        public static DockPanel _dockPanel;
        private static readonly Dictionary<string, Form> _forms = new Dictionary<string, Form>();

        /// <summary>在停靠面板中显示窗体，每个 key 一个</summary>
        public static void LoadDockForm(Form frm, string key)
        {
            if (_forms.TryGetValue(key, out Form old) && !old.IsDisposed)
            {
                frm.Dispose();
                old.BringToFront();
                return;
            }
            _forms[key] = frm;
            if (_dockPanel != null)
            {
                frm.TopLevel = false;
                frm.FormBorderStyle = FormBorderStyle.None;
                frm.Dock = DockStyle.Fill;
                _dockPanel.Controls.Add(frm);
            }
            frm.Show();
            frm.BringToFront();
        }
    }
}

namespace ZnybInterface.MainFrm
{
    public delegate void DownloadHandler(ref DataTable dt, string lb);

    /// <summary>表格显示；选中一行后 _drRun 为该行，返回 OK</summary>
    public class FrmShowGrid : Form
    {
        public DataRow _drRun;
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public FrmShowGrid(string title, DataTable dt, Dictionary<string, string> captions)
        {
            Text = title;
            Width = 900;
            Height = 500;
            Button bOk = new Button { Text = "确定", Dock = DockStyle.Bottom };
            bOk.Click += (s, e) => Choose();
            _grid.CellDoubleClick += (s, e) => Choose();
            Controls.Add(_grid);
            Controls.Add(bOk);
            _grid.DataBindingComplete += (s, e) =>
            {
                foreach (KeyValuePair<string, string> item in captions)
                {
                    if (_grid.Columns.Contains(item.Key))
                    {
                        _grid.Columns[item.Key].HeaderText = item.Value;
                    }
                }
            };
            _grid.DataSource = dt;
        }

        private void Choose()
        {
            if (_grid.CurrentRow?.DataBoundItem is DataRowView drv)
            {
                _drRun = drv.Row;
                DialogResult = DialogResult.OK;
            }
        }
    }

    /// <summary>医保信息下载：显示本地表，下载后替换 where 条件下的行</summary>
    public class Frm医保信息下载 : Form
    {
        private static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly string _table;
        private readonly string _where;
        private readonly DownloadHandler _download;
        private readonly string _lb;

        public Frm医保信息下载(string title, string table, string where, DownloadHandler download, string lb)
        {
            Text = title;
            _table = table;
            _where = where;
            _download = download;
            _lb = lb;
            Button bDown = new Button { Text = "下载", Dock = DockStyle.Top };
            bDown.Click += (s, e) => Download();
            Controls.Add(_grid);
            Controls.Add(bDown);
            Reload();
        }

        private void Reload()
        {
            _grid.DataSource = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM {0} WHERE {1}", _table, _where), _table);
        }

        private void Download()
        {
            DataTable dt = ((DataTable)_grid.DataSource).Clone();
            _download(ref dt, _lb);
            if (dt.Rows.Count > 0)
            {
                _runsqlcommon.RunSql(string.Format("DELETE FROM {0} WHERE {1}", _table, _where));
                foreach (DataRow dr in dt.Rows)
                {
                    _runsqlcommon.RunDataAdd(dr);
                }
            }
            Reload();
        }
    }

    /// <summary>医保项目对码：按编码、名称、拼音码列出，拼音码可检索</summary>
    public class FrmYbsfxmdm : Form
    {
        private static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly TextBox _search = new TextBox { Dock = DockStyle.Top };
        private readonly string _sql;

        public FrmYbsfxmdm(string table, string code, string name, string pinyin, znproc.MyClass.FkfssetClass setting)
        {
            Text = "医保三目对码 " + setting.Name;
            _sql = string.Format("SELECT {0},{1},{2} FROM {3} WHERE UPPER({2}) LIKE '%{{0}}%' ORDER BY {0}", code, name, pinyin, table);
            _search.TextChanged += (s, e) => Search(table);
            Controls.Add(_grid);
            Controls.Add(_search);
            Search(table);
        }

        private void Search(string table)
        {
            _grid.DataSource = _runsqlcommon.GetDataTableSql(string.Format(_sql, _search.Text.Trim().ToUpper().Replace("'", "''")), table);
        }
    }
}
