/*
 * Serves one lazily created shared store of four registries: ability configs, property modifiers,
 * state modifiers and named values, each keyed by name through NameBasedRegister. The
 * Create...ByName methods are get-or-create. They look a name up, register a new config only when
 * none is found, and return that single instance, so repeated loads of the same name fill one
 * object. Property and state modifiers live in separate registers, both typed as the ModifierCfg
 * base.
 */
using DALRITRO.AbilitySystem.Base;

namespace DALRITRO.AbilitySystem.Configs {
    /// <summary>
    /// 全局的技能, 修改器与命名数值配置, 按名字查找
    /// </summary>
    public class AbilityConfigStorage {
        // Public properties.
        public static AbilityConfigStorage Instance {
            get {
                // Created on the first read of Instance. Nothing in this class clears sInstance,
                // so registered configs live as long as the process.
                if(sInstance == null)
                {
                    sInstance = new AbilityConfigStorage();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Named values have no Create helper here; entries go in through this register directly.
        /// </summary>
        public NameBasedRegister<NamedValueCfg> NamedValues {
            get {
                return mNamedValues;
            }
        }

        public NameBasedRegister<AbilityCfg> AbilityConfigs {
            get {
                return mAbilityConfigs;
            }
        }

        public NameBasedRegister<ModifierCfg> PropertyModifierConfigs {
            get {
                return mPropertyModifierConfigs;
            }
        }

        public NameBasedRegister<ModifierCfg> StateModifierConfigs {
            get {
                return mStateModifierConfigs;
            }
        }

        // Public methods.
        /// <summary>
        /// 同名的配置已存在时返回它, 否则新建并登记
        /// </summary>
        public AbilityCfg CreateAbilityConfigByName( string name ) {
            AbilityCfg cfg = mAbilityConfigs.FindByName( name );
            if(cfg == null)
            {
                cfg = new AbilityCfg( name );
                mAbilityConfigs.Register( cfg );
            }
            return cfg;
        }

        public PropertyModifierCfg CreatePropertyModifierConfigByName( string name ) {
            // If the name is held by a ModifierCfg that is not a PropertyModifierCfg, the as-cast
            // yields null and a second config with the same name is registered. The outcome then
            // depends on how NameBasedRegister handles duplicates.
            PropertyModifierCfg cfg = mPropertyModifierConfigs.FindByName( name ) as PropertyModifierCfg;
            if(cfg == null)
            {
                cfg = new PropertyModifierCfg( name );
                mPropertyModifierConfigs.Register( cfg );
            }
            return cfg;
        }

        public StateModifierCfg CreateStateModifierConfigByName( string name ) {
            // The same as-cast rule as for property modifiers applies, with StateModifierCfg.
            StateModifierCfg cfg = mStateModifierConfigs.FindByName( name ) as StateModifierCfg;
            if(cfg == null)
            {
                cfg = new StateModifierCfg( name );
                mStateModifierConfigs.Register( cfg );
            }
            return cfg;
        }

        // Nonpublic members.
        static AbilityConfigStorage sInstance;

        NameBasedRegister<NamedValueCfg> mNamedValues = new NameBasedRegister<NamedValueCfg>();
        NameBasedRegister<AbilityCfg> mAbilityConfigs = new NameBasedRegister<AbilityCfg>();
        NameBasedRegister<ModifierCfg> mPropertyModifierConfigs = new NameBasedRegister<ModifierCfg>();
        NameBasedRegister<ModifierCfg> mStateModifierConfigs = new NameBasedRegister<ModifierCfg>();
    }
}
