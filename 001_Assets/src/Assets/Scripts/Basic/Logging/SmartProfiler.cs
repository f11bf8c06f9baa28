/*
 * Times named sections in one stack per category against a single running Stopwatch, and adds the
 * count and elapsed milliseconds under a "Category.name" key. BeginSample pushes a name with the
 * current tick count, and EndSample pops either the top entry or every entry down to a named one,
 * folding each pop into the shared sample table.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DALRITRO.Basic.Logging
{
    /// <summary>
    /// 分类采样: 统计每个采样的次数和耗时
    /// </summary>
    public class SmartProfiler
    {
        public enum Category
        {
            Update,
            Network,
            Sync,
            Battle,
            AbilitySystem,
            AIPlayer,
        }

        public class Sample
        {
            public int Count;
            public double TotalMilliseconds;
        }

        public static readonly SmartProfiler Instance = new SmartProfiler();

        /// <summary>
        /// One stack per category lets samples nest within a category and close innermost first
        /// without touching other categories.
        /// </summary>
        readonly Dictionary<Category, Stack<KeyValuePair<string, long>>> mOpened = new Dictionary<Category, Stack<KeyValuePair<string, long>>>();
        readonly Dictionary<string, Sample> mSamples = new Dictionary<string, Sample>();
        readonly Stopwatch mClock = Stopwatch.StartNew();

        public void BeginSample(Category category, string name)
        {
            Stack<KeyValuePair<string, long>> opened;
            if (!mOpened.TryGetValue(category, out opened))
                mOpened[category] = opened = new Stack<KeyValuePair<string, long>>();
            opened.Push(new KeyValuePair<string, long>(name, mClock.ElapsedTicks));
        }

        public void EndSample(Category category)
        {
            Stack<KeyValuePair<string, long>> opened;
            // Ending a sample with nothing open in that category does nothing.
            if (mOpened.TryGetValue(category, out opened) && opened.Count > 0)
                Close(category, opened.Pop());
        }

        public void EndSample(Category category, string name)
        {
            Stack<KeyValuePair<string, long>> opened;
            if (!mOpened.TryGetValue(category, out opened))
                return;
            // 关闭到同名采样为止
            while (opened.Count > 0)
            {
                // Samples opened above the named one are closed and counted at the same time: with
                // A, B, C open, ending "B" closes C and then B and leaves A. If the name isn't
                // open, the stack is emptied.
                KeyValuePair<string, long> top = opened.Pop();
                Close(category, top);
                if (top.Key == name)
                    break;
            }
        }

        void Close(Category category, KeyValuePair<string, long> opened)
        {
            // The enum's name forms the key prefix, e.g. "Network.Send", so equal names in
            // different categories are tracked apart.
            string key = category + "." + opened.Key;
            Sample sample;
            if (!mSamples.TryGetValue(key, out sample))
                mSamples[key] = sample = new Sample();
            sample.Count++;
            // Ticks are converted to milliseconds through the Stopwatch frequency: 5000 ticks at
            // 10,000,000 ticks per second add 0.5 ms.
            sample.TotalMilliseconds += (mClock.ElapsedTicks - opened.Value) * 1000.0 / Stopwatch.Frequency;
        }
    }
}
