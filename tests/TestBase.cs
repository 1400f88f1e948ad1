/*
 * Sets up the shared state of the test classes. The first instance attaches the center once per
 * process, with unattended messages, a new data folder under the temp path and operator 测试员. Every
 * test then starts with card S13010001 in the reader. The helpers collect console messages, press
 * a dialog's button from a timer, download the catalogue through the host screen and read tables.
 * The tests run one at a time, because these helpers change process-wide state: environment
 * variables, Console.Out and a static flag.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenbeRio.MyClass;
using ZnDatabaseConnection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenbeRio.Tests
{
    /// <summary>The center attached in this process with fresh data, messages unattended, the catalogue downloaded once.</summary>
    public abstract class TestBase
    {
        protected static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();
        /// <summary>
        /// The flag is set once per process, so Attach and the environment setup run a single time.
        /// It relies on the tests running serially.
        /// </summary>
        private static bool _started;

        protected TestBase()
        {
            if (!_started)
            {
                _started = true;
                Environment.SetEnvironmentVariable("ZN_UNATTENDED", "1");
                // A new GUID gives each process its own data folder.
                Environment.SetEnvironmentVariable("HISCENTER_DATA", Path.Combine(Path.GetTempPath(), "zenberio-center-" + Guid.NewGuid().ToString("N")));
                ZnCommon.ZnClass.ZnPublicClass.StrCzy = "测试员";
                HisCenter.Center.Attach();
            }
            // xUnit builds a new instance for every test, so each test starts with this card
            // unless it calls Card itself.
            Card("S13010001");
        }

        protected static void Card(string card)
        {
            Environment.SetEnvironmentVariable("HISCENTER_CARD", card);
        }

        /// <summary>Runs the call and returns what JbMess said.</summary>
        protected static string Mess(Action run)
        {
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                run();
            }
            finally
            {
                // Console.Out is restored in finally, so output stays out of this writer when run
                // throws. The exception then propagates, and the collected text is lost.
                Console.SetOut(old);
            }
            return sw.ToString();
        }

        /// <summary>Presses the named button of the dialog that the call opens.</summary>
        protected static T Answer<T>(string button, Func<T> run)
        {
            // This Timer is the Windows Forms one. It ticks only while messages are pumped, such
            // as inside a modal dialog's loop, and it keeps trying every 100 ms until run returns
            // and the timer is disposed.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only modal forms are searched, and only their direct child buttons. When no
                    // match exists yet, the tick does nothing and the next tick tries again.
                    Button b = Application.OpenForms.Cast<Form>().Where(f => f.Modal)
                        .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(x => x.Text == button);
                    b?.PerformClick();
                };
                timer.Start();
                return run();
            }
        }

        /// <summary>医保三目下载 through the host's download screen, as the menu opens it.</summary>
        protected static void DownloadYbxm()
        {
            // With the condition 1=1, the screen deletes every GZ_YBXM row before inserting the
            // downloaded ones. If Run1632 returns no rows, the table is left as it was.
            using (ZnybInterface.MainFrm.Frm医保信息下载 frm = new ZnybInterface.MainFrm.Frm医保信息下载("医保三大目录下载", "GZ_YBXM", "1=1", HisClass.Run1632, ""))
            {
                // The form is shown first because PerformClick does nothing for a button that
                // cannot be selected, as on a hidden form.
                frm.Show();
                frm.Controls.OfType<Button>().Single(b => b.Text == "下载").PerformClick();
            }
        }

        protected static DataTable Table(string sql)
        {
            // "T" only names the DataTable and has no effect on the query.
            return _runsqlcommon.GetDataTableSql(sql, "T");
        }
    }
}
