/*
 * Sends an unpack-box HTTP command for a user and turns the JSON reply into a HitData and an
 * AddData for the caller's callback. RequestUnpackBox supplies the current session's user id to
 * the static request method, which builds the command, attaches a response handler and then sends
 * it. A transport error or a positive "code" in the reply ends in a callback with two nulls, with
 * an alert shown through OnHttpFail for a transport error and for codes 400 and 404. Otherwise the
 * handler deducts any cost from the session Score and fills both result objects before the
 * callback.
 */
using SFSLitJson;
using UnityEngine;
using DALRITRO.App;
using DALRITRO.Basic.Json;
using DALRITRO.Network.Http;
using DALRITRO.View;
using System;


namespace UT_Modules
{
    using Target.App.Game.Views;
    using Target.App.Game.SCGenerated;
    using UT_Data;
    using CyneTra;

    using UT_Windows;

    [Window(typeof(UnpackBoxWindow), true)]
    public class UnpackBoxModule : Module
    {
        /// <summary>
        /// Both fields stay 0 when the reply has no "hit" object or lacks either key.
        /// </summary>
        public class HitData
        {
            public int item_id;
            public int item_count;
        }

        /// <summary>
        /// When type is role, userRole holds the parsed role and count is 0; for any other type,
        /// count holds the value and userRole is null.
        /// </summary>
        public class AddData
        {
            public DItem.ItemType type;
            public float count;
            public HttpSession.UserRole userRole;
        }

        public UnpackBoxModule() { }

        public void RequestUnpackBox(Action<HitData, AddData> onResponse)
        {
            HttpRequestUnpackBox(HttpClient.singleton.Session.UserId, onResponse);
        }

        /// <summary>
        /// Being static, it needs no module instance and takes the user id as a parameter;
        /// onResponse may be null and every path checks it before calling.
        /// </summary>
        public static void HttpRequestUnpackBox(System.Int64 uid, Action<HitData, AddData> onResponse)
        {
            HttpCommand cmd = new HttpCommand();
            cmd.Name = "l";
            cmd.Params["uid"] = (JsonData)uid;

            // The handler is attached before SendCommand at the end of the method.
            cmd.OnResponse += delegate (HttpResponse response)
            {
                if (response.IsHttpError)
                {
                    OnHttpFail(response.ErrorMessage);
                    if (null != onResponse)
                        onResponse(null, null);
                }
                else
                {
                    // A missing "code" counts as 0 (success); numeric values are read as floats
                    // and truncated, so 400.0 becomes 400.
                    int code = 0;
                    JSONObject c = response.Data["code"];
                    if (c != null)
                        code = (int)c.ValueAsFloat();
                    // Every positive code stops parsing here, but only 400 and 404 show an alert;
                    // any other positive code just yields the null callback.
                    if (code > 0)
                    {
                        if (code == 400)
                            OnHttpFail(Strings.ID_34);
                        else if (code == 404)
                            OnHttpFail(Strings.ID_38);

                        if (null != onResponse)
                            onResponse(null, null);
                        return;
                    }

                    JSONObject cost = response.Data["cost"];
                    if (cost != null)
                    {
                        float costnum = cost.ValueAsFloat();
                        // Mathf.Abs makes the sign of "cost" irrelevant: 50 and -50 both lower
                        // Score by 50.
                        HttpClient.singleton.Session.Score -= Mathf.Abs(costnum);
                    }

                    HitData hitData = new HitData();
                    JSONObject hit = response.Data["hit"];
                    if (hit != null)
                    {
                        JSONObject itemId = hit["item_id"];
                        if (itemId != null)
                            hitData.item_id = (int)itemId.ValueAsFloat();
                        JSONObject itemCount = hit["item_count"];
                        if (itemCount != null)
                            hitData.item_count = (int)itemCount.ValueAsFloat();
                    }

                    AddData addData = new AddData();
                    JSONObject add = response.Data["add"];
                    if (add != null)
                    {
                        JSONObject type = add["type"];
                        JSONObject value = add["value"];
                        // If either key is missing, addData keeps its defaults: the enum's default
                        // type, count 0 and userRole null.
                        if (type != null && value != null)
                        {
                            addData.type = DItem.String2ItemType(type.ValueAsString());
                            if (addData.type == DItem.ItemType.role)
                            {
                                addData.userRole = Assets.Target.App.Game.Controllors.LoginController.HandleUserRole(value);
                                addData.count = 0;
                            }
                            else
                            {
                                addData.userRole = null;
                                addData.count = value.ValueAsFloat();
                            }
                        }
                    }

                    if (null != onResponse)
                        onResponse(hitData, addData);
                }
            };

            HttpClient.singleton.SendCommand(cmd);
        }

        /// <summary>
        /// Shows alertTxt in a new AlertWindow whose positive button reads "OK".
        /// </summary>
        private static void OnHttpFail(string alertTxt)
        {
            AlertWindow win = UIView.Create<AlertWindow>(null);
            win.SetButtonText(AlertWindow.AlertButton.Positive, "OK");
            win.ShowAlert(alertTxt, null);
        }
    }
}
