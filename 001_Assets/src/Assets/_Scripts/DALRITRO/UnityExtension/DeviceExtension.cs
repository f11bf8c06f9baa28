/*
 * Builds a map of string values describing the device: language, platform, build channel, network,
 * operating system, hardware and screen size.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace DALRITRO.UnityExtention
{
    public static class DeviceExtension
    {
        public static Dictionary<string, string> GetDeviceInfo()
        {
            Dictionary<string, string> device = new Dictionary<string, string>();

            device["lang"] = Application.systemLanguage.ToString();

            string os = "none";
            // Only Android and iOS get names; any other platform, including the editor, reports
            // "none".
            switch (Application.platform)
            {
                case RuntimePlatform.Android: { os = "android"; break; }
                case RuntimePlatform.IPhonePlayer: { os = "ios"; break; }
            }
            device["platform"] = os;

            // The channel is the last segment of the application identifier split on '.' or '_',
            // plus "_gp"; for example, "com.example.my_game" gives "game_gp".
            string identifier = Application.identifier.Split(new char[] { '.', '_' }).Last<string>();
            string SUFFIX = "gp";
            device["channel"] = string.Format("{0}_{1}", identifier, SUFFIX);

            string nw = "None";
            // No connection reports "None".
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork: { nw = "mobile"; break; }
                case NetworkReachability.ReachableViaLocalAreaNetwork: { nw = "wifi"; break; }
            }
            device["network"] = nw;

            device["os"] = SystemInfo.operatingSystem;
            // os and os_version both hold the same full operating system string.
            device["os_version"] = SystemInfo.operatingSystem;
            device["model"] = SystemInfo.deviceModel;
            device["modelname"] = SystemInfo.deviceName;
            device["memory"] = SystemInfo.systemMemorySize.ToString();
            device["cpu"] = SystemInfo.processorType;
            device["opengl"] = SystemInfo.graphicsDeviceVersion;

            // Only the first entry of Screen.resolutions is used, and the width and height keys
            // are absent when that list is empty.
            if (Screen.resolutions.Length > 0)
            {
                device["phone_width"] = Screen.resolutions[0].width.ToString();
                device["phone_height"] = Screen.resolutions[0].height.ToString();
            }

            device["shaderlvl"] = SystemInfo.graphicsShaderLevel.ToString();
            device["graphicdevice"] = SystemInfo.graphicsDeviceName;
            device["graphicmemory"] = SystemInfo.graphicsMemorySize.ToString();

            return device;
        }
    }
}
