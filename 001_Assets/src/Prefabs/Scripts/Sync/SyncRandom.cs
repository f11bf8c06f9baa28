/*
 * Rotates a base direction by a random offset using fixed-point math. The System.Random is seeded
 * with 0, so its sequence repeats from the start.
 */
namespace DALRITRO.Sync.Controllers
{
    using System;
    using DALRITRO.Basic.FixNum;
    public class SyncRandom
    {
        public System.Random BaseRandom { get; set; }

        public SyncRandom()
        {
            BaseRandom = new System.Random(0);
        }

        public FixVec2 RandomForward(FixVec2 baseForward, int angle)
        {
            var baseAngle = FixMath.Atan2(baseForward.Y, baseForward.X);
            // The upper bound of Next is exclusive: angle 30 gives an offset from -30 to 29, and
            // angle 0 gives 0.
            int r = BaseRandom.Next(-angle, angle);
            var angleDeta = Fix.Ratio(r, 1);
            var fromAngle = baseAngle + angleDeta;
            var fromForward = new FixVec2(FixMath.Cos(fromAngle), FixMath.Sin(fromAngle));
            return fromForward;
        }
    }
}
