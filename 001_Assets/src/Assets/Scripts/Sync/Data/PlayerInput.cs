/*
 * Joystick layout options and role animation states, from birth and death to running, firing and
 * tricks.
 */
using System;
using UnityEngine;

namespace selritor.sync.controllers.game.actors.role {
    public enum JoystickType {
        Single,
        Double,
    }

    public enum RoleAnimState {
        None,

        Born,
        Death,
        Win,

        Hurt,
        Idle,
        Run,
        Fire,
        Sneak,
        Trick,
    }
}
