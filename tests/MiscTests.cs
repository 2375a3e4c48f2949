/*
 * Tests small Core.BaseBroker utilities: picking log files written in the last days, the
 * pipe-separated key=value MessageBuilder, a fixed-size CycleQueue, deal figures from single and
 * summary match reports, and the timing helper with the yyyymmdd date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;
using Xunit;

namespace Tests
{
    public class FolderLogs : LogUploadAttribute
    {
        public string[] Files = new string[0];
        public int Days;
        /// <summary>
        /// Keeps the listed files whose last write falls within the last Days days.
        /// </summary>
        public override IEnumerable<string> LogFiles => FindLastDaysFiles(Files, Days);
    }

    public class MiscTests
    {
        [Fact]
        public void FindsLogFilesOfTheLastDays()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var files = new[] { 0, -2, -3, 1 }.Select(d =>
            {
                var f = Path.Combine(dir, $"log{d}.txt");
                File.WriteAllText(f, "x");
                // Write times are noon today, 2 days ago, 3 days ago and tomorrow. With Days = 2
                // only today and 2 days ago are kept, so tomorrow falls outside the window.
                File.SetLastWriteTime(f, DateTime.Today.AddDays(d).AddHours(12));
                return f;
            }).ToArray();
            var logs = new FolderLogs { Files = files, Days = 2 };
            Assert.Equal(new[] { files[0], files[1] }, logs.LogFiles);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MessagesAreParsedAndBuilt()
        {
            // "Key2=" gives an empty value and "Key3" with no "=" gives null. Only the first "="
            // splits, so Key4 is "a=b".
            var msg = new MessageBuilder("Key1=Value1|Key2=|Key3|Key4=a=b|");
            Assert.Equal("Value1", msg["Key1"]);
            Assert.Equal("", msg["Key2"]);
            Assert.Null(msg["Key3"]);
            Assert.Equal("a=b", msg["Key4"]);
            msg.SetFields("Key1=New");
            // SetFields replaces Key1 in place. Key3, being null, isn't written, and there is no
            // trailing separator.
            Assert.Equal("Key1=New|Key2=|Key4=a=b", msg.ToString());

            var built = new MessageBuilder();
            built["A"] = "1";
            // An empty key is dropped.
            built[""] = "dropped";
            built["B"] = "2";
            Assert.Equal("A=1|B=2", built.ToString());
        }

        [Fact]
        public void CycleQueueKeepsOrderAndRefusesWhenFull()
        {
            var q = new CycleQueue<int>(2);
            Assert.True(q.Enqueue(1));
            Assert.True(q.ThreadSafeEnqueue(2));
            // Capacity 2, so a third item is refused until one is taken out.
            Assert.False(q.Enqueue(3));
            Assert.Equal(1, q.Dequeue());
            Assert.True(q.Enqueue(3));
            Assert.Equal(2, q.Count);
            Assert.Equal(2, q.Dequeue());
            Assert.Equal(3, q.Dequeue());
            // An empty queue dequeues default(int), which is 0, rather than throwing.
            Assert.Equal(0, q.Dequeue());
            Assert.Equal(0, q.Count);
        }

        [Fact]
        public void DealFiguresFromSingleAndSummaryReports()
        {
            // The amount is 100.5 × 2 = 201, and the average is 100.5.
            var single = DealReplyData.BuildDealbySingle("0901", 100.5, 2);
            Assert.Equal((201d, 2, 100.5), (single.ThisAmount, single.ThisQty, single.ThisAvgPrice));
            // From 5 and 3 it derives ThisQty 2 and amount 105 × 2 = 210. Equal figures mean
            // nothing new was dealt, and the average is then 0.
            var summary = DealReplyData.BuildDealbySummary("0902", 105, 5, 3);
            Assert.Equal((2, 210d), (summary.ThisQty, summary.ThisAmount));
            Assert.Equal(0, DealReplyData.BuildDealbySummary("0903", 105, 3, 3).ThisAvgPrice);

            var order = new Order { O_Quantity = 5, TradeID = 9, OrderID = 3 };
            order.SetOrderMatch(3, 290, MatchRptType.Summary);
            // Summaries are cumulative: 3 for 290, then 5 for 500. This deal is 2 for 210 at 105,
            // 5 of 5 fills the order, and DealNo comes from TradeID.
            order.SetOrderMatch(5, 500, MatchRptType.Summary, out DealOrder deal);
            Assert.Equal((2, 105d, BrokerOrderStatus.FullFilled, "9"), (deal.ThisQty, deal.Price, order.OrderStatus, deal.DealNo));
        }

        [Fact]
        public void TimingRoundsAddUpAndTradeDateIsYyyymmdd()
        {
            var tester = new EfficientTester();
            tester.SetStart();
            tester.SetEnd("step");
            // Ending a step that never started records nothing, so only "step" appears in
            // CostTimes.
            tester.SetEnd("unstarted");
            tester.CompeleteRound();
            Assert.Equal(1, tester.Round);
            Assert.Equal(new[] { "step" }, tester.CostTimes.Keys);
            Assert.Contains("step:", tester.SpeedDetial());
            // 2024-03-05 becomes 20240305.
            Assert.Equal(20240305, Tools.GetDateYYYYMMDD(new DateTime(2024, 3, 5)));
        }
    }
}
