/*
 * Tests how InterfacClass turns a prescription into upload data. GetKc22 builds the fee detail
 * rows from the prescription lines, and GetKc21 builds the visit record together with its
 * diagnosis XML.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using ZenbeRio.MyClass;

namespace ZenbeRio.Tests
{
    public class InterfacClassTests : TestBase
    {
        [Fact]
        public void GetKc22LeavesOutUnknownItemsAndFillsPackageFields()
        {
            DownloadYbxm();
            DataRow drGrid = Table("SELECT * FROM MZ_CF WHERE CF_CFH='CF20261201002'").Rows[0];
            DataTable dtCfq = Table("SELECT * FROM MZ_CFMX WHERE CF_CFH='CF20261201002' ORDER BY ID");
            // The values fill MZ_CFMX's columns in table order. This line carries a medical code
            // that is not in GZ_YBXM, and the next carries a HIS code that has no charge item.
            dtCfq.Rows.Add("CF20261201002", 3, "Y001", "NOPE01", "未对码项目", 1, 1, 1);
            dtCfq.Rows.Add("CF20261201002", 4, "NOHIS", "X0001", "HIS无此项目", 1, 1, 1);

            DataTable dt = null;
            // dt is declared outside the lambda, so the result survives the call through Mess.
            string mess = Mess(() => dt = InterfacClass.GetKc22("m", "CF20261201002", drGrid, dtCfq));

            Assert.Contains("在医保三目表中没有找到医保编码：NOPE01", mess);
            Assert.Contains("在HIS收费项目表中没有找到项目编码：NOHIS", mess);
            // Both bad lines are dropped with a message each, which leaves the prescription's two
            // own lines.
            Assert.Equal(2, dt.Rows.Count);
            DataRow drug = dt.Rows[0];
            Assert.Equal(new[] { "X0004", "硝苯地平缓释片", "1", "2.00", "30.00", "60.00", "片", "盒", "1" },
                new[] { "AKC222", "AKC223", "AKC224", "AKC225", "AKC226", "AKC227", "AKA067", "CKAA08", "CKAA09" }.Select(c => drug[c].ToString()));
            Assert.Equal("YS0002", drug["BKF050"]);
            // The expected AKC378 is the prescription number followed by "1".
            Assert.Equal("CF202612010021", drug["AKC378"]);
            Assert.Equal("2", dt.Rows[1]["AKC224"]);
        }

        [Fact]
        public void GetKc21MapsPrescriptionAndSkipsIncompleteDiagnoses()
        {
            DataRow drGrid = Table("SELECT * FROM MZ_CF WHERE CF_CFH='CF20261201001'").Rows[0];
            Dictionary<string, string> upDict = new Dictionary<string, string>
            {
                { "AKC190", "CF20261201001" }, { "AKA130", "11" }, { "AKC193", "J06.900" }, { "AKC140", "急性上呼吸道感染" },
                { "AMC026", "" }, { "AMC100", "" }, { "AKC120", "" }, { "AKC069", "0" }
            };

            // Diagnoses come as "code|name". " |无编码" has a blank code and "K29.700|" has no name,
            // so the expected KC33XML holds only the J06.900 row.
            Dictionary<string, string> kc21 = InterfacClass.GetKc21("m", drGrid, upDict, new[] { "J06.900|急性上呼吸道感染", " |无编码", "K29.700|" });

            // The expected time is in yyyyMMddHHmmss form.
            Assert.Equal("20261201093000", kc21["AKC192"]);
            Assert.Equal("0301", kc21["BKF040"]);
            Assert.Equal("YS0001", kc21["BKF050"]);
            // 测试员 is the operator that TestBase set.
            Assert.Equal("测试员", kc21["AAE011"]);
            Assert.Equal("<KC33ROW><AKC190>CF20261201001</AKC190><BKE150>1</BKE150><AKC221>20261201093000</AKC221><AKA120>J06.900</AKA120><AKA121>急性上呼吸道感染</AKA121><AAE013></AAE013></KC33ROW>", kc21["KC33XML"]);
        }
    }
}
