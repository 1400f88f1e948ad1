/*
 * An outpatient insurance settlement screen. It lists MZ_CF prescriptions in a date range, each
 * with a status derived from GZ_YBMAIN, and shows the MZ_CFMX detail lines of the selected
 * prescription. 结算 combines the selected prescription, the person row from MyClass.GetCbryxx, the
 * chosen category and a diagnosis into a parameter dictionary, then calls HisClass.Run1107_1108
 * with "1107" and, only if that returns a row, with "1108". 撤销 calls HisClass.Run1202 for
 * prescriptions whose status is 已结算. Both actions reload the list afterwards so that the status
 * column reflects the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ZenbeRio.MyClass;
using ZnCommon.ZnClass;

namespace ZenbeRio.MyFrm
{
    /// <summary>
    /// 门诊医保结算：HIS 门诊处方查询，结算（1107、1108）与撤销（1202）
    /// </summary>
    public class FrmHis门诊结算查询 : Form
    {
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();
        /// <summary>
        /// The default range starts 30 days before today and ends today.
        /// </summary>
        private readonly DateTimePicker _dtpKs = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110, Value = DateTime.Today.AddDays(-30) };
        private readonly DateTimePicker _dtpJs = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly ComboBox _cbYllb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox _cbZd = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly Label _lbJg = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private readonly DataGridView _dgvCf = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly DataGridView _dgvMx = new DataGridView { Dock = DockStyle.Bottom, Height = 200, ReadOnly = true, AllowUserToAddRows = false };

        public FrmHis门诊结算查询()
        {
            Text = "门诊医保结算";
            _cbYllb.DataSource = _runsqlcommon.GetDataTableSql("SELECT AAA102, AAA103 FROM GZ_YBDMB WHERE AAA100='AKA130' ORDER BY AAA102", "GZ_YBDMB");
            _cbYllb.DisplayMember = "AAA103";
            _cbYllb.ValueMember = "AAA102";
            // `||` concatenates strings in SQL, so the value is code|name (e.g. "A01|X").
            // B结算_Click later splits it on '|'.
            _cbZd.DataSource = _runsqlcommon.GetDataTableSql("SELECT YKE120 || '|' || YKE121 AS ZD, YKE120 || ' ' || YKE121 AS ZDMC FROM GZ_YBICD10 ORDER BY YKE120", "GZ_YBICD10");
            _cbZd.DisplayMember = "ZDMC";
            _cbZd.ValueMember = "ZD";

            Button b查询 = new Button { Text = "查询" };
            b查询.Click += (s, e) => LoadCf();
            Button b结算 = new Button { Text = "结算" };
            b结算.Click += new EventHandler(B结算_Click);
            Button b撤销 = new Button { Text = "撤销" };
            b撤销.Click += new EventHandler(B撤销_Click);
            // Every selection change re-queries the detail lines, including the changes caused
            // when LoadCf rebinds the grid.
            _dgvCf.SelectionChanged += (s, e) => LoadMx();

            FlowLayoutPanel flp = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            flp.Controls.AddRange(new Control[] { _dtpKs, _dtpJs, b查询, new Label { Text = "医疗类别", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, _cbYllb,
                new Label { Text = "诊断", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, _cbZd, b结算, b撤销, _lbJg });
            Controls.Add(_dgvCf);
            Controls.Add(_dgvMx);
            Controls.Add(flp);
            LoadCf();
        }

        private void LoadCf()
        {
            // 已撤销 takes precedence: any matching GZ_YBMAIN row with a negative PRM_YKA055 wins
            // over a non-null one. The end date gets one extra day and is compared with <, so the
            // whole end day is included; picking the same day twice lists exactly that day.
            _dgvCf.DataSource = _runsqlcommon.GetDataTableSql(string.Format(
                "SELECT CASE WHEN EXISTS (SELECT 1 FROM GZ_YBMAIN M WHERE M.MZ='m' AND M.ZY_ZYH=C.CF_CFH AND M.PRM_YKA055<0) THEN '已撤销' " +
                "WHEN EXISTS (SELECT 1 FROM GZ_YBMAIN M WHERE M.MZ='m' AND M.ZY_ZYH=C.CF_CFH AND M.PRM_YKA055 IS NOT NULL) THEN '已结算' ELSE '未结算' END AS JSZT, C.* " +
                "FROM MZ_CF C WHERE C.CF_CFRQ >= '{0:yyyy-MM-dd}' AND C.CF_CFRQ < '{1:yyyy-MM-dd}' ORDER BY C.CF_CFH", _dtpKs.Value, _dtpJs.Value.AddDays(1)), "MZ_CF");
            // Refreshes the detail lines for whatever row is current after the rebind.
            LoadMx();
        }

        private DataRow CurrentCf()
        {
            // Returns null when there is no current row or the row is not bound to a DataRowView.
            return (_dgvCf.CurrentRow?.DataBoundItem as DataRowView)?.Row;
        }

        private DataTable LoadMx()
        {
            DataRow drCf = CurrentCf();
            // Single quotes in the prescription number are doubled before it is placed in the SQL
            // literal.
            DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM MZ_CFMX WHERE CF_CFH='{0}' ORDER BY ID",
                drCf == null ? string.Empty : ZnGeneral.GetValueString(drCf["CF_CFH"]).Replace("'", "''")), "MZ_CFMX");
            _dgvMx.DataSource = dt;
            // The same table that is shown is returned, so settlement submits exactly the detail
            // lines loaded here.
            return dt;
        }

        private void B结算_Click(object sender, EventArgs e)
        {
            DataRow drCf = CurrentCf();
            if (drCf == null)
            {
                ZnGeneral.JbMess("请选择处方!");
                return;
            }
            // When no person row is returned, the method stops here without showing a message of
            // its own.
            DataRow drRy = MyClass.MyClass.GetCbryxx();
            if (drRy == null)
            {
                return;
            }
            string aka130 = ZnGeneral.GetValueString(_cbYllb.SelectedValue);
            // The appended '|' ensures that Split returns at least two parts. "A01|X" becomes
            // ["A01","X",""], and an empty selection becomes ["",""], so zdxx[1] always exists.
            string zd = ZnGeneral.GetValueString(_cbZd.SelectedValue) + "|";
            // Categories whose display text contains 慢 take their diagnosis from Run1910 instead
            // of the combo. A null result from Run1910 aborts the settlement.
            if (_cbYllb.Text.Contains("慢"))
            {
                DataRow drSp = HisClass.Run1910(aka130);
                if (drSp == null)
                {
                    return;
                }
                // This builds code|name again from BKC462 and AKA121, so the split below still
                // yields two parts.
                zd = drSp["BKC462"] + "|" + drSp["AKA121"];
            }
            string[] zdxx = zd.Split('|');
            // AKC193 and AKC140 receive the diagnosis code and name, AKC190 receives the
            // prescription number, and the remaining keys are fixed blanks or "0".
            Dictionary<string, string> dictPara = new Dictionary<string, string>
            {
                { "AAC001", ZnGeneral.GetValueString(drRy["AAC001"]) },
                { "AAC002", ZnGeneral.GetValueString(drRy["AAC002"]) },
                { "AKC020", ZnGeneral.GetValueString(drRy["AKC020"]) },
                { "AKC190", ZnGeneral.GetValueString(drCf["CF_CFH"]) },
                { "AKA130", aka130 },
                { "AKC193", zdxx[0] },
                { "AKC140", zdxx[1] },
                { "AMC026", "" },
                { "AMC100", "" },
                { "AKC120", "" },
                { "AKC069", "0" }
            };
            // Re-reads the detail lines from the database instead of relying on the grid's current
            // data.
            DataTable dtCfq = LoadMx();
            string[] zdList = new[] { zdxx[0] + "|" + zdxx[1] };
            // "1108" runs only when "1107" returns a non-null row, and all outputs of the "1107"
            // call are discarded.
            if (HisClass.Run1107_1108("1107", drCf, dtCfq, dictPara, zdList, out _, out _, out _) != null)
            {
                DataRow drOut = HisClass.Run1107_1108("1108", drCf, dtCfq, dictPara, zdList, out decimal bxje, out _, out _);
                if (drOut != null)
                {
                    // The insurance amount comes from the bxje out parameter, and the cash amount
                    // comes from AKC261 in the returned row.
                    _lbJg.Text = string.Format("医保支付：{0:0.00}  现金：{1:0.00}", bxje, ZnGeneral.GetValueDecimal(drOut["AKC261"]));
                }
            }
            // Reloads whether or not settlement succeeded, so JSZT reflects the new GZ_YBMAIN
            // state.
            LoadCf();
        }

        private void B撤销_Click(object sender, EventArgs e)
        {
            DataRow drCf = CurrentCf();
            // JSZT is computed by LoadCf's query, so rows showing 已撤销 or 未结算 are refused here.
            if (drCf == null || ZnGeneral.GetValueString(drCf["JSZT"]) != "已结算")
            {
                ZnGeneral.JbMess("请选择已结算的处方!");
                return;
            }
            DataRow drOut = HisClass.Run1202(ZnGeneral.GetValueString(drCf["CF_CFH"]));
            if (drOut != null)
            {
                // Shows the AKC087 value from the cancellation result as the card balance.
                _lbJg.Text = string.Format("已撤销，卡余额：{0}", drOut["AKC087"]);
            }
            LoadCf();
        }
    }
}
