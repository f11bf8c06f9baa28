/*
 * Player action bit flags that can be OR-ed; None is zero.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Abilities;

public enum PlayerAction : int
{
	None = 0,
	Fire = 0x1,
	Sneak = 0x2,
	Skill = 0x4
}
