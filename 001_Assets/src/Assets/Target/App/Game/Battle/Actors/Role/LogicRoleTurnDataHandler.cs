/*
 * Turns each synchronized turn's input into actions for one role. It looks up the role's payloads
 * in the previous and current turn data. When a current payload exists, it forwards that payload
 * to the input queue for the local player, casts or stops abilities, counts button changes and
 * passes movement to LogicRole.SetInput. The constructor registers the same button values that
 * onInputPayloadChanged later counts, so the two loops must visit identical values.
 */
using Assets.Target.App.Game.Battle.Actors.Component;
using Assets.Target.Common.Controllers;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using System.Collections.Generic;
using UT_Modules;
using UnityEngine;

namespace selritor.sync.controllers.game.actors.role
{
    public class LogicRoleTurnDataHandler : AbsSyncTurnDataHandler
    {
        /// <summary>
        /// Only these three buttons trigger abilities; other visited values are only counted.
        /// </summary>
        private Dictionary<InputButton, AbilitySystemComponent.AbilityTiggerType> Button_to_AbilityTrigger_Mapping = new Dictionary<InputButton, AbilitySystemComponent.AbilityTiggerType>()
        {
            { InputButton.Fire,    AbilitySystemComponent.AbilityTiggerType.Attack},
            { InputButton.Sneak,   AbilitySystemComponent.AbilityTiggerType.Sneak},
            { InputButton.Trick,   AbilitySystemComponent.AbilityTiggerType.Trick}
        };

        private LogicRole m_target;
        private TutorialModule mTutorialModule;
        public LogicRoleTurnDataHandler(LogicRole target)
        {
            m_target = target;
            // Visits Trick and each value got by halving it, stopping before 1. Every visited
            // value is registered, whether or not it maps to an ability.
            for (var type = InputButton.Trick; (int)type >= 2; type = (InputButton)((int)type >> 1))
            {
                m_target.Statistician.RegisterUserOperation((int)type);
            }
            this.mTutorialModule = DALRITRO.App.Module.FindModule<TutorialModule>();
        }
        protected override void onTurnDataChanged()
        {
            if (m_target.Session == null)
                return;

            GSGameInputPayload oldPayload = null;
            GSGameInputPayload newPayload = null;
            if (PreviousTurnData != null)
            {
                var oldData = PreviousTurnData.Inputs.GetDataByID(m_target.Session.ID);
                if (oldData != null && oldData.Payload != null)
                {
                    oldPayload = oldData.Payload as GSGameInputPayload;
                }
            }

            if (TurnData != null)
            {
                var newData = TurnData.Inputs.GetDataByID(m_target.Session.ID);
                if (newData != null && newData.Payload != null)
                {
                    newPayload = newData.Payload as GSGameInputPayload;
                }
            }

            // A role missing from the previous turn is compared against the None payload.
            if (oldPayload == null)
            {
                oldPayload = GSGameInputPayload.None;
            }

            // Without a payload for this role in the current turn nothing is processed, so
            // abilities and movement keep their last state.
            if (newPayload == null)
            {
                newPayload = GSGameInputPayload.None;
                return;
            }

            onInputPayloadChanged(oldPayload, newPayload);
        }

        public static bool IsMoveButtonActivied(GSGameInputPayload payload)
        {
            if (payload == null)
            {
                return false;
            }

            // Only Clicked counts as an active move; None and any other state do not.
            switch (payload.GetButtonState(InputButton.Move))
            {
                case InputButtonState.None:
                    return false;
                case InputButtonState.Clicked:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// 起始输入状态和本帧要执行的输入状态
        /// </summary>
        private void onInputPayloadChanged(GSGameInputPayload oldPayload, GSGameInputPayload newPayload)
        {
            if (newPayload == null)
                return;

            bool self = m_target.Session.HasFlag(PlayerSession.Flag.Self);
            if (self)
            {
                // Only the local player's payload is pushed to the input queue.
                m_target.context.InputQueue.PushServerPayload(newPayload);
            }

            /// 是否激活的前进方向
            bool movedActivied = IsMoveButtonActivied(newPayload);
            /// 点击着的按键
            InputButton clickedBtns = newPayload.ClickedButtons;          
            
            /// 一帧之内只允许一个技能进行释放
            bool castAbility = false;
            // Same walk as the constructor, from Trick downward. The first clicked mapped button
            // casts and every other mapped button is stopped, including later clicked ones. So if
            // Trick and another mapped button are both clicked, only Trick casts.
            for (var type = InputButton.Trick; (int)type >= 2; type = (InputButton)((int)type >> 1))
            {
                AbilitySystemComponent.AbilityTiggerType tigger;
                if (Button_to_AbilityTrigger_Mapping.TryGetValue(type, out tigger))
                {     
                    if (!castAbility && clickedBtns.HasFlag(type))
                    {
                        castAbility = true;
                        // 技能释放
                        m_target.AbilitySystem.CastAbilityByTigger(tigger, false);
                    }
                    else
                    {
                        m_target.AbilitySystem.StopAbilityByTigger(tigger);
                    }
                }

                //统计
                if (oldPayload.GetButtonState(type) != newPayload.GetButtonState(type))
                {
                    // Every state difference between the two turns is counted, so a press and a
                    // later release count twice.
                    m_target.Statistician.RecordUserOperationIncrease((int)type);
                }
            }

            // Movement is applied after abilities have been cast or stopped for this turn.
            m_target.SetInput(movedActivied, newPayload.MoveForward, newPayload.FaceForward);
        }
    }
}
