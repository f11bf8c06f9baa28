/*
 * Keeps one shared GSGameInputPayload and lets callers update it through chained setters, each of
 * which returns the same instance. The direction setters normalize the Unity vector before
 * converting it to fixed point. A stick input of (3,4) is stored as (0.6,0.8), and a zero vector
 * stays zero.
 */
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Data;
using UnityEngine;

namespace Assets.Target.Common.Controllers
{
    public class GSGameJoystickInputPayload
    {
        private static GSGameJoystickInputPayload sInstance;
        private GSGameInputPayload mPayload = new GSGameInputPayload();
        private GSGameJoystickInputPayload() { }
        public static GSGameJoystickInputPayload Instance
        {
            get
            {
                if (null == sInstance)
                {
                    sInstance = new GSGameJoystickInputPayload();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Returns the live payload rather than a copy, so later setter calls change what earlier
        /// callers hold.
        /// </summary>
        public GSGameInputPayload Payload
        {
            get { return mPayload; }
        }

        public GSGameJoystickInputPayload SetMoveForward(Vector2 forward)
        {
            var normalized = forward.normalized;
            mPayload.MoveForward = normalized.ToFix();
            return this;
        }

        public GSGameJoystickInputPayload SetFaceForward(Vector2 forward)
        {
            var normalized = forward.normalized;
            mPayload.FaceForward = normalized.ToFix();
            return this;
        }

        public GSGameJoystickInputPayload SetButtonState(InputButton button, InputButtonState buttonState)
        {
            mPayload.SetButtonState(button, buttonState);
            return this;
        }

        public GSGameJoystickInputPayload SetHorizontal(float horizontal)
        {
            mPayload.Horizontal = horizontal;
            return this;
        }

        public GSGameJoystickInputPayload SetVertical(float vertical)
        {
            mPayload.Vertical = vertical;
            return this;
        }
    }
}
