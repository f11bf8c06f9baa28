/*
 * Provides static filters that decide whether a target fits a searcher: one by exclusion flags,
 * and one by team relation using the two roles' session factions.
 */
using selritor.sync.controllers.game.actors.role;

namespace DALRITRO.AbilitySystem.Targets {

    public class TargetSelectHelper {
        public static bool IsMatch( ExcludeType matcher, LogicRole searcher, LogicRole target ) {
            // Returns true only when the Dead flag is set and the target is alive, so a matcher
            // without that flag rejects every target.
            if(matcher.HasFlag( ExcludeType.Dead ))
            {
                // 至少保证target活着
                if(!target.AbilitySystem.IsOwnerDead)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsMatch( TeamType matcher, LogicRole searcher, LogicRole target ) {
            switch(matcher)
            {
                case TeamType.None:
                    {
                        // 允许无目标技能释放吧
                        return false;
                    }
                case TeamType.Friendly:
                    {
                        // Friendly needs equal factions and Enemy needs different ones.
                        if(target.Session.Faction != searcher.Session.Faction)
                        {
                            return false;
                        }
                        break;
                    }
                case TeamType.Enemy:
                    {
                        if(target.Session.Faction == searcher.Session.Faction)
                        {
                            return false;
                        }
                        break;
                    }
                case TeamType.Both:
                    break;
            }
            // Both, and any value not listed above, accept the target, while None rejects it.
            return true;
        }
    }
}
