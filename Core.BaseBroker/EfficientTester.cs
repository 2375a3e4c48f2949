using System.Collections.Generic;
using System.Diagnostics;

namespace Core.BaseBroker
{
    /// <summary>
    /// 效能測試器
    /// </summary>
    /// <remarks>
    /// where to use;
    ///  static var Efficient_Tester = new EfficientTester();
    ///     
    ///     Efficient_Tester.Reset(); //測試終止
    ///     Efficient_Tester.SetStart(); //計時開始
    ///     ...ToTest Code...
    ///     Efficient_Tester.SetEnd("RecordName"); //計時終止
    ///     Efficient_Tester.CompeleteRound(); //完成效能測試
    /// 
    ///  static void Main(string[] args)
    ///  {
    ///     ...Other Code... code;
    ///
    ///     Console.WriteLine(Efficient_Tester.SpeedDetial());  //輸出效能測試結果
    ///  }
    /// </remarks>
    public class EfficientTester
    {
        /// <summary>
        /// 測試回合
        /// </summary>
        public int Round { get; set; }
        /// <summary>
        /// 總共耗時
        /// </summary>
        public double TotalCostTime { get; set; }

        /// <summary>
        /// 測試計時處
        /// </summary>
        private Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Set by SetStart and cleared by SetEnd, so a SetEnd without a matching SetStart records
        /// nothing.
        /// </summary>
        private bool hasSet;
        public int setCount = 0;

        /// <summary>
        /// 測試項耗時記錄
        /// </summary>
        public Dictionary<string, double> CostTimes = new Dictionary<string, double>();

        /// <summary>
        /// 重置效能測試狀態
        /// </summary>
        public void Reset()
        {
            // setCount is not reset here, so it counts SetEnd calls across all rounds.
            CostTimes.Clear();
            TotalCostTime = 0.0;
            Round = 0;
        }

        /// <summary>
        /// 計算測試結果
        /// </summary>
        public void CompeleteRound()
        {
            Round++;
            // Adds every recorded total each round, including totals carried over from earlier
            // rounds because CostTimes is not cleared; two rounds of 5 ms each on one key with
            // append give 5 + 10 = 15.
            foreach (var o in CostTimes)
                TotalCostTime += o.Value;
        }

        /// <summary>
        /// 計時開始
        /// </summary>
        public void SetStart()
        {
            // Reset before Start, so each measurement starts from zero rather than adding to the
            // last one.
            watch.Reset();
            watch.Start();
            hasSet = true;
        }

        /// <summary>
        /// 停止計時
        /// </summary>
        /// <param name="recordName">測試項目</param>
        /// <param name="append"></param>
        public void SetEnd(string recordName, bool append = true)
        {
            if (hasSet)
            {
                watch.Stop();
                // With append the time is added to the existing total for this name; without it
                // the old value is replaced.
                if (CostTimes.ContainsKey(recordName))
                {
                    if (append)
                        CostTimes[recordName] = CostTimes[recordName] + watch.Elapsed.TotalMilliseconds;
                    else
                    {
                        CostTimes.Remove(recordName);
                        CostTimes.Add(recordName, watch.Elapsed.TotalMilliseconds);
                    }
                }
                else
                    CostTimes.Add(recordName, watch.Elapsed.TotalMilliseconds);
                hasSet = false;
                setCount++;
            }
        }

        /// <summary>
        /// 輸出效能測試結果
        /// </summary>
        /// <returns></returns>
        public string SpeedDetial()
        {
            string detial = "";

            detial = string.Format("效能測試狀態:\nTotalCostTime={0}\nRound={1}\n", TotalCostTime, Round);

            foreach (var o in CostTimes)
                detial += string.Format("{0}:{1}\n", o.Key, o.Value);

            return detial;
        }
    }
}
