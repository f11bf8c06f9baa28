/*
 * Keeps a role's modifiers grouped by config name, with each name mapping to a set of instances.
 * Adding binds the owner and attaches the modifier. Unless the config allows Multiple, existing
 * instances under the same name are detached first, so the newcomer replaces them. Tick runs each
 * running modifier, then detaches and drops every one that has stopped.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic.FixNum;
using System.Collections.Generic;

namespace DALRITRO.AbilitySystem.Modifiers {
    public class ModifierHolder<MODIFIER> where MODIFIER : Modifier, new() {
        public LogicRole Owner { get; private set; }
        public int Count
        {
            get
            {
                // Sums the instances in all sets; names whose sets were emptied stay in the map
                // and add zero.
                var count = 0;
                foreach(var pair in mNamedModifiers)
                {
                    count += pair.Value.Count;
                }
                return count;
            }
        }

        public ModifierHolder(LogicRole owner)
        {
            this.Owner = owner;
        }

        private void onModifierAdded(MODIFIER modifier)
        {
            modifier.Owner = this.Owner;
            modifier.Attach();
        }

        private void onModifierRemoved(MODIFIER modifier)
        {
            modifier.Dettach();
            modifier.Owner = null;
        }

        public void AddModifier(MODIFIER modifier)
        {
            HashSet<MODIFIER> set = null;
            if(!mNamedModifiers.TryGetValue(modifier.Config.Name, out set))
            {
                set = new HashSet<MODIFIER>();
                mNamedModifiers[modifier.Config.Name] = set;
            }
            // Without the Multiple flag, at most one instance per name is kept: adding a second
            // detaches and clears the first, which reverses its effect when its config asks for
            // that.
            if(!modifier.Config.Attribute.HasFlag(ModifierAttribyteType.Multiple))
            {
                foreach(var oldModifier in set)
                {
                    onModifierRemoved(oldModifier);
                }
                set.Clear();
            }
            set.Add(modifier);
            onModifierAdded(modifier);
        }

        public bool RemoveModifier(MODIFIER modifier)
        {
            HashSet<MODIFIER> set = null;
            if(mNamedModifiers.TryGetValue(modifier.Config.Name, out set))
            {
                onModifierRemoved(modifier);
                var result = set.Remove(modifier);
                return result;
            }
            return false;
        }

        /// <summary>
        /// Remove all the modifier which map to the name.
        /// </summary>
        /// <returns>How many instance is removed.</returns>
        public int ClearModifierByName(string name)
        {
            var cnt = 0;
            HashSet<MODIFIER> set = null;
            if(mNamedModifiers.TryGetValue(name, out set))
            {
                cnt = set.Count;
                foreach(var oldModifier in set)
                {
                    onModifierRemoved(oldModifier);
                }
                // The set is emptied, but its key stays in the map for later adds.
                set.Clear();
            }
            return cnt;
        }

        public void Tick(Fix delta)
        {
            foreach(var pair in mNamedModifiers)
            {
                foreach(var modifer in pair.Value)
                {
                    if(modifer.IsRunning)
                    {
                        modifer.Tick(delta);
                    }
                    // Checked after Tick, so a modifier whose duration ends this step is removed
                    // in the same pass; one that had already stopped is removed without ticking.
                    if(!modifer.IsRunning)
                    {
                        mDelayRemove.Add(modifer);
                    }
                }
                // Removal waits until iteration over the set has finished, because changing a
                // HashSet during foreach throws InvalidOperationException; the shared buffer is
                // cleared for each name.
                foreach(var modifer in mDelayRemove)
                {
                    onModifierRemoved(modifer);
                    pair.Value.Remove(modifer);
                }
                mDelayRemove.Clear();
            }
        }

        Dictionary<string, HashSet<MODIFIER>> mNamedModifiers = new Dictionary<string, HashSet<MODIFIER>>();
        HashSet<MODIFIER> mDelayRemove = new HashSet<MODIFIER>();
    }
}
