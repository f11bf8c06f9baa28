/*
 * Implements a modifier that changes one numeric property of its owner. On attach it applies its
 * configured operation with Param, each think reapplies it, and on detach it may apply the
 * reversed operation. Every change is clamped by optional min and max protector properties, and
 * config callbacks fire around these steps.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;

namespace DALRITRO.AbilitySystem.Modifiers {
    public class PropertyModifier : Modifier {
        #region Public Properties
        public Fix Param { get; set; }
        #endregion

        protected override void onAttached()
        {
            // The config is cached before base.onAttached because the base calls onApply, which
            // reads this field; the OnAttach callback therefore runs after the first application.
            mPropertyModifierConfig = this.Config as PropertyModifierCfg;
            base.onAttached();
            if(mPropertyModifierConfig.OnAttach != null)
            {
                mPropertyModifierConfig.OnAttach(this);
            }
        }

        protected override void onDettached()
        {
            if(mPropertyModifierConfig.OnDettach != null)
            {
                mPropertyModifierConfig.OnDettach(this);
            }
            // The base call may run onApply(true) to undo the change, so the cached config can
            // only be cleared afterwards.
            base.onDettached();
            mPropertyModifierConfig = null;
        }

        protected override void onApply(bool reverse = false)
        {
            if(Owner == null)
            {
                SCLogger.LogError("Property modifier:[{0}]Owner is null", Config.Name);
            }
            var op = mPropertyModifierConfig.Operation;
            if(reverse)
            {
                // Reversing swaps add for subtract, so ConstantAdd with Param 5 becomes
                // ConstantSub with the same 5.
                op = Property.ModifiyOperationHelper.Reverse(op);
            }
            Owner.AbilitySystem.Properties.ApplyModificationWithRangeProtectors(mPropertyModifierConfig.TargetKey, 
                    op, Param, mPropertyModifierConfig.MinProtectorTargetKey, mPropertyModifierConfig.MaxProtectorTargetKey);
            // Only the forward apply fires OnApply and only the reverse fires OnUnApply.
            if(mPropertyModifierConfig.OnApply != null
                && reverse == false)
            {
                mPropertyModifierConfig.OnApply(this);
            }
            if(mPropertyModifierConfig.OnUnApply != null
                && reverse)
            {
                mPropertyModifierConfig.OnUnApply(this);
            }
        }

        PropertyModifierCfg mPropertyModifierConfig;
    }
}
