/*
 * Holds one player's identity (ID, faction, profession, display name), a set of role flags, and
 * the InputData that carries that player's input.
 */
using System;
using DALRITRO.Sync.Controllers;
using UnityEngine;
using LogicSync = DALRITRO.Sync.Controllers.SyncLogicContext;

namespace DALRITRO.Sync.Data
{
	public class PlayerSession
	{
		public PlayerSession() { }

		[Flags]
		public enum Flag
		{
			None = 0,
			GatherInput = 1,
			Self = 2,
			LocalRobot = 4,
			Ally = 8,
			Enemy = 16,
			CameraFollow = 32,
		}
		public Flag mFlag;

		private byte mID;

		private byte mFaction;

		private byte mProfession;

		private string mDisplayName;

		private InputData mInputData = new InputData();

		public InputData Input { get { return mInputData; } }
		public byte ID
		{
			get { return mID; }
			// The session's InputData is tagged with the same ID, so setting ID keeps the two in
			// step.
			set { mID = value;
				mInputData.PlayerID = mID;
			}
		}

		public string DisplayName
		{
			get { return mDisplayName; }
			set { mDisplayName = value; }
		}

		public byte Faction
		{
			get { return mFaction; }
			set {mFaction = value;}
		}

		public byte Profession
		{
			get { return mProfession; }
			set {mProfession = value;}
		}

		
		public bool HasFlag(Flag flag)
		{
			return mFlag.HasFlag(flag);
		}

		public void AddFlag(Flag flag)
		{
			mFlag |= flag;
		}

		public void ClearFlag(Flag flag)
		{
			// Clears only the given bits; for example, Self|Ally after ClearFlag(Ally) leaves
			// Self.
			mFlag &= (~flag);
		}

	}

}
