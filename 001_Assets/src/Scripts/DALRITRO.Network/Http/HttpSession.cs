/*
 * Holds the signed-in player's session data: identity, points, scores, tutorial stage, owned roles
 * and map records. Setting Points also picks a DTitle from all loaded title data, and the
 * read-only title property returns that pick.
 */
using System.Collections.Generic;

using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Config;
using UnityEngine;
using UT_Data;

namespace DALRITRO.Network.Http
{
	public class HttpSession
	{
		private long m_points;
		private DTitle m_title;

		protected string mUserToken = SystemInfo.deviceUniqueIdentifier;
		protected string mVersion= Application.version;

		public string UserToken
		{
			get { return mUserToken; }
			// Every assignment is stored and is also logged as a warning that includes the new
			// value.
			set
			{
				mUserToken = value;
				SCLogger.LogWarning("User token cannot be set in production mode:{0}", value);
			}
		}

		public long UserId{get;set;}

		public string Nickname{get;set;}

		public long Points
		{
			get { return m_points; }
			set 
			{
				m_points = value;

				var all = Data.GetAll<DTitle> ();
				for (int i = 0, iEnd = all.Count; i < iEnd; ++i) {
					var d = all [i];
					// && binds before ||, so an entry is taken if no title is set yet, or if its
					// score is below the points and above the current title's score. The search
					// starts from the title kept from earlier assignments. Example: titles scored
					// 0, 100 and 500 with 300 points pick 0, then 100, and skip 500.
					if (m_title == null || m_points > d.score && m_title.score < d.score) {
						m_title = d;
					}
				}
			}
		}

		public int TutorialStage{get;set;}

		public DTitle title {
			get { return m_title; }
		}

		public string Version {
			get {
				return mVersion;
			}
		}

		public long Regtime{get;set;}

		public float Score{get;set;}

		public float Rainbow{get;set;}

		public Dictionary<int, UserRole> UserRoles = new Dictionary<int, UserRole>();
		public UserMap[] UserMaps{get;set;}

		public UserRole GetUserRole(int roleid)
		{
			// Matches on Roleid rather than on the dictionary key, and returns the first match
			// found or null.
			foreach (var role in UserRoles.Values)
			{
				if (role.Roleid == roleid)
				{
					return role;
				}
			}
			return null;
		}

		public class UserMap
		{
			public int   Uid    { get; internal set; }
			public short Pos    { get; internal set; }
			public int 	 Mapid  { get; internal set; }
			public double EndTime{ get; internal set; }
			public float MaxScore{ get; internal set; }
			public float Score { get; internal set; }
		}

		public class UserRole
		{
			public int Id { get; internal set; }
			public int Uid { get; internal set; }
			public int Roleid { get; internal set; }
			public int AttackLevel { get; internal set; }
			public int LifeLevel { get; internal set; }
			public int PowerLevel { get; internal set; }
			public double CreateTime { get; internal set; }
			public double UpdateTime { get; internal set; }
		}
	}
}
