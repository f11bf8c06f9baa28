/*
 * Gives the car UI windows an IsVisible property backed by their GameObject's active flag, and
 * calls SetActive only when the value changes.
 */
using UnityEngine;

namespace Target.CarScripts.UI
{
    public class UIWindow : MonoBehaviour
    {
        public bool IsVisible
        {
            set
            {
                if (gameObject.activeSelf != value)
                {
                    gameObject.SetActive(value);
                }
            }
            get
            {
                return gameObject.activeSelf;
            }
        }
    }
}
