/*
 * Holds the latest input value and accumulates elapsed time; subclasses override Input, Reset and
 * Update to add their own figures.
 */
namespace DALRITRO.Basic.Statistic {
    public class AbsStatistic<T> {
            public AbsStatistic() {

            }
            public virtual void Input(T t) {
                this.Current = t;
            }
            public virtual void Reset() {
                this.Current = default(T);
            }
            public virtual void Update(float deltaTime) {
                this.Time += deltaTime;
            }
            public T Current { get; protected set; }
            public float Time { get; protected set; }
    }
}
