/*
 * Holds two binary battle log constants; CRC_SALT equals the starting value of the reader's
 * running CRC32.
 */
using UnityEngine;
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.Cache;
using com.selritor.moba.entitys;
using DALRITRO.Sync.Data.BattleLog;

namespace DALRITRO.Sync.Data.BattleLog
{
	class BattleLogSpeciafication
	{
		public const int MAGIC_BINARY_FORMAT = 559170115;

		public const int CRC_SALT						= 305419024;

		public BattleLogSpeciafication()
		{
		}

		
	}

}
