/*
 * Kinds of AI action, numbered from zero with None first.
 */
using DALRITRO.AbilitySystem.Abilities;
using selritor.sync.controllers.game.actors.role;

namespace Assets.Target.App.Game.AI.Actions
{
	public enum AIActionType
	{
		None,
		PaintTo,
		Dead,
		Seek,
		Sneak,
		Wander
	}
}
