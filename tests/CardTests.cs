/*
 * Tests the card calls of HisClass against the center that TestBase attached. Card puts a card in
 * the reader before each call, and Mess collects the messages a call writes.
 */
using System;
using System.Data;
using System.Globalization;
using Xunit;
using ZenbeRio.MyClass;

namespace ZenbeRio.Tests
{
    public class CardTests : TestBase
    {
        [Fact]
        public void Run1401ReadsThePersonOfTheCardInTheReader()
        {
            Card("S13010002");
            DataRow dr = HisClass.Run1401("11");

            Assert.Equal("130100000002", dr["AAC001"]);
            Assert.Equal("李四", dr["AAC003"]);
            Assert.Equal("S13010002", dr["AKC020"]);
        }

        [Fact]
        public void NoCardInTheReaderShowsTheCentersReason()
        {
            // An empty card number gives a reader with no card. Environment.SetEnvironmentVariable
            // removes a variable whose value is empty.
            Card("");
            // dr starts as a real row, so Assert.Null below proves that Run1401 returned null and
            // did not merely leave dr unset.
            DataRow dr = new DataTable().NewRow();
            string mess = Mess(() => dr = HisClass.Run1401("11"));

            Assert.Null(dr);
            Assert.Contains("读卡器中没有社保卡", mess);
        }

        [Fact]
        public void Run1800GivesTheCentersClock()
        {
            DateTime time = DateTime.ParseExact(HisClass.Run1800(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            // The center runs in this process, so its clock should lie within one minute of the
            // local one.
            Assert.True(Math.Abs((time - DateTime.Now).TotalMinutes) < 1);
        }

        [Theory]
        [InlineData("2132", "社保卡启用成功!")]
        [InlineData("2110", "密码更改成功!")]
        [InlineData("2131", "激活UKey成功!")]
        public void CardJobsAreAnsweredByTheCenter(string msgno, string expected)
        {
            // The cast gives the inner conditional the type Action. Without it, the two method
            // groups have no common type and the conditionals would not compile.
            Action run = msgno == "2132" ? HisClass.Run2132 : msgno == "2110" ? (Action)HisClass.Run2110 : HisClass.Run2131;

            Assert.Contains(expected, Mess(run));
        }

        [Fact]
        public void Run2130SetsTheOutpatientChoiceOnTheCard()
        {
            // Choice "0" is accepted, and Run1401 then reads it back from the card as CKAA13.
            // Choice "9" below is refused with a message, and the call returns false.
            Assert.True(HisClass.Run2130("0"));
            Assert.Equal("0", HisClass.Run1401("11")["CKAA13"]);

            bool result = true;
            Assert.NotEmpty(Mess(() => result = HisClass.Run2130("9")));
            Assert.False(result);
        }

        [Fact]
        public void Run1910ListsTheApprovalsOfTheCategory()
        {
            Card("S13010002");
            // Run1910 opens a modal list. Answer presses its 确定 button, which picks the current
            // row.
            DataRow dr = Answer("确定", () => HisClass.Run1910("14"));

            Assert.Equal("I10.x00", dr["BKC462"]);
            Assert.Equal("高血压", dr["AKA121"]);

            // Card S13010001 has no approval in category 14, so the call reports that and returns
            // null.
            Card("S13010001");
            Assert.Contains("当前无慢(特)病审批信息!", Mess(() => dr = HisClass.Run1910("14")));
            Assert.Null(dr);
        }
    }
}
