/*
 * A dialog for choosing an outpatient designated point from the GZ_YBDMB codes with
 * AAA100='CKAA13'. 确定 sends the selected AAA102 code to HisClass.Run2130 and closes with OK only
 * when that call returns true. On false the dialog stays open so the user can pick again.
 */
using System;
using System.Windows.Forms;
using ZenbeRio.MyClass;
using ZnCommon.ZnClass;

namespace ZenbeRio.MyFrm
{
    /// <summary>
    /// 设置门诊定点（2130）
    /// </summary>
    public class FrmSelMzdd : Form
    {
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();
        private readonly ComboBox _cbMzdd = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };

        public FrmSelMzdd()
        {
            Text = "设置门诊定点";
            Width = 380;
            Height = 120;
            StartPosition = FormStartPosition.CenterParent;

            // Descending order on AAA102 puts the highest code first, so it is the initial
            // selection.
            _cbMzdd.DataSource = _runsqlcommon.GetDataTableSql("SELECT AAA102, AAA103 FROM GZ_YBDMB WHERE AAA100='CKAA13' ORDER BY AAA102 DESC", "GZ_YBDMB");
            _cbMzdd.DisplayMember = "AAA103";
            _cbMzdd.ValueMember = "AAA102";

            Button b确定 = new Button { Text = "确定" };
            b确定.Click += new EventHandler(B确定_Click);
            FlowLayoutPanel flp = new FlowLayoutPanel { Dock = DockStyle.Fill };
            flp.Controls.AddRange(new Control[] { _cbMzdd, b确定 });
            Controls.Add(flp);
        }

        private void B确定_Click(object sender, EventArgs e)
        {
            if (HisClass.Run2130(ZnGeneral.GetValueString(_cbMzdd.SelectedValue)))
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
