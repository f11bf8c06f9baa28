/*
 * A debug window showing the local player's role: position, move direction, face direction, and
 * ability properties. The properties are filtered by a substring typed into a text field on each
 * frame, and the filter is case-insensitive because both sides are lowercased.
 */
using DALRITRO.View;
using UnityEngine;

namespace PrinoVio
{
	public class StateWindow : RenderWindow
	{
		private string m_roleID = string.Empty;
		private string mPropFilter = string.Empty;

		/// <summary>
		/// A null role falls back to LogicRole.Self; if that is also null, only a prompt label is
		/// drawn.
		/// </summary>
		void RenderRoleState(selritor.sync.controllers.game.actors.role.LogicRole role)
		{
			var propFilter = mPropFilter.ToLower();

			if (null == role)
			{
				role = selritor.sync.controllers.game.actors.role.LogicRole.Self;
			}
			if (null == role)
			{
				GUILayout.Label(string.Format("<color=#ff0000>请选择角色</color>"));
				return;
			}
			// F3 formats each coordinate to three decimals; for example, 1.23456 shows as 1.235.
			GUILayout.Label(string.Format("<color=#ff0000>位置:</color>" + "<color=#00ff00>[{0:F3},{1:F3}]</color>", role.Position.x, role.Position.y));
			GUILayout.Label(string.Format("<color=#ffff00>移向:</color>" + "<color=#00ff00>[{0:F3},{1:F3}]</color>", role.MoveForward.x, role.MoveForward.y));
			GUILayout.Label(string.Format("<color=#ffff00>面向:</color>" + "<color=#00ff00>[{0:F3},{1:F3}]</color>", role.FaceForward.x, role.FaceForward.y));

			{
				// This callback runs for each property pair and draws one horizontal row only when
				// the lowercased key contains the filter. For example, the filter "HP" matches any
				// key whose text contains "hp".
				System.Action < DALRITRO.AbilitySystem.Properties.PropertyKey, DALRITRO.AbilitySystem.Properties.Property > foreach1 =
				( DALRITRO.AbilitySystem.Properties.PropertyKey k, DALRITRO.AbilitySystem.Properties.Property v ) =>
				{
					if( k.ToString().ToLower().Contains(propFilter) )
					{
						GUILayout.BeginHorizontal();
						GUILayout.Label( string.Format( "<color=#ff0000>{0}:</color>", k ) );
						GUILayout.Label( string.Format( "<color=#00ff00>{0:F3}</color>", v.Value ) );
						GUILayout.EndHorizontal();
					}
				};
				GUILayout.BeginVertical();
				role.AbilitySystem.Properties.Foreach( foreach1 );
				GUILayout.EndVertical();
			}
		}

		protected override void OnRender()
		{
			base.OnRender();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "请输入属性过滤器" );
			mPropFilter = GUILayout.TextField( mPropFilter );
			GUILayout.EndHorizontal();
			var role = selritor.sync.controllers.game.actors.role.LogicRole.Self;
			RenderRoleState( role );
		}
	}
}
