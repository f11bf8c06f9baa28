/*
 * Pairs a name with a level-based value that is created for each instance and exposed through
 * Content, which has no setter; Empty is a single shared static instance.
 */
using DALRITRO.AbilitySystem.Base;

namespace DALRITRO.AbilitySystem.Configs {
    public class NamedValueCfg : NamedCfg {
        public static readonly NamedValueCfg Empty = new NamedValueCfg( "_Empty_" );

        // Public constructor.
        public NamedValueCfg( string name ) : base( name ) {
        }

        // Public properties.
        public LevelBasedFix Content {
            get {
                return mValue;
            }
        }

        LevelBasedFix mValue = new LevelBasedFix();
    }
}
