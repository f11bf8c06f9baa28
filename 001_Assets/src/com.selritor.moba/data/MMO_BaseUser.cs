/*
 * Two plain auto-properties on top of SFSMessage; write and read are not overridden, so neither
 * property is serialized.
 */
using UnityEngine;

namespace com.selritor.moba.data
{
    /// <summary>
    /// 负责管理登陆后的玩家BaseInfo
    /// </summary>
    public class MMO_BaseUser : SFSMessage
    {
        public MMO_BaseUser()
        {
        }

        public bool IsMine { get; set; }

        public string DisplayName { get; set; }
    }
}
