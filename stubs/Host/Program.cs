// Stand-in for the maker's HIS program (the host that loads ZenbeRio): a main window with the dock panel,
// the 医保 drop-down that MenuClass.Add fills and an entry for MenuClass.InZy; not the real HIS.
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ZenbeRio.MyClass;
using ZnCommon.ZnClass;
using ZnybInterface.MainClass;

namespace ZnHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            ZnPublicClass.StrCzy = Environment.GetEnvironmentVariable("ZN_CZY") ?? "收费员甲";
            HisCenter.Center.Attach();
            Application.Run(new FrmMain());
        }
    }

    public class FrmMain : Form
    {
        public FrmMain()
        {
            Text = "HIS 门诊系统 - " + ZnPublicClass.StrCzy;
            Width = 1200;
            Height = 760;
            DockPanel dockPanel = new DockPanel { Dock = DockStyle.Fill };
            ToolStripDropDownButton tsddb = new ToolStripDropDownButton("医保");
            ToolStripButton tsbInZy = new ToolStripButton("门诊医保结算");
            tsbInZy.Click += (s, e) => MenuClass.InZy();
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.AddRange(new ToolStripItem[] { tsddb, tsbInZy });
            Controls.Add(dockPanel);
            Controls.Add(toolStrip);
            LoadMenu._dockPanel = dockPanel;
            MenuClass.Add(tsddb, MdiChildren, dockPanel);
        }
    }
}
