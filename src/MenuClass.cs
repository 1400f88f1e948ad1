/*
 * Adds an insurance drop-down menu and handles its clicks. Add attaches the items in a fixed order
 * and wires each to a static handler. Each handler calls a HisClass RunXXXX method, opens a docked
 * form through LoadDockForm, or shows a modal dialog. The department, doctor and mapping downloads
 * go through GridShow, which stops on an empty result before docking a grid form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using WeifenLuo.WinFormsUI.Docking;
using ZnCommon.ZnClass;
using ZnybInterface.MainClass;

namespace ZenbeRio.MyClass
{
    /// <summary>
    /// 1、转换菜单功能
    /// </summary>
    public class MenuClass
    {
        /// <summary>
        /// Docks the outpatient settlement query form under the key "InYb".
        /// </summary>
        public static void InZy()
        {
            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new MyFrm.FrmHis门诊结算查询(), "InYb");
        }
        /// <summary>
        /// Appends fourteen items in five groups split by four separators. Calling it again on the
        /// same button appends a second full set.
        /// </summary>
        public static void Add(ToolStripDropDownButton tsddb, Form[] mdiChildren, DockPanel dockPanel)
        {
            // tsmi is reused for each item. Reassigning it does not affect items already added,
            // because each is a new instance.
            ToolStripMenuItem tsmi = new ToolStripMenuItem() { Text = "参保人员信息查询" };//初始值
            tsmi.Click += new EventHandler(B参保人员信息查询_Click);
            tsddb.DropDownItems.Add(tsmi);

            tsmi = new ToolStripMenuItem() { Text = "获取中心端时间" };//初始值
            tsmi.Click += new EventHandler(B获取中心端时间_Click);
            tsddb.DropDownItems.Add(tsmi);

            ToolStripSeparator toolStripSeparator1 = new ToolStripSeparator();
            tsddb.DropDownItems.Add(toolStripSeparator1);

            tsmi = new ToolStripMenuItem() { Text = "社保卡启用" };//初始值
            tsmi.Click += new EventHandler(B社保卡启用_Click);
            tsddb.DropDownItems.Add(tsmi);


            tsmi = new ToolStripMenuItem() { Text = "修改社保卡密码" };//初始值
            tsmi.Click += new EventHandler(B修改社保卡密码_Click);
            tsddb.DropDownItems.Add(tsmi);

            tsmi = new ToolStripMenuItem() { Text = "设置门诊定点" };//初始值
            tsmi.Click += new EventHandler(B设置门诊定点_Click);
            tsddb.DropDownItems.Add(tsmi);


            tsmi = new ToolStripMenuItem() { Text = "激活UKey" };//初始值
            tsmi.Click += new EventHandler(B激活UKey_Click);
            tsddb.DropDownItems.Add(tsmi);

            toolStripSeparator1 = new ToolStripSeparator();
            tsddb.DropDownItems.Add(toolStripSeparator1);

            tsmi = new ToolStripMenuItem() { Text = "科室下载" };//初始值
            tsmi.Click += new EventHandler(B科室下载_Click);
            tsddb.DropDownItems.Add(tsmi);

            tsmi = new ToolStripMenuItem() { Text = "医师下载" };//初始值
            tsmi.Click += new EventHandler(B医师下载_Click);
            tsddb.DropDownItems.Add(tsmi);

            // The visible text differs from the handler name. This item opens the catalogue
            // download form.
            tsmi = new ToolStripMenuItem() { Text = "医保三目下载" };//初始值
            tsmi.Click += new EventHandler(B下载医保目录信息_Click);
            tsddb.DropDownItems.Add(tsmi);

            tsmi = new ToolStripMenuItem() { Text = "病种目录下载" };//初始值
            tsmi.Click += new EventHandler(B病种目录下载_Click);
            tsddb.DropDownItems.Add(tsmi);

            toolStripSeparator1 = new ToolStripSeparator();
            tsddb.DropDownItems.Add(toolStripSeparator1);

            // This text is wired to B医保药品对码_Click, which opens the mapping form.
            tsmi = new ToolStripMenuItem() { Text = "医保三目对码" };//初始值
            tsmi.Click += new EventHandler(B医保药品对码_Click);
            tsddb.DropDownItems.Add(tsmi);

            tsmi = new ToolStripMenuItem() { Text = "三目对照下载" };//初始值
            tsmi.Click += new EventHandler(B三目对照下载_Click);
            tsddb.DropDownItems.Add(tsmi);

            toolStripSeparator1 = new ToolStripSeparator();
            tsddb.DropDownItems.Add(toolStripSeparator1);

            tsmi = new ToolStripMenuItem() { Text = "医保结算信息查询" };//初始值
            tsmi.Click += new EventHandler(B医保结算信息查询_Click);
            tsddb.DropDownItems.Add(tsmi);

        }

        private static void B参保人员信息查询_Click(object sender, EventArgs e)
        {
            MyClass.GetCbryxx();
        }


        private static void B获取中心端时间_Click(object sender, EventArgs e)
        {
            // The centre time is shown only when Run1800 returns a non-empty string.
            string shzxsj = HisClass.Run1800();
            if (!string.IsNullOrEmpty(shzxsj))
            {
                ZnCommon.ZnClass.ZnGeneral.JbMess($"社保中心时间：\r\n\r\n{shzxsj}");
            }
        }

        private static void B社保卡启用_Click(object sender, EventArgs e)
        {
            HisClass.Run2132();
        }

        private static void B修改社保卡密码_Click(object sender, EventArgs e)
        {
            HisClass.Run2110();
        }
        private static void B设置门诊定点_Click(object sender, EventArgs e)
        {
            // A modal dialog that is disposed as soon as it closes.
            MyFrm.FrmSelMzdd frm = new MyFrm.FrmSelMzdd();
            frm.ShowDialog();
            frm.Dispose();
        }

        private static void B激活UKey_Click(object sender, EventArgs e)
        {
            HisClass.Run2131();
        }

        private static void B科室下载_Click(object sender, EventArgs e)
        {
            // Run1630 fills the table and the field-label map, and GridShow handles a null or
            // empty result.
            HisClass.Run1630(out DataTable dtRun, out Dictionary<string, string> dictFields);
            GridShow(dtRun, dictFields, "科室下载");
        }

        private static void B医师下载_Click(object sender, EventArgs e)
        {
            HisClass.Run1631(out DataTable dtRun, out Dictionary<string, string> dictFields);
            GridShow(dtRun, dictFields, "医师下载");
        }

        /// <summary>
        /// lx is used both as the grid form's first argument and as its docking key.
        /// </summary>
        private static void GridShow(DataTable dtRun, Dictionary<string, string> dictFields, string lx)
        { 
            if (dtRun == null || dtRun.Rows.Count == 0)
            {
                ZnCommon.ZnClass.ZnGeneral.JbMess("未获取到医保中心数据!");
                return;
            }

            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new ZnybInterface.MainFrm.FrmShowGrid(lx, dtRun, dictFields), lx);
        }

        private static void B下载医保目录信息_Click(object sender, EventArgs e)
        {
            // Passes the target table, a "1=1" filter and Run1632 as the fetch delegate to the
            // shared download form.
            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new ZnybInterface.MainFrm.Frm医保信息下载("医保三大目录下载", "GZ_YBXM", "1=1", HisClass.Run1632, ""), "医保三大目录下载");
        }

        private static void B病种目录下载_Click(object sender, EventArgs e)
        {
            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new ZnybInterface.MainFrm.Frm医保信息下载("病种目录下载", "GZ_YBICD10", "1=1", HisClass.Run1635, ""), "病种目录下载");
        }
        private static void B三目对照下载_Click(object sender, EventArgs e)
        {
            HisClass.Run1634(out DataTable dtRun, out Dictionary<string, string> dictFields);
            GridShow(dtRun, dictFields, "三目对照下载");
        }
        private static void B医保药品对码_Click(object sender, EventArgs e)
        {
            // Passes the GZ_YBXM table, its three column names and a FkfssetClass built from a
            // fixed string key.
            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new ZnybInterface.MainFrm.FrmYbsfxmdm("GZ_YBXM", "yka002", "yka003", "yka389", new znproc.MyClass.FkfssetClass("ybHeBeiShiJiaZhuang")), "医保三目对码");
        }

        private static void B医保结算信息查询_Click(object sender, EventArgs e)
        {
            ZnybInterface.MainClass.LoadMenu.LoadDockForm(new MyFrm.Frm医保结算信息查询(), "Frm医保结算信息查询");
        }
    }
}
