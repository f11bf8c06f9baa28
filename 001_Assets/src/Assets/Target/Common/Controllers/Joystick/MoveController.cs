/*
 * Drives movement from stick input. Press and drag mark the Move button as clicked and write the
 * raw stick axes plus a camera-relative move direction into the shared joystick payload. Release
 * sets Move back to None, and the other callbacks do nothing.
 */
using UnityEngine;
using DALRITRO.Basic.GameMath;

namespace Assets.Target.Common.Controllers.Joystick
{
    public class MoveController : IJoystickController
    {

        public void OnEnter(params object[] args)
        {
        }

        public void OnExit()
        {
        }

        private Vector2 CalculateForward(float fX, float fY)
        {
            // The stick angle plus the camera yaw, returned as the unit vector (sin, cos), so the
            // move direction turns with the camera.
            float radian = Helper.YawRadian(fX, fY);
            radian += Helper.ClampAngle180(Camera.main.transform.eulerAngles.y) * Mathf.Deg2Rad;
            Vector2 forY = new Vector2(Mathf.Sin(radian), Mathf.Cos(radian));
            return forY;
        }

        public void OnBegin(float fX, float fY)
        {
            Vector2 forY = CalculateForward(fX, fY);
            GSGameJoystickInputPayload.Instance
                .SetButtonState(InputButton.Move, InputButtonState.Clicked);
            GSGameJoystickInputPayload.Instance
                .SetHorizontal(fX)
                .SetVertical(fY)
                .SetMoveForward(forY);
        }

        public void OnControl(float fX, float fY)
        {
            Vector2 forY = CalculateForward(fX, fY);
            // The Clicked state is written again on every drag event, not only on the first press.
            GSGameJoystickInputPayload.Instance
                .SetButtonState(InputButton.Move, InputButtonState.Clicked);
            GSGameJoystickInputPayload.Instance
                .SetHorizontal(fX)
                .SetVertical(fY)
                .SetMoveForward(forY);
        }

        public void OnEnd(float fX, float fY)
        {
            GSGameJoystickInputPayload.Instance
                .SetButtonState(InputButton.Move, InputButtonState.None);
        }

        public void OnOpen()
        {
        }

        public void OnClose()
        {
        }

        public void OnRender(float deltaTime)
        {
        }
    }
}
