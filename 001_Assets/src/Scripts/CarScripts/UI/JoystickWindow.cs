/*
 * Builds the move joystick when the window starts. It registers a joystick named JMove whose key
 * callback feeds the Horizontal and Vertical input axes and whose touch callback turns the halo
 * toward the touch direction. It then attaches a MoveController, opens all joysticks and hides the
 * window until the loading window shows it.
 */
using selritor.sync.controllers.game.actors.role;
using com.selritor.moba;
using com.selritor.moba.entitys;
using DG.Tweening;
using DALRITRO.App;
using DALRITRO.View;
using System;
using Target;
using Target.CarScripts;
using UnityEngine;
using UnityEngine.UI;
using Assets.Target.Common.Controllers.Joystick;

namespace Target.CarScripts.UI
{
    public class JoystickWindow : UIWindow
    {
        public Canvas m_UICanvas;
        private Joystick m_jMove;
        void Start()
        {
            m_jMove = Joystick.Register(this.gameObject, "JMove", 100, 0.2f, 0.8f, true, true, delegate(Action<float, float> pressKey)
            {
                float horizontal = Input.GetAxis("Horizontal");
                float vertical = Input.GetAxis("Vertical");
                pressKey(horizontal, vertical);
            }, delegate (GameObject halo, Vector2 position, bool touched)
            {
                if (touched)
                {
                    RectTransform component = halo.GetComponent<RectTransform>();
                    position.Normalize();
                    // Atan2 returns radians and Quaternion.Euler expects degrees, so the factor
                    // converts between them; a touch straight up gives 90 degrees.
                    Vector3 eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(position.y, position.x) * 57.29578f);
                    component.transform.localRotation = Quaternion.Euler(eulerAngles);
                }
            });
            m_jMove.Canvas = m_UICanvas;
            // Looks the joystick up again by name, and a null result skips attaching
            // MoveController.
            Joystick joystick = Joystick.Find("JMove");
            if (joystick != null)
            {
                joystick.Attach<MoveController>();
            }
            Joystick.OpenAll();
            IsVisible = false;
        }
    }
}
