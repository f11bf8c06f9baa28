/*
 * StateType flags mark unit states; None is zero and the other members combine bitwise.
 */
using System;

namespace DALRITRO.AbilitySystem.States {
    [Flags()]
    public enum StateType : int {
        None = 0,
        Dead = 1,
        Sneak = 1 << 1,
        ChannelLock = 1 << 2,
        FightEngaged = 1 << 3,
    }
}
