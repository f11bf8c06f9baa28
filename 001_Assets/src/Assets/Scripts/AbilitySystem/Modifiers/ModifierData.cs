/*
 * Enums for how a modifier's effect attaches and which flags it carries; the two [Flags] enums
 * combine with bitwise OR.
 */
using System;
using UnityEngine;
using DALRITRO.Basic.Config;

namespace DALRITRO.AbilitySystem.Modifiers {
    public enum EffectAttachType : int {
        FOLLOW_ORIGIN,
        FOLLOW_OVERHEAD,
        START_AT_CUSTOMORIGIN,
        WORLD_ORIGIN,
    }

    [Flags()]
    public enum ModifierAttribyteType : int {
        NONE = 0,

        IGNORE_INVULNERABLE = 1 << 0,

        Multiple = 1 << 1,

        PERMANENT = 1 << 2,
    }

    [Flags()]
    public enum ModifierBehavior : int {
        /// <summary>
        /// ModifierBehavior has no zero member, so an unset value matches no named flag.
        /// </summary>
        IsBuff = 1 << 0,
        IsDebuff = 1 << 1,
        IsHidden = 1 << 2,
        IsPurgable = 1 << 3,
    }
}
