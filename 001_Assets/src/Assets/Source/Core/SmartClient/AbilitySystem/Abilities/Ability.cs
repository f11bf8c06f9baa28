/*
 * Defines ability behaviour flags and cast result codes; OK is zero, so a zero result means the
 * cast succeeded.
 */
using DALRITRO.AbilitySystem.Base;
using selritor.sync.controllers.game.actors.role;
using System;
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Targets;

namespace DALRITRO.AbilitySystem.Abilities
{
	[Flags]
	public enum AbilityBehavior : int
	{
		/// <summary>
		/// Each value is a distinct power of two, so one ability can combine several behaviours by
		/// OR-ing them.
		/// </summary>
		Passive = 1,
		NoTarget = 2,
		UnitTarget = 4,
		PointTarget = 8,
		AOE = 16,
		ChannelStopable = 32,
	}

	public enum AbilityCastResult
	{
		OK = 0,
		NotCooldown = 1,
		StateError = 2,
		OutOfRange = 3,
		NoSuchAbility = 4,
		NoEnoughPoint = 5,
		CasterDied = 6,
	}
}
