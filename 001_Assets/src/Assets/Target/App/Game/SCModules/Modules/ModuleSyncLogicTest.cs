/*
 * Runs a standalone test battle, driven by keyboard and mouse input, inside a BattleRoom. The room
 * is named with the local start time, loaded in OnLoad, ticked every update and unloaded in
 * OnUnload. Each update first writes the current input into the shared joystick payload singleton
 * and then ticks the room, so the tick in the same frame sees that input. The dual-stick scheme
 * moves with the Horizontal and Vertical axes and faces toward the mouse while the left button is
 * held.
 */
using System;
using UnityEngine;
using Assets.Target.App.Game.Controllors;
using DALRITRO.App;
using DALRITRO.View;
using DALRITRO.Basic;
using DALRITRO.Basic.Logging;
using DALRITRO.Network.Http;
using DALRITRO.Sync.Data;
using Target.App.Game.SCGenerated;
using Target.App.Game.Views;
using Assets.Target.App.Game.Windows;
using Assets.Target.Common.Tools;
using UT_Data;
using Assets.Target.Common.Controllers;
using SFSLitJson;
using Assets.Target.App.Game.Managers;
using DALRITRO.Basic.Json;
using selritor.sync.controllers.game.actors.role;
using selritor.sync.controllers.game.actors;
using selritor.sync.controllers.game;
using DALRITRO.Basic.FixNum;
using behaviac;
using DALRITRO.Sync.Controllers;

namespace Assets.Target.App.Game.Modules
{
    [Window(typeof(DALRITRO.Basic.BundleResource.Window), false)]
    public class SyncLogicTestModule : Module
    {
        /// <summary>
        /// The time is formatted down to the second, so rooms created in different seconds get
        /// different names.
        /// </summary>
        private BattleRoom mBattleRoom = new BattleRoom("test.standalone" + DateTime.Now.ToString("yyyyMMdd_HH_mm_ss"));

        public bool IsInBattle => mBattleRoom.IsInBattle;
        public SyncLogic SyncLogic => mBattleRoom.SyncLogic;

        #region override

        protected override void OnLoad()
        {
            base.OnLoad();

            mBattleRoom.Load();
        }
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            dualJoystickInputByKeyCode();

            mBattleRoom.Tick(deltaTime);
        }

        /// <summary>
        /// Single-stick scheme: one axis direction sets both the move and the facing direction.
        /// </summary>
        private void singleJoystickInputByKeyCode()
        {
            Vector2 dir = Vector2.zero;
            dir.x = UnityEngine.Input.GetAxis("Horizontal");
            dir.y = UnityEngine.Input.GetAxis("Vertical");
            // Normalizing a zero vector leaves it at zero, so the check below treats no input as
            // releasing the Move button.
            dir.Normalize();
            if (dir != Vector2.zero)
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.Clicked);
                GSGameJoystickInputPayload.Instance.SetMoveForward(dir);
                GSGameJoystickInputPayload.Instance.SetFaceForward(dir);
            }
            else
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.None);
            }
            
        }

        private void dualJoystickInputByKeyCode()
        {
            Vector2 dirMove = Vector2.zero;
            dirMove.x = Input.GetAxis("Horizontal");
            dirMove.y = Input.GetAxis("Vertical");
            dirMove.Normalize();
            if (dirMove != Vector2.zero)
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.Clicked);
                GSGameJoystickInputPayload.Instance.SetMoveForward(dirMove);
            }
            else
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.None);
            }
            if (Input.GetMouseButton(0))
            {
                // Screen.width / 2 is integer division, so for a width of 1921 the center x is
                // 960.
                Vector2 centerPoint = new Vector2(Screen.width / 2, Screen.height / 2);
                Vector2 curPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                Vector2 dirFace = curPoint - centerPoint;
                dirFace.Normalize();
                // A cursor exactly on the screen center normalizes to zero, and the previous
                // facing direction is kept.
                if (dirFace != Vector2.zero)
                {
                    GSGameJoystickInputPayload.Instance.SetFaceForward(dirFace);
                }
            }
        }
        /// <summary>
        /// Each key held in a frame sets its button to Clicked; releasing the key sets it back to
        /// None. J maps to Fire, K to Sneak and L to Trick.
        /// </summary>
        private void buttonInputByKeyCode()
        {
            if (Input.GetKey(KeyCode.J))
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Fire, InputButtonState.Clicked);
            }
            else
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Fire, InputButtonState.None);
            }

            if (Input.GetKey(KeyCode.K))
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Sneak, InputButtonState.Clicked);
            }
            else
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Sneak, InputButtonState.None);
            }

            if (Input.GetKey(KeyCode.L))
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Trick, InputButtonState.Clicked);
            }
            else
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Trick, InputButtonState.None);
            }
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            mBattleRoom.Unload();
        }

        #endregion override
    }

}
