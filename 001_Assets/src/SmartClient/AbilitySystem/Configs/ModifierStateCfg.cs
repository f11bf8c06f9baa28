/*
 * Defines how a state modifier acts: which flag it targets and whether applying turns that flag
 * on, turns it off or leaves it alone. It also holds callbacks for attach, detach, apply and
 * unapply.
 */
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.AbilitySystem.States;

namespace DALRITRO.AbilitySystem.Configs {
    public enum StateModifierOperation {
        Enabled,
        Disabled,
        /// <summary>
        /// NoAction changes no state, yet the apply and unapply callbacks still fire.
        /// </summary>
        NoAction,
    }

    public class StateModifierCfg : ModifierCfg {

        public delegate void StateModifierAttackEventHandler(StateModifier modifier);
        public delegate void StateModifierDettachEventHandler(StateModifier modifier);
        public delegate void StateModifierApplyEventHandler( StateModifier modifier );
        public delegate void StateModifierUnapplyEventHandler( StateModifier modifier );

        public StateModifierCfg( string name ) : base( name ) {}

        public StateModifierOperation Operation { get; set; }
        /// <summary>
        /// The flag that is switched on or off in the owner's StateManager.
        /// </summary>
        public StateType StateKey { get; set; }

        public StateModifierAttackEventHandler OnAttach;
        public StateModifierDettachEventHandler OnDettach;
        public StateModifierApplyEventHandler OnApply;
        public StateModifierUnapplyEventHandler OnUnApply;
    }
}
