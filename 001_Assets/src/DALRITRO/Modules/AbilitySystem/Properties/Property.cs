/*
 * Holds one numeric stat as a base value and a current value. Operations change the current value
 * by a constant or by a fraction of the base. Range protectors clamp the current value to other
 * properties, and its raw current value feeds a content hash.
 */
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Data;

namespace DALRITRO.AbilitySystem.Properties {
    public class Property : IContentVarifiable{
        #region Public Types
        public enum ModifiyOperation {
            None = 0,
            ConstantAdd = 1,
            AddScale = 2,
            /// <summary>
            /// Reversed operations carry this high bit on top of their base value, so ConstantSub
            /// is 1 plus 2^28 and SubScale is 2 plus 2^28.
            /// </summary>
            ReverseMagic = 1 << 28,
            ConstantSub = ConstantAdd | ReverseMagic,
            SubScale = AddScale | ReverseMagic,

        }
        public class ModifiyOperationHelper {
            static int intReverseMagic = (int)ModifiyOperation.ReverseMagic;

            public static Property.ModifiyOperation Reverse(Property.ModifiyOperation op) {
                var result = op;
                // Values above the bit have it removed and all others get it added, so ConstantSub
                // becomes ConstantAdd and back again; None becomes ReverseMagic, which
                // ApplyModification ignores.
                if((int)op > intReverseMagic)
                {
                    result = (Property.ModifiyOperation)((int)op - intReverseMagic);
                }
                else 
                {
                    result = (Property.ModifiyOperation)((int)op + intReverseMagic);
                }
                return result;
            }
        }

        #endregion

        #region Public Properties
        public Fix OriginalValue {
            get {
                return mOriginalValue;
            }
            // Setting the base also resets the current value, which drops any applied
            // modifications.
            set {
                mOriginalValue = value;
                mValue = value;
            }
        }

        public Fix Value {
            get {
                return mValue;
            }
            set {
                mValue = value;
            }
        }

        #endregion

        #region Public Methods

        public Fix ApplyModification(ModifiyOperation op, Fix param)
        {
            // Returns the signed change made to Value; any operation not listed changes nothing
            // and returns zero.
            switch(op)
            {
                case Property.ModifiyOperation.ConstantAdd:
                    Value += param;
                    return param;
                case Property.ModifiyOperation.ConstantSub:
                    Value -= param;
                    return -param;
                case Property.ModifiyOperation.AddScale:
                    {
                        // Scaling uses the base, not the current value: base 100 with param 0.2
                        // adds 20 each time, and SubScale with the same param removes exactly 20.
                        var addValue = mOriginalValue * param;
                        Value += addValue;
                        return addValue; 
                    }
                case Property.ModifiyOperation.SubScale:
                    {
                        var subValue = mOriginalValue * param;
                        Value -= subValue;
                        return -subValue;
                    }
                default:
                    return Fix.Zero;
            }
        }

        public void ApplyRangeProtectors( Property min, Property max ) {
            if(min != null && this.Value < min.Value)
            {
                // Writes the field directly; min is checked first, so when min exceeds max the
                // result is max.
                this.mValue = min.Value;
            }
            if(max != null && this.Value > max.Value )
            {
                this.mValue = max.Value;
            }
        }

        public int GetContentHashCode() {
            int hashCode = mValue.Raw;
            return hashCode;
        }
        #endregion

        #region Nonpublic Members
        Fix mOriginalValue = Fix.Zero;
        Fix mValue = Fix.Zero;
        #endregion
    }
}
