/*
 * Extends a modifier config with the data a property modifier reads: the target key, the operation
 * and optional min and max protector keys. It also holds the callbacks the modifier invokes on
 * attach, detach, apply and unapply.
 */
using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.AbilitySystem.Properties;

namespace DALRITRO.AbilitySystem.Configs {
    public class PropertyModifierCfg : ModifierCfg {

        public delegate void PropertyMidifierAttackEventHandler(PropertyModifier modifier);
        public delegate void PropertyMidifierDettachEventHandler(PropertyModifier modifier);
        public delegate void PropertyModifierApplyEventHandler( PropertyModifier modifier );
        public delegate void PropertyModifierUnapplyEventHandler( PropertyModifier modifier );

        public PropertyModifierCfg( string name ) : base( name ) {}

        public PropertyKey TargetKey { get; set; }
        public Property.ModifiyOperation Operation { get; set; }
        /// <summary>
        /// A null protector key sets no bound on that side.
        /// </summary>
        public PropertyKey? MaxProtectorTargetKey { get; set; }
        public PropertyKey? MinProtectorTargetKey { get; set; }
        public bool AutoStopAfterApply { get; set; }

        /// <summary>
        /// Each callback is skipped when it is null.
        /// </summary>
        public PropertyMidifierAttackEventHandler OnAttach;
        public PropertyMidifierDettachEventHandler OnDettach;
        public PropertyModifierApplyEventHandler OnApply;
        public PropertyModifierUnapplyEventHandler OnUnApply;
    }
}
