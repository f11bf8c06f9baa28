/*
 * Gives a config a name fixed at construction, which ModifierHolder uses as the key for grouping
 * instances.
 */
using DALRITRO.AbilitySystem.Base;

namespace DALRITRO.AbilitySystem.Configs {
    public class NamedCfg : INamedEntry {
        // Public constructor.
        public NamedCfg( string name ) {
            this.Name = name;
        }

        // Public properties.
        public string Name { get; private set; }
    }
}
