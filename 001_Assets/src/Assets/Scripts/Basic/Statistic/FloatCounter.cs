/*
 * Keeps a running count, sum, average, maximum and minimum of float inputs, and can copy all of
 * them into a separate FloatCounter.
 */
using UnityEngine;

namespace DALRITRO.Basic.Statistic {
    public class FloatCounter : AbsStatistic<float> {

        public FloatCounter() {

        }
        
        public float Max { get; protected set; }
        public float Min { get; protected set; }
        public float Avg { get; protected set; }
        public float Sum { get; protected set; }
        public int Count { get; protected set; }

        /// <summary>
        /// After Reset, the inputs 2 then 4 give Count 2, Sum 6, Avg 3, Max 4 and Min 2.
        /// </summary>
        public override void Input(float val) {
            base.Input(val);
            this.Count += 1;
            this.Sum += val;
            this.Avg = this.Sum / this.Count;
            this.Max = Mathf.Max(val, this.Max);
            this.Min = Mathf.Min(val, this.Min);
        }

        /// <summary>
        /// Reset gives Min a high start of 999999 so that the first Input replaces it; without a
        /// Reset, Min begins at 0.
        /// </summary>
        public override void Reset() {
            base.Reset();
            this.Max = 0;
            this.Min = 999999;
            this.Sum = 0;
            this.Avg = 0;
            this.Count = 0;
        }

        public override void Update(float deltaTime) {
            base.Update(deltaTime);
        }

        /// <summary>
        /// Returns a separate counter, so later inputs to this one leave the copy unchanged.
        /// </summary>
        public FloatCounter Snapshot() {
            var _val = new FloatCounter();
            _val.Min = this.Min;
            _val.Max = this.Max;
            _val.Sum = this.Sum;
            _val.Time = this.Time;
            _val.Current = this.Current;
            _val.Count = this.Count;
            _val.Avg = this.Avg;
            return _val;
        }
    }
}
