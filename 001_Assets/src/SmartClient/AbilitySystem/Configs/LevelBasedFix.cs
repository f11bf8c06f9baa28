/*
 * Stores fixed-point values indexed by level. They are filled either from floats converted by
 * FixHelper.Float2Fix or by copying another table, and read by clamping the level into the list.
 * Both Set overloads replace the whole contents rather than appending.
 */
using System.Collections.Generic;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Configs {
    /// <summary>
    /// 按等级取值的定点数表: 第1级对应第一个值, 超出已配置的等级时取最后一个值
    /// </summary>
    public class LevelBasedFix {
        // Public constructor.
        public LevelBasedFix() {
        }

        // Public methods.
        public void Set( params float[] values ) {
            mValues.Clear();
            foreach(var value in values)
            {
                mValues.Add( FixHelper.Float2Fix( value ) );
            }
        }

        public void Set( LevelBasedFix other ) {
            mValues.Clear();
            mValues.AddRange( other.mValues );
        }

        /// <summary>
        /// 未配置任何值时为0
        /// </summary>
        public Fix GetByLevel( int level ) {
            if(mValues.Count == 0)
            {
                return Fix.Zero;
            }
            // Levels are 1-based, and level 0 or below clamps to the first value. For example,
            // with three values, level 5 becomes index 4, which clamps to 2.
            int index = level - 1;
            if(index < 0)
            {
                index = 0;
            }
            if(index >= mValues.Count)
            {
                index = mValues.Count - 1;
            }
            return mValues[index];
        }

        // Nonpublic members.
        List<Fix> mValues = new List<Fix>();
    }
}
