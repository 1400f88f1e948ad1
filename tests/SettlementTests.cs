/*
 * Tests outpatient settlement, cancellation, serial write-back and reversal against the center.
 * Settle reads the card, builds the visit parameters and passes a prescription from MZ_CF and
 * MZ_CFMX to Run1107_1108. Rows then reads what was written to GZ_YBMAIN for that prescription.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using ZenbeRio.MyClass;

namespace ZenbeRio.Tests
{
    public class SettlementTests : TestBase
    {
        /// <summary>What 结算 of FrmHis门诊结算查询 hands to Run1107_1108 for a prescription.</summary>
        private static DataRow Settle(string jyh, string cfh, out decimal bxje, out string bz)
        {
            // The card in the reader supplies AAC001, AAC002 and AKC020. If a test does not call
            // Card, the reader holds TestBase's S13010001.
            DataRow drRy = HisClass.Run1401("11");
            Dictionary<string, string> dictPara = new Dictionary<string, string>
            {
                { "AAC001", drRy["AAC001"].ToString() }, { "AAC002", drRy["AAC002"].ToString() }, { "AKC020", drRy["AKC020"].ToString() },
                { "AKC190", cfh }, { "AKA130", "11" }, { "AKC193", "J06.900" }, { "AKC140", "急性上呼吸道感染" },
                { "AMC026", "" }, { "AMC100", "" }, { "AKC120", "" }, { "AKC069", "0" }
            };
            DataRow drCf = Table($"SELECT * FROM MZ_CF WHERE CF_CFH='{cfh}'").Rows[0];
            DataTable dtCfq = Table($"SELECT * FROM MZ_CFMX WHERE CF_CFH='{cfh}' ORDER BY ID");
            return HisClass.Run1107_1108(jyh, drCf, dtCfq, dictPara, new[] { "J06.900|急性上呼吸道感染" }, out bxje, out bz, out _);
        }

        private static DataRow[] Rows(string cfh)
        {
            // Sorting by PRM_YKA055 descending puts the +85.00 settlement row ahead of the -85.00
            // cancellation row.
            return Table($"SELECT * FROM GZ_YBMAIN WHERE ZY_ZYH='{cfh}' ORDER BY PRM_YKA055 DESC").Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void SettlementAndCancellationWriteGzYbmainAndTheBalance()
        {
            DownloadYbxm();
            Card("S13010002");
            DataRow drOut = null;
            // Message "1108" comes before any "1107" for this prescription, so there is no
            // uploaded detail to settle, and the call returns null.
            Assert.Contains("没有上传的费用明细", Mess(() => drOut = Settle("1108", "CF20261201002", out _, out _)));
            Assert.Null(drOut);

            Assert.NotNull(Settle("1107", "CF20261201002", out _, out _));
            drOut = Settle("1108", "CF20261201002", out decimal bxje, out string bz);

            // 85.00 covered: fund 42.50, account the whole balance 20.00, cash 22.50
            Assert.Equal(62.50m, bxje);
            Assert.StartsWith("85.00|20.00|42.50|22.50|", bz);
            DataRow settled = Rows("CF20261201002").Single();
            // PRM_YKA248 is 0.00 after the whole 20.00 came from the account.
            Assert.Equal(new object[] { 85.00m, 20.00m, 42.50m, 22.50m, 20.00m, 0.00m, "11", "130100000002", "收费员甲" },
                new[] { "PRM_YKA055", "PRM_YKA056", "PRM_YKA057", "PRM_YKA111", "PRM_YKA058", "PRM_YKA248", "PRM_AKA130", "PRM_AAC001", "PRM_AAE011" }.Select(c => settled[c]));
            Assert.Equal(drOut["AAE040"], settled["PRM_YAE366"]);

            // Cancelling returns the balance 20.00 as AKC087. The card shows the same balance
            // afterwards.
            DataRow drCancel = HisClass.Run1202("CF20261201002");
            Assert.Equal("20.00", drCancel["AKC087"]);
            DataRow[] rows = Rows("CF20261201002");
            Assert.Equal(2, rows.Length);
            // The cancellation row negates the four amounts and records 20.00 in PRM_YKA248. It
            // gets its own PRM_AKC190, different from the settlement's.
            Assert.Equal(new object[] { -85.00m, -20.00m, -42.50m, -22.50m, 20.00m }, new[] { "PRM_YKA055", "PRM_YKA056", "PRM_YKA057", "PRM_YKA111", "PRM_YKA248" }.Select(c => rows[1][c]));
            Assert.NotEqual(rows[0]["PRM_AKC190"], rows[1]["PRM_AKC190"]);
            Assert.Equal("20.00", HisClass.Run1401("11")["AKC087"]);

            // The settlement is already cancelled, so a second Run1202 fails and returns null.
            Assert.Contains("没有该结算记录", Mess(() => drCancel = HisClass.Run1202("CF20261201002")));
            Assert.Null(drCancel);
        }

        [Fact]
        public void Run1121WritesTheCentersSerialIntoTheSettledRows()
        {
            DownloadYbxm();
            Settle("1107", "CF20261201001", out _, out _);
            Settle("1108", "CF20261201001", out _, out _);
            // The table is read under its real name rather than through Table, which names every
            // table T. The stub's RunDataAdd and RunDataEdit build their SQL from the table name.
            DataTable dt = _runsqlcommon.GetDataTableSql("SELECT * FROM GZ_YBMAIN WHERE ZY_ZYH='CF20261201001'", "GZ_YBMAIN");

            HisClass.Run1121(dt);

            DataRow dr = Rows("CF20261201001").Single();
            // After Run1121, PRM_YKA110 and AKA026 both equal PRM_YKA103, and PRM_YKB037 is no
            // longer empty.
            Assert.Equal(dr["PRM_YKA103"], dr["PRM_YKA110"]);
            Assert.Equal(dr["PRM_YKA103"], dr["AKA026"]);
            Assert.NotEqual("", dr["PRM_YKB037"].ToString());
        }

        [Fact]
        public void Run1301ReversesAHeldSettlementOnly()
        {
            DownloadYbxm();
            Settle("1107", "CF20261202001", out _, out _);
            Settle("1108", "CF20261202001", out _, out _);
            // Each row gives Run1301 a message type and the message id to reverse. The first row
            // holds the real settlement's PRM_AKC190, and the second an id that the center does
            // not know.
            DataTable dt = new DataTable();
            dt.Columns.Add("MSGNO", typeof(string));
            dt.Columns.Add("AKC275", typeof(string));
            dt.Rows.Add("1108", Rows("CF20261202001").Single()["PRM_AKC190"]);
            dt.Rows.Add("1108", "NOSUCHMSGID");

            Assert.True(HisClass.Run1301(dt.DefaultView[0]));
            bool result = true;
            // The unknown id is named in the message, and the call returns false.
            Assert.Contains("NOSUCHMSGID", Mess(() => result = HisClass.Run1301(dt.DefaultView[1])));
            Assert.False(result);
        }

        [Fact]
        public void GetDmValueNamesAKnownCodeAndKeepsAnUnknownOne()
        {
            Assert.Equal("门诊慢特病", MyClass.MyClass.GetDmValue("AKA130", "14"));
            // An unknown code comes back trimmed: " 99 " gives "99".
            Assert.Equal("99", MyClass.MyClass.GetDmValue("AKA130", " 99 "));
        }
    }
}
