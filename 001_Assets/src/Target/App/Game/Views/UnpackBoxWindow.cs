/*
 * Setup hides both result views, hooks the mask, and starts the unpack request; all other work
 * happens in the OnUnpackBox callback. A null hit, or a mask click, unregisters UnpackBoxModule,
 * which closes this window through the module's teardown.
 */
using UnityEngine.UI;
using DALRITRO.App;
using DALRITRO.Network.Http;
using UT_Data;
using UT_Modules;

namespace Target.App.Game.Views
{
    /// <summary>
    /// The window of UnpackBoxModule: it opens the box ("l"), shows what it gave, applies that to the session;
    /// a click on the mask closes it.
    /// </summary>
    public partial class UnpackBoxWindow
    {
        protected override void OnInitializeComponent()
        {
            _layer_item.SetActive(false);
            _rimg_role.SetActive(false);
            ListenButtonClick(_btn_mask, OnClick_btn_mask);
            Module.FindModule<UnpackBoxModule>().RequestUnpackBox(OnUnpackBox);
        }

        private void OnUnpackBox(UnpackBoxModule.HitData hit, UnpackBoxModule.AddData add)
        {
            // The callback can arrive after the window was closed, and it then returns before
            // touching the session or any view.
            if (IsUnloaded)
            {
                return;
            }
            // refused: the module has shown the alert
            if (hit == null)
            {
                Module.UnRegisterModule<UnpackBoxModule>();
                return;
            }

            HttpSession session = HttpClient.singleton.Session;
            // Role rewards overwrite any session role with the same id. Types outside the four
            // cases leave the session unchanged but still show the item layer with the count.
            switch (add.type)
            {
                case DItem.ItemType.role: session.UserRoles[add.userRole.Id] = add.userRole; break;
                case DItem.ItemType.score: session.Score += add.count; break;
                case DItem.ItemType.point: session.Points += (long)add.count; break;
                case DItem.ItemType.rainbow: session.Rainbow += add.count; break;
            }

            _rimg_role.SetActive(add.type == DItem.ItemType.role);
            _layer_item.SetActive(add.type != DItem.ItemType.role);
            _txt_num.GetComponent<Text>().text = add.count.ToString();

            GameLobbyModule lobby = Module.FindModule<GameLobbyModule>();
            // The lobby is refreshed only if its module is registered.
            if (lobby != null)
            {
                lobby.targetWindow.RefreshUI();
            }
        }

        private void OnClick_btn_mask(Button button, params object[] args)
        {
            Module.UnRegisterModule<UnpackBoxModule>();
        }
    }
}
