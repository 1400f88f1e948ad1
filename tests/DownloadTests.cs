/*
 * Tests the download calls: departments, doctors read over several pages, the item catalogue
 * written into GZ_YBXM through the host's download screen, disease lists, and sending and removing
 * item mappings.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using ZenbeRio.MyClass;

namespace ZenbeRio.Tests
{
    public class DownloadTests : TestBase
    {
        [Fact]
        public void Run1630ListsTheDepartmentsWithEveryCaptionField()
        {
            HisClass.Run1630(out DataTable dt, out Dictionary<string, string> dictFields);

            Assert.Equal(3, dt.Rows.Count);
            // Every caption key must name a real column. The host grid relabels only the columns
            // it finds, so a key without a column would pass there without notice.
            Assert.All(dictFields.Keys, key => Assert.True(dt.Columns.Contains(key), key));
        }

        [Fact]
        public void Run1631GathersEveryPage()
        {
            HisClass.Run1631(out DataTable dt, out _);

            // Five doctors in order means that no page was skipped or read twice.
            Assert.Equal(new[] { "YS0001", "YS0002", "YS0003", "YS0004", "YS0005" }, dt.Rows.Cast<DataRow>().Select(r => r["BKF050"].ToString()));
        }

        [Fact]
        public void Run1632FillsGzYbxmWithEachKindsFields()
        {
            DownloadYbxm();
            DataTable dt = Table("SELECT * FROM GZ_YBXM ORDER BY YKA002");

            // Sorted by YKA002, the F codes come first. Index 0 is F0001, the service below, and
            // index 2 is X0001, the drug.
            Assert.Equal(new[] { "F0001", "F0002", "X0001", "X0002", "X0003", "X0004", "Z0001", "Z0002", "Z0003" }, dt.Rows.Cast<DataRow>().Select(r => r["YKA002"].ToString()));
            DataRow drug = dt.Rows[2], service = dt.Rows[0];
            Assert.Equal(new[] { "药品", "阿莫西林胶囊", "AMXLJN" }, new[] { drug["YKA001"], drug["YKA003"], drug["YKA389"] });
            Assert.NotEqual("", drug["AKA070"]);
            Assert.Equal(new[] { "服务", "门诊诊查费", "MZZCF" }, new[] { service["YKA001"], service["YKA003"], service["YKA389"] });
        }

        [Fact]
        public void Run1635KeepsTheValidDiseasesOfEachClass()
        {
            // WHERE 1=0 returns no rows but keeps GZ_YBICD10's columns, so Run1635 gets an empty
            // table of the right shape to fill by ref.
            DataTable dt = Table("SELECT * FROM GZ_YBICD10 WHERE 1=0");
            HisClass.Run1635(ref dt);

            Assert.Equal(7, dt.Rows.Count);
            // Select must match exactly one row: I10.x00 appears once, under class 慢性病种.
            Assert.Equal("慢性病种", dt.Select("YKE120='I10.x00'").Single()["AAE013"]);
        }

        [Fact]
        public void Run1634ShowsTheMappingsThatRun1633Sent()
        {
            DownloadYbxm();
            HisClass his = new HisClass();

            // Mode "0" sends a mapping from item Z0003 to L003. After that, exactly one mapping
            // row carries Z0003, L003 and 诊疗.
            Assert.True(his.Run1633("0", "诊疗", "Z0003", "心电图检查", "L003", "心电图", "", "", "30"));
            Assert.Single(Mappings(), r => r["AKA060"].ToString() == "Z0003" && r["AKC515"].ToString() == "L003" && r["类别"].ToString() == "诊疗");

            // Mode "2" for an item without a mapping still returns true and leaves Z0003's mapping
            // in place.
            Assert.True(his.Run1633("2", "", "NOPE01", "", "L003", "", "", "", ""));
            Assert.Single(Mappings(), r => r["AKA060"].ToString() == "Z0003");

            // Mode "2" for Z0003 removes that mapping.
            Assert.True(his.Run1633("2", "", "Z0003", "", "L003", "", "", "", ""));
            Assert.DoesNotContain(Mappings(), r => r["AKA060"].ToString() == "Z0003");
        }

        private static DataRow[] Mappings()
        {
            HisClass.Run1634(out DataTable dt, out _);
            return dt.Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void Run1637ListsTheDiseasesOfTheDateRange()
        {
            DataTable dt = HisClass.Run1637("2026-01-01", "2026-12-31");

            Assert.NotEmpty(dt.Rows);
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.StartsWith("2026-", r["AAE030"].ToString()));
            // Empty bounds return more rows than the 2026 range does.
            Assert.True(dt.Rows.Count < HisClass.Run1637("", "").Rows.Count);
        }
    }
}
