/*
 * Gives one role a single entry point for its modifiers. A named config is looked up in the shared
 * AbilityConfigStorage and wrapped in a new PropertyModifier or StateModifier. It is then handed
 * to one of two ModifierHolder instances bound to the same owner, which attach it at once. Tick
 * advances both holders each step, so expired modifiers are detached and removed, and the Clear
 * methods detach every instance that shares a name.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;

namespace DALRITRO.AbilitySystem.Modifiers {
    public class ModifierManager {
        // Public constructor.
        public ModifierManager(LogicRole owner) {
            this.Owner = owner;
            // Both holders receive the owner here, so every modifier they take is bound to this
            // role when it is attached.
            mPropertityModifiers = new ModifierHolder<PropertyModifier>(this.Owner);
            mStateModifiers = new ModifierHolder<StateModifier>(this.Owner);
        }


        // Public properties.
        public LogicRole Owner { get; private set; }
        public int Count {
            get {
                // Counts live instances across both holders rather than distinct names, so a name
                // with several stacked instances counts each one.
                return mStateModifiers.Count + mPropertityModifiers.Count;
            }
        }

        // Public methods.
        public void Tick(Fix delta) {
            global::DALRITRO.Basic.Logging.SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "StateModifiers");
            // In every step, state modifiers are advanced and pruned before property modifiers
            // are.
            mStateModifiers.Tick(delta);
            global::DALRITRO.Basic.Logging.SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "StateModifiers");
            global::DALRITRO.Basic.Logging.SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "PropertityModifiers");
            mPropertityModifiers.Tick(delta);
            global::DALRITRO.Basic.Logging.SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "PropertityModifiers");
        }

        public void AddPropertyModifer(string name, Fix param) {
            // The as cast yields null both when no config has this name and when the entry is not
            // a PropertyModifierCfg; in either case only an error is logged and nothing is added.
            PropertyModifierCfg config = AbilityConfigStorage.Instance.PropertyModifierConfigs.FindByName(name) as PropertyModifierCfg;
            if(config != null)
            {
                var modifier = new PropertyModifier();
                modifier.Config = config;
                modifier.Param = param;
                // The holder attaches the modifier immediately, which applies Param to the target
                // property once.
                mPropertityModifiers.AddModifier(modifier);
            }
            else
            {
                SCLogger.LogError("ModifierManager", $"Cannot find property modifier[{name}]");
            }
        }

        public void AddStateModifer(string name)
        {
            StateModifierCfg config = AbilityConfigStorage.Instance.StateModifierConfigs.FindByName(name) as StateModifierCfg;
            if(config != null)
            {
                var modifier = new StateModifier();
                modifier.Config = config;
                mStateModifiers.AddModifier(modifier);
            }
            else
            {
                SCLogger.LogError("ModifierManager", $"Cannot find state modifier[{name}]");
            }
        }

        public void ClearStateModifer(string name) {
            mStateModifiers.ClearModifierByName(name);
        }

        public void ClearPropertyModifer(string name) {
            mPropertityModifiers.ClearModifierByName(name);
        }

        // Nonpublic members.
        ModifierHolder<PropertyModifier> mPropertityModifiers;
        ModifierHolder<StateModifier> mStateModifiers;
    }
}
