/*
 * A form that lists outpatient GZ_YBMAIN settlement records whose PRM_AAE036 falls in the chosen
 * date range, adding a readable 医疗类别 column. 对账 hands the whole loaded table to HisClass.Run1121
 * and then reloads it. 冲正 builds a one-row request for the selected record and passes it to
 * HisClass.Run1301.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ZenbeRio.MyClass;
using ZnCommon.ZnClass;

namespace ZenbeRio.MyFrm
{
    /// <summary>
    /// 医保结算信息查询：GZ_YBMAIN 记录，对账（1121）与冲正（1301）
    /// </summary>
    public class Frm医保结算信息查询 : Form
    {
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();
        private readonly DateTimePicker _dtpKs = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110, Value = DateTime.Today.AddDays(-30) };
        private readonly DateTimePicker _dtpJs = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly DataGridView _dgv = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        /// <summary>
        /// This table is shared by LoadData, which replaces it on every load, and by 对账, which
        /// submits all of its rows.
        /// </summary>
        private DataTable _dtGzYbmain;

        public Frm医保结算信息查询()
        {
            Text = "医保结算信息查询";
            Button b查询 = new Button { Text = "查询" };
            b查询.Click += (s, e) => LoadData();
            Button b对账 = new Button { Text = "对账" };
            b对账.Click += new EventHandler(B对账_Click);
            Button b冲正 = new Button { Text = "冲正" };
            b冲正.Click += new EventHandler(B冲正_Click);
            FlowLayoutPanel flp = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            flp.Controls.AddRange(new Control[] { _dtpKs, _dtpJs, b查询, b对账, b冲正 });
            Controls.Add(_dgv);
            Controls.Add(flp);
            LoadData();
        }

        private void LoadData()
        {
            // As in the prescription list, adding one day to the end date and comparing with <
            // includes the whole end day.
            _dtGzYbmain = _runsqlcommon.GetDataTableSql(string.Format(
                "SELECT * FROM GZ_YBMAIN WHERE MZ='m' AND PRM_AAE036 >= '{0:yyyy-MM-dd}' AND PRM_AAE036 < '{1:yyyy-MM-dd}' ORDER BY ZY_ZYH, PRM_AAE036",
                _dtpKs.Value, _dtpJs.Value.AddDays(1)), "GZ_YBMAIN");
            DataColumn dcYllb = _dtGzYbmain.Columns.Add("医疗类别", typeof(string));
            // SetOrdinal(2) makes the added column the third column in the grid.
            dcYllb.SetOrdinal(2);
            foreach (DataRow dr in _dtGzYbmain.Rows)
            {
                // Maps the PRM_AKA130 code to its display text via GetDmValue.
                dr[dcYllb] = MyClass.MyClass.GetDmValue("AKA130", dr["PRM_AKA130"]);
            }
            // Marks the filled-in display values as accepted, so every row's RowState is Unchanged
            // before binding.
            _dtGzYbmain.AcceptChanges();
            _dgv.DataSource = _dtGzYbmain;
        }

        private void B对账_Click(object sender, EventArgs e)
        {
            HisClass.Run1121(_dtGzYbmain);
            // Reloads so the grid shows the state after reconciliation.
            LoadData();
        }

        private void B冲正_Click(object sender, EventArgs e)
        {
            DataRow dr = (_dgv.CurrentRow?.DataBoundItem as DataRowView)?.Row;
            if (dr == null)
            {
                ZnGeneral.JbMess("请选择结算记录!");
                return;
            }
            DataTable dt = new DataTable();
            dt.Columns.Add("MSGNO", typeof(string));
            dt.Columns.Add("AKC275", typeof(string));
            // A negative PRM_YKA055 marks a cancelled record, the same test the prescription list
            // uses for 已撤销. It picks message "1202" (e.g. -50.00 → 1202); otherwise "1108" is
            // used. AKC275 carries the record's PRM_AKC190.
            dt.Rows.Add(ZnGeneral.GetValueDecimal(dr["PRM_YKA055"]) < 0 ? "1202" : "1108", dr["PRM_AKC190"]);
            // DefaultView[0] is the DataRowView of the single request row.
            HisClass.Run1301(dt.DefaultView[0]);
        }
    }
}
