/*
 * Holds one named ability's settings: its behavior, the property that pays the cast cost, its
 * event handler settings, and per-level tables for cooldown, channel, spell, cost, phase and cast
 * range. Each Get method reads its table with the given level, so an empty table yields zero and
 * levels past the end reuse the last entry. Four tables and the handler set have public getters
 * through which they are filled; phase time and cast range have no such accessor.
 */
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Configs {
    /// <summary>
    /// AbilityConfigStorage.CreateAbilityConfigByName creates these and registers them by name.
    /// </summary>
    public class AbilityCfg : NamedCfg {
        // Public constructor.
        public AbilityCfg( string name ) : base( name ) {
        }

        // Public properties.
        public AbilityBehavior Behavior { get; set; }

        /// <summary>
        /// 施法消耗计在哪个属性上
        /// </summary>
        public PropertyKey CostTargetPropery { get; set; }

        /// <summary>
        /// The same instance is returned on every call, so callers fill the handler set in place.
        /// </summary>
        public AbilityEventHandlerCfg EventHandlers {
            get {
                return mEventHandlers;
            }
        }

        /// <summary>
        /// Exposes the table object itself, so a caller's Set changes what GetCooldown returns.
        /// </summary>
        public LevelBasedFix Cooldown {
            get {
                return mCooldown;
            }
        }

        public LevelBasedFix ChannelTime {
            get {
                return mChannelTime;
            }
        }

        public LevelBasedFix SpellTime {
            get {
                return mSpellTime;
            }
        }

        public LevelBasedFix Cost {
            get {
                return mCost;
            }
        }

        // Public methods.
        public Fix GetCooldown( int level ) {
            return mCooldown.GetByLevel( level );
        }

        public Fix GetPhaseTime( int level ) {
            return mPhaseTime.GetByLevel( level );
        }

        public Fix GetChannelTime( int level ) {
            return mChannelTime.GetByLevel( level );
        }

        public Fix GetSpellTime( int level ) {
            return mSpellTime.GetByLevel( level );
        }

        public Fix GetCost( int level ) {
            return mCost.GetByLevel( level );
        }

        public Fix GetCastRange( int level ) {
            return mCastRange.GetByLevel( level );
        }

        // Nonpublic members.
        AbilityEventHandlerCfg mEventHandlers = new AbilityEventHandlerCfg();
        /// <summary>
        /// The class itself never replaces these tables, so references handed out by the getters
        /// stay valid.
        /// </summary>
        LevelBasedFix mCooldown = new LevelBasedFix();
        LevelBasedFix mChannelTime = new LevelBasedFix();
        LevelBasedFix mSpellTime = new LevelBasedFix();
        LevelBasedFix mCost = new LevelBasedFix();
        // 现有的英雄配置都不设置前摇与施法距离, 取0
        LevelBasedFix mPhaseTime = new LevelBasedFix();
        LevelBasedFix mCastRange = new LevelBasedFix();
    }
}
