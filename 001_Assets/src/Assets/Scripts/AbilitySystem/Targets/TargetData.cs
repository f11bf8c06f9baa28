/*
 * Enums for selecting ability targets: which units to exclude, what a runtime target is, its
 * category, the team relation and how targets are matched.
 */
using System;
using UnityEngine;
using DALRITRO.Basic.Config;

namespace DALRITRO.AbilitySystem.Targets {
    [Flags()]
    public enum ExcludeType : int {
        None = 0,

        Dead = 1 << 0,
    }

    public enum RuntimeTargetType {
        None,
        Unit,
        Location,
    }

    public enum CategoryType {
        All,           // 全部
    }

    public enum TeamType {
        None,

        Enemy,         // 敌对关系

        Friendly,      // 友方关系

        Both,          // 全部
    }

    public enum TargetMatchMethodType {
        Caster,         // 施法者
    }
}
