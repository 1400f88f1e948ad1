/*
 * A dialog that reads a card for one medical category and hands the result back to its caller. The
 * category list comes from GZ_YBDMB rows with AAA100='AKA130'. 读卡 passes the selected code to
 * HisClass.Run1401 and shows the returned row as name/value pairs. 确定 copies that row into the
 * public _dr and closes with OK, so callers should read _dr only after ShowDialog returns OK.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ZenbeRio.MyClass;
using ZnCommon.ZnClass;

namespace ZenbeRio.MyFrm
{
    /// <summary>
    /// 参保人员信息查询：读卡（1401），确定后返回人员信息行
    /// </summary>
    public class Frm1_1参保人员信息查询 : Form
    {
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();
        /// <summary>
        /// The caller's result, set only by 确定. It is null if 确定 is pressed before any read, or
        /// after a read that returned null.
        /// </summary>
        public DataRow _dr;
        /// <summary>
        /// Holds the last row from Run1401 and is overwritten on every 读卡, including with null.
        /// </summary>
        private DataRow _drRead;
        private readonly ComboBox _cbYllb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly DataGridView _dgv = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public Frm1_1参保人员信息查询()
        {
            Text = "参保人员信息查询";
            Width = 480;
            Height = 460;
            StartPosition = FormStartPosition.CenterParent;

            // SelectedValue yields the AAA102 code while the list shows AAA103.
            _cbYllb.DataSource = _runsqlcommon.GetDataTableSql("SELECT AAA102, AAA103 FROM GZ_YBDMB WHERE AAA100='AKA130' ORDER BY AAA102", "GZ_YBDMB");
            _cbYllb.DisplayMember = "AAA103";
            _cbYllb.ValueMember = "AAA102";

            Button b读卡 = new Button { Text = "读卡" };
            b读卡.Click += new EventHandler(B读卡_Click);
            Button b确定 = new Button { Text = "确定" };
            b确定.Click += new EventHandler(B确定_Click);

            FlowLayoutPanel flp = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            flp.Controls.AddRange(new Control[] { new Label { Text = "医疗类别", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, _cbYllb, b读卡, b确定 });
            Controls.Add(_dgv);
            // The panel is added after the grid so that it docks to the top first and the Fill
            // grid takes the remaining space.
            Controls.Add(flp);
        }

        private void B读卡_Click(object sender, EventArgs e)
        {
            _drRead = HisClass.Run1401(ZnGeneral.GetValueString(_cbYllb.SelectedValue));
            DataTable dt = new DataTable();
            dt.Columns.Add("项目", typeof(string));
            dt.Columns.Add("内容", typeof(string));
            if (_drRead != null)
            {
                // Pivots the single row into one grid line per source column; for example, a row
                // with columns AAC001 and AAC002 becomes two lines.
                foreach (DataColumn dc in _drRead.Table.Columns)
                {
                    dt.Rows.Add(dc.ColumnName, _drRead[dc]);
                }
            }
            // A null read still binds an empty table, which clears the previous result.
            _dgv.DataSource = dt;
        }

        private void B确定_Click(object sender, EventArgs e)
        {
            // Even a null _drRead is passed on with OK, so callers must check _dr themselves.
            _dr = _drRead;
            DialogResult = DialogResult.OK;
        }
    }
}
