/*
 * Drives one computer-controlled player by loading a behaviour tree by name and stepping it in
 * Update, while public methods such as IsDead, changeCurrentAction and testCurrentAction pick and
 * tick one IAIAction at a time through mActionManager. The controlled LogicRole is found lazily by
 * matching its session, and its mana, position and faction feed those choices. Per-level tuning
 * lists are indexed by AILevel, so each must hold more than AILevel entries. Target searches go
 * through AIPlayerController.singleton using matcher and sorter delegates built here. Disabling
 * the agent, its death, and Destory each clear the running action.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using behaviac;
using Assets.Target.App.Game.AI.Actions;
using SC;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Controllers;
using DALRITRO.AbilitySystem;
using DALRITRO.AbilitySystem.Properties;
using com.selritor.moba.entitys;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.App.Game.Battle.Actors;
using Assets.Target.App.Game.Battle.Configs;
using Assets.Target.App.Game.Battle.Configs.Defines;
using Assets.Target.Common.Controllers;
using Assets.Target.Common.Tools;
public class AIPlayer:Agent
{
	/// <summary>
	/// Index into every per-level list below.
	/// </summary>
	public int AILevel = 0;

	/// <summary>
	/// Type of the action last chosen; testCurrentAction switches on it, and None makes that test
	/// fail.
	/// </summary>
	public AIActionType CurrentActionType = AIActionType.None;
	/// <summary>
	/// Per-level thresholds: a roll in 1..99 below the entry opens the attack branch, so an entry
	/// of 40 passes on 39 of 99 rolls.
	/// </summary>
	private List<int> AttackActionRollPoint = new List<int>(0);
	public List<int> PaintActionRollPoint = new List<int>(0);
	/// <summary>
	/// Per-level painted-tile ratios; index 0 also serves as the ratio assumed when no paint
	/// manager module is found, and the enemy search runs only while the measured ratio is below
	/// the entry for AILevel.
	/// </summary>
	public List<int> PaintedTileRatio = new List<int>(0);
	/// <summary>
	/// Per-level search radius in whole units, turned into a Fix by getEnemyAround.
	/// </summary>
	private List<int> SearchEnemyRange = new List<int>(0);
	public void _set_AttackActionRollPoint(List<int> value)
	{
		AttackActionRollPoint = value;
	}

	public List<int> _get_AttackActionRollPoint()
	{
		return AttackActionRollPoint;
	}

	public void _set_SearchEnemyRange(List<int> value)
	{
		SearchEnemyRange = value;
	}

	public List<int> _get_SearchEnemyRange()
	{
		return SearchEnemyRange;
	}


	/// <summary>
	/// Drops the running action and picks a new one in priority order: sneak when mana is under 30%
	/// of max, then seek an enemy, then paint or wander. For example, mana 20 of 100 gives 0.2, so
	/// sneak is chosen, and the later branches are skipped if it is running.
	/// </summary>
	public void changeCurrentAction()
	{
		IAIAction actionChange = null;
		CurrentActionType = AIActionType.None;
		mActionManager.clearAction();
		if (CheckBulletPercent() < 0.3f)
		{
			actionChange = new AIPlayerSneakAction(this);
			mActionManager.changeAction(actionChange);
		}

		// Each later branch runs only while no action is running, so an earlier choice suppresses
		// it.
		if (mActionManager.getRunningAction() == null)
		{
			// The integer overload of UnityEngine.Random.Range excludes the upper bound, so the
			// roll is 1..99.
			if (UnityEngine.Random.Range(1, 100) < AttackActionRollPoint[AILevel])
			{
				float percentage = PaintedTileRatio[0];
				var paintManager = DALRITRO.App.Module.FindModule<Assets.Target.App.Game.Modules.PaintManagerModule>();
				if (paintManager != null)
				{
					// When the module exists, its ratio for this role replaces the fallback.
					percentage = paintManager.GetBattleTileRatio(GetRole());
				}

				if (percentage < PaintedTileRatio[AILevel])
				{
					var target = getEnemyAround(SearchEnemyRange[AILevel]);
					if (target != null)
					{
						actionChange = new AIPlayerSeekAction(this, target);
						mActionManager.changeAction(actionChange);
					}
				}
			}

			if (mActionManager.getRunningAction() == null)
			{
				if (UnityEngine.Random.Range(1, 100) < PaintActionRollPoint[AILevel])
				{
					actionChange = new AIPlayerPaintToAction(this);
					mActionManager.changeAction(actionChange);
				}
				else
				{
					actionChange = new AIPlayerWanderAction(this);
					mActionManager.changeAction(actionChange);
				}
			}
		}
		// actionChange holds the last action created, so CurrentActionType follows it; if none was
		// created, the type stays None.
		if (actionChange != null)
		{
			CurrentActionType = actionChange.mActionType;
		}
	}

	/// <summary>
	/// Ratio of current to maximum mana as a float; for example, 45 of 150 gives 0.3, which is not
	/// below the sneak threshold.
	/// </summary>
	public float CheckBulletPercent()
	{
		float result = (float)(GetRole().AbilitySystem.Properties[PropertyKey.Mana].Value / GetRole().AbilitySystem.Properties[PropertyKey.MaxMana].Value);
		if (needLogJob)
		{
			LogJob($"CheckBulletPercent:{result}");
		}

		return result;
	}

	/// <summary>
	/// Besides reporting death, this switches to a dead action, but only if the running action is
	/// not already of type Dead, so repeated calls do not restart it.
	/// </summary>
	public bool IsDead()
	{
		var result = GetRole().AbilitySystem.IsOwnerDead;
		if (result)
		{
			IAIAction currentAction = mActionManager.getRunningAction();
			if (currentAction == null || currentAction.mActionType != AIActionType.Dead)
			{
				var actionChange = new AIPlayerDeadAction(this);
				mActionManager.changeAction(actionChange);
				CurrentActionType = AIActionType.Dead;
			}
		}

		if (needLogJob)
		{
			LogJob($"IsDead = {result}");
		}

		return result;
	}

	public bool IsStandOnMyFaction()
	{
		// A positive faction factor at the role's own position counts as standing on its side;
		// zero or negative does not.
		var result = AIPlayerController.singleton.GetFactionFactor(GetRole(), GetRole().Position) > 0;

		if (needLogJob)
		{
			LogJob($"IsStandOnMyFaction = {result}");
		}

		return result;
	}

	/// <summary>
	/// Returns false for None. For the listed types it ticks the running action and returns whether
	/// it still runs after that tick. Any other type returns true without ticking.
	/// </summary>
	public bool testCurrentAction()
	{
		switch (CurrentActionType)
		{
			case AIActionType.None: //失败
				return false;
			case AIActionType.Wander:
			case AIActionType.Sneak:
			case AIActionType.Seek:
			case AIActionType.Dead:
			case AIActionType.PaintTo:
			{
				IAIAction currentAction = mActionManager.getRunningAction();
				if (currentAction != null && currentAction.IsRunning)
				{
					currentAction.TickCheck();
					return currentAction.IsRunning;
				}
				else
				{
					return false;
				}
			}
			default:
				return true;
		}
	}

	#region 行为树部分

	protected string mBehaviorTreeName;
	private SyncLogic mSyncLogic;
	private PlayerSession mUserSession;
	private LogicRole mRole;

	/// <summary>
	/// Update calls btexec only while this is BT_RUNNING, so once the tree reports success, failure
	/// or invalid, it is not stepped again.
	/// </summary>
	protected EBTStatus mBTStatus = EBTStatus.BT_RUNNING;
	protected bool mEnabled = true;

	private AIActionPathComponent mAIPathComponent;
	
	/// <summary>
	/// Shared by all agents; each constructor takes the next value for m_contextId.
	/// </summary>
	protected static int ContextIDGenerator;
	#endregion

	public AIActionPathComponent AIPathComponent { get { return mAIPathComponent; } }

	private GSGameInputPayload mInputPayload = new GSGameInputPayload();
	public GSGameInputPayload InputPayload { get { return mInputPayload; } }

	public AIActionManager mActionManager = new AIActionManager();

	public AIPlayer(SyncLogic syncLogic, PlayerSession user, string btname,bool enabelSneak = true)
	{
		this.mSyncLogic = syncLogic;
		this.mUserSession = user;
		this.mBehaviorTreeName = btname;
		this.m_contextId = ContextIDGenerator++;
		EnabledSneak = enabelSneak;
        this.mAIPathComponent = new AIActionPathComponent(this);
    }

	public bool Enabled
	{
		get
		{
			return mEnabled;
		}
		set
		{
			// Turning the agent off also drops its running action; turning it on starts nothing by
			// itself.
			mEnabled = value;
			if (!mEnabled)
			{
				mActionManager.clearAction();
			}
		}
	}

	public bool EnabledSneak { get; private set; }

	public string JobName { get; protected set; }

	/// <summary>
	/// The tree is made current, and the agent is renamed to the player's display name, only when
	/// btload succeeds; the result is returned either way.
	/// </summary>
	public bool Load()
	{
		SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AIPlayer, "Load");
		var result = btload(mBehaviorTreeName);
		if (result)
		{
			btsetcurrent(mBehaviorTreeName);
			SetName(mUserSession.DisplayName);
		}
		SmartProfiler.Instance.EndSample(SmartProfiler.Category.AIPlayer, "Load");
		if (DebugToggles.AILogEnabled)
		{
			Log("Loaded = {0}", result);
		}

		return result;
	}

	public InputButton GetSkillButton(PlayerAction action)
	{
		switch (action)
		{
			case PlayerAction.Fire: return InputButton.Fire;
			// With sneak disabled, the Sneak action maps to no button.
			case PlayerAction.Sneak: return EnabledSneak ? InputButton.Sneak : InputButton.None;
			case PlayerAction.Skill: return InputButton.Trick;
			default: return InputButton.None;
		}
	}

	/// <summary>
	/// Builds a predicate over tile faction bytes: the byte is read as a signed Faction, then None
	/// is accepted under Empty, the role's own faction under MySide and anything else under
	/// OtherSide. For example, with MySide and Empty set, a tile of another faction is rejected.
	/// </summary>
	public  Assets.Target.App.Game.Modules.FactionFilter GetFactionFilter(LogicRole role, TargetFaction targetFaction)
	{
		var ownFactionFilter = new Assets.Target.App.Game.Modules.FactionFilter((byte value) =>
		{
			Faction faction = (Faction)(sbyte)value;
			if (faction == Faction.None)
			{
				if (targetFaction.HasFlag(TargetFaction.Empty))
				{
					return true;
				}
			}
			else if (faction == (Faction)role.Session.Faction)
			{
				if (targetFaction.HasFlag(TargetFaction.MySide))
				{
					return true;
				}
			}
			else
			{
				if (targetFaction.HasFlag(TargetFaction.OtherSide))
				{
					return true;
				}
			}
			return false;
		});

		return ownFactionFilter;
	}
	/// <summary>
	/// Dead roles never match. AllyNearBy accepts living same-faction roles other than the role
	/// itself, EnemyNearBy accepts any living role of another faction, and other types match
	/// nothing.
	/// </summary>
	public AIPlayerController.RoleMatcher GetTargetMatcher(LogicRole role, TargetType targetType)
	{
		var result = new AIPlayerController.RoleMatcher((target) =>
		{
			if (target.AbilitySystem.IsOwnerDead)
			{
				return false;
			}
			switch (targetType)
			{
				case TargetType.AllyNearBy:
					{
						if (role == target)
						{
							return false;
						}
						return role.Session.Faction == target.Session.Faction;
					}
				case TargetType.EnemyNearBy:
					{
						return role.Session.Faction != target.Session.Faction;
					}
				default:
					{
						break;
					}
			}

			return false;
		});

		return result;
	}

	/// <summary>
	/// The sort key is the straight-line distance from role, converted from Fix to float;
	/// targetType does not change it.
	/// </summary>
	public AIPlayerController.RoleSorter GetTargetSorter(LogicRole role, TargetType targetType)
	{
		var result = new AIPlayerController.RoleSorter((value) =>
		{
			return (role.Position - value.Position).GetMagnitude().ToFloat();
		});

		return result;
	}
    /// <summary>
    /// The action tick comes before the tree step, so the tree sees this frame's action state;
    /// while the role is dead, the action is cleared instead of ticked.
    /// </summary>
    public void Update(float delta)
	{
		if (! Enabled)
        {
            return;
        }

		SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AIPlayer, "aiplayer_action_tick");
		if (GetRole().AbilitySystem.IsOwnerDead)
		{
			mActionManager.clearAction();
		}
		else
		{
			mActionManager.update(delta);
		}
		SmartProfiler.Instance.EndSample(SmartProfiler.Category.AIPlayer, "aiplayer_action_tick");

		SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AIPlayer, "aiplayer_behaviac_exec");
		switch (mBTStatus)
		{
			case EBTStatus.BT_RUNNING:
				mBTStatus = btexec();
				break;
			case EBTStatus.BT_SUCCESS:
				break;
			case EBTStatus.BT_INVALID:
				break;
			case EBTStatus.BT_FAILURE:
				break;
		}
		SmartProfiler.Instance.EndSample(SmartProfiler.Category.AIPlayer, "aiplayer_behaviac_exec");
	}

	/// <summary>
	/// Looks up the role whose Session is this agent's session on first use and caches it; while no
	/// such role exists, the result is null and the search repeats on the next call.
	/// </summary>
	public LogicRole GetRole()
	{
		if (mRole == null)
		{
			mRole = mSyncLogic.LogicObjMgr.Find<LogicRole>((targetRole) =>
			{
				return targetRole.Session == mUserSession;
			});
		}
		return mRole;
	}

	public void Destory()
	{
		mActionManager.clearAction();
		if (needLogJob)
		{
			LogJob("Destory");
		}

		// With mRole cleared, a later GetRole call searches again, but the path component stays
		// null.
		mAIPathComponent = null;
		mRole = null;
	}
	private bool needLogJob = false;
	protected void LogJob(string jobName)
	{
		JobName = jobName;
		Log(jobName);
	}

	/// <summary>
	/// Each message is prefixed with the player's name, id and current position, so it needs
	/// GetRole to find a role.
	/// </summary>
	protected void Log(string format, params object[] para)
	{
		SCLogger.Log("<color=#00FFFF>AI:[{0}({1})]({2},{3}):{4}</color>", mUserSession.DisplayName, mUserSession.ID, GetRole().Position.X, GetRole().Position.Y, string.Format(format, para));
	}

	/// <summary>
	/// Searches from zero to distance units for living enemies, ordered with the distance sorter,
	/// and returns the first entry, or null when none is found.
	/// </summary>
	public LogicRole getEnemyAround(int distance)
	{
		SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AIPlayer, "IsEnemyAround");
		LogicRole nextTarget = null;
		var roles = AIPlayerController.singleton.FindRolesInRange(
						GetRole(),
						Fix.Zero,
						Fix.Ratio(distance, 1),
						GetTargetMatcher(GetRole(), TargetType.EnemyNearBy),
						GetTargetSorter(GetRole(), TargetType.EnemyNearBy));
		if (roles.Count > 0)
		{
			nextTarget = roles[0];
		}
		SmartProfiler.Instance.EndSample(SmartProfiler.Category.AIPlayer, "IsEnemyAround");
		if (needLogJob)
		{
			LogJob($"IsEnemyAround = {nextTarget}");
		}
		return nextTarget;
	}
}
