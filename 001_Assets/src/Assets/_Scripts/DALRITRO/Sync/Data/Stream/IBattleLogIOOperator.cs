/*
 * Base state shared by the battle log reader and writer: the file IO, the object cache used for
 * turn data, the log data, and the directory names for binary and JSON logs.
 */
using UnityEngine;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Sync.Controllers;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Cache;
using com.selritor.moba.entitys;


namespace DALRITRO.Sync.Data.BattleLog
{
	public class IBattleLogIOOperator
	{
		public const string ROOT_DIR_NAME				= "battlelog";
		public const string NET_ROOT_DIR_NAME			= "netbattlelog";

		public IBattleLogIOOperator()
		{
		}

		public CompressedFileIO IO
		{
			get; set;
		}

		public ObjectCache DataCache
		{
			get; set;
		}

		public BattleLogData BattleLogData
		{
			get; set;
		}

		
	}

}
