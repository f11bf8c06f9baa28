/*
 * Base for AI actions, with subclasses overriding the protected hooks. Attach and Dettach set
 * IsRunning and then call onAttach or onDettach. Tick always adds to the running time, but runs
 * onTick only while the action is attached. TickCheck calls onTickCheck whether or not the action
 * is running.
 */
using System;
using Assets.Target.Common.Controllers;
using DALRITRO.Basic.FixNum;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Target.App.Game.AI.Actions
{
    public class IAIAction
    {
        public AIPlayer mAIPlayer;
        public AIActionType mActionType;

        public bool IsRunning { get; protected set;}

        protected float mRunningTime = 0;
        public float RunningTime
        {
            get { return mRunningTime; }
        }

        protected float mRandomDuration = 0;

        protected float mDuration = 5;

        public void Tick(float delta)
        {
            // Time accrues even while detached, and nothing here resets it.
            mRunningTime += delta;
            if (IsRunning)
            {
                onTick(delta);
            }
        }

        public void TickCheck()
        {
            onTickCheck();
        }

        public void Attach()
        {
            IsRunning = true;
            onAttach();
        }

        public void Dettach()
        {
            IsRunning = false;
            onDettach();
        }

        public virtual void renderDebugObject()
        {
            
        }

        protected virtual void onTick(float delta)
        {
            
        }

        protected virtual void onAttach()
        {
            // Each attach adds a random 0–0.5 to mDuration without resetting it. A first attach
            // gives 5–5.5, and a second gives 5–6.
            mRandomDuration = Random.Range(0.0F, 0.5F);
            mDuration += mRandomDuration;
        }

        protected virtual void onDettach()
        {
            // Releases the move, sneak and fire inputs so the player does not keep acting after
            // the action ends. Overrides need to call the base method to keep this behaviour.
            if (mAIPlayer != null)
            {
                mAIPlayer.InputPayload.SetButtonState(InputButton.Move , InputButtonState.None);
                mAIPlayer.InputPayload.SetButtonState(InputButton.Sneak, InputButtonState.None);
                mAIPlayer.InputPayload.SetButtonState(InputButton.Fire, InputButtonState.None);
            }
        }

        protected virtual void onTickCheck()
        {
            
        }
    }
}
