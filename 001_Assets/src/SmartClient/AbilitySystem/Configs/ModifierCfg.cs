using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Configs {
    /// <summary>
    /// Shared settings for one modifier type. Name is the key that holders group instances by.
    /// </summary>
    public class ModifierCfg : NamedCfg {
        // Public constructor.
        public ModifierCfg( string name ) : base( name ) {
        }

        // Public properties.
        public ModifierAttribyteType Attribute { get; set; }

        public ModifierBehavior Behavior { get; set; }

        /// <summary>
        /// A negative value never expires. Zero or positive stops once run time reaches it.
        /// </summary>
        public Fix Duration { get; set; }

        public bool Passive { get; set; }

        /// <summary>
        /// Interval between think calls, in seconds.
        /// The think function will not be called unless this has a value.
        /// </summary>
        public Fix? ThinkInterval { get; set; }

        /// <summary>
        /// When set, detaching reverses one application of the effect.
        /// </summary>
        public bool UnapplyWhenRemove { get; set; }
    }
}
