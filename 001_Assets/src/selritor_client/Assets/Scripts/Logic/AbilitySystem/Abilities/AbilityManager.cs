/*
 * Keeps one lazily created Ability per name for its owner and routes name-based cast, stop and
 * per-frame tick calls to them. CastByName builds an ability from the shared config storage on
 * first use and caches it. Later casts, stops and ticks then reuse its state, such as cooldown and
 * current stage.
 */
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.FixNum;


namespace DALRITRO.AbilitySystem.Abilities
{
    public class AbilityManager
    {

        /// <summary>
        /// Entries are stored under the config's Name when created, while lookups use the caller's
        /// string.
        /// </summary>
        private Dictionary<string, Ability> mNamedAbilities = new Dictionary<string, Ability>();

        public LogicRole Owner { get; private set; }

        public AbilityManager(LogicRole owner)
        {
            Owner = owner;
        }

        public AbilityCastResult CastByName(string abilityName, bool checkOnly = false)
        {
            Ability ability = null;
            AbilityCastResult result = AbilityCastResult.NoSuchAbility;

            if (mNamedAbilities.TryGetValue(abilityName, out ability))
            {
                result = ability.Cast(checkOnly);
            }
            else
            {
                // The ability is created and cached on first use even when checkOnly is true.
                AbilityCfg acfg = AbilityConfigStorage.Instance.AbilityConfigs.FindByName(abilityName);

                if (acfg != null)
                {
                    ability = new Ability();
                    ability.Config = acfg;
                    mNamedAbilities[acfg.Name] = ability;
                    ability.Caster = Owner;
                    result = ability.Cast(checkOnly);
                }
            }

            // On a mana shortage, the owner's LowManaThreshold is set to the ability's cost, so a
            // 30-mana ability sets it to 30. When no config exists, the result stays NoSuchAbility
            // and this branch is not reached.
            if (result == AbilityCastResult.NoEnoughPoint &&
               ability.Config.CostTargetPropery == PropertyKey.Mana)
            {
                Owner.AbilitySystem.Properties[PropertyKey.LowManaThreshold].OriginalValue = ability.GetCost();
            }

            return result;
        }

        /// <summary>
        /// Only abilities that were already created by a cast can be stopped; unknown or empty
        /// names are ignored.
        /// </summary>
        public void StopByName(string abilityName)
        {
            if (string.IsNullOrEmpty(abilityName))
            {
                return;
            }

            Ability abilityInstance = null;
            // 如果已经执行过, 则Stop
            if (mNamedAbilities.TryGetValue(abilityName, out abilityInstance))
            {
                abilityInstance.Stop();
            }
        }
        
        public void Tick(FixNum.Fix delta)
        {
            foreach (var kv in mNamedAbilities)
            {
                kv.Value.Tick(delta);
            }
        }
    }
}
