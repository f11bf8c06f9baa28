/*
 * Draws an immediate-mode debug panel for replaying recorded battles from a token typed into a
 * text field. One button plays a local binary log. The other plays a JSON log from the
 * persistentDataPath netbattlelog folder, and downloads it over HTTP first when the file is
 * missing. Both play buttons register BattlePlaybackModule, unregister the lobby and loading
 * modules, start playback by token and keep the replayer's log reader in mBattleLogReader. While a
 * reader is held, each OnRender pass shows the log header and one button per logged user that
 * moves the camera-follow flag to that user's session.
 */
using System;
using System.IO;
using System.Net;
using DALRITRO.View;
using UnityEngine;
using UT_Modules;
using Assets.Target.App.Game.Modules;
using DALRITRO.App;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Data.BattleLog;
using selritor.sync.controllers.game.actors.role;
using com.selritor.moba.entitys;
using Assets.Target.App.Game.Battle;

namespace PrinoVio
{
    public class BattleReplayWindow : RenderWindow
    {
        /// <summary>
        /// Replay token typed by the user. It is also the file name under netbattlelog and the id
        /// placed into BattleReportUrl.
        /// </summary>
        string mBattleToken;
        /// <summary>
        /// Log reader taken from the active replayer. A non-null value turns on the header and
        /// player section in OnRender.
        /// </summary>
        IBattleLogReader mBattleLogReader;
        /// <summary>
        /// Set by readReplay from End() and cleared by clearReplayData. OnRender does not read it.
        /// </summary>
        bool mBattleLogLoadSucced = false;
        /// <summary>
        /// File and response streams are held only while downLoadBattlelogByToken copies data. Both
        /// are closed and set to null once the response stream reports end of data.
        /// </summary>
        Stream m_fs;
        Stream m_ns;
        int m_readSize;
        /// <summary>
        /// Each Read pulls at most 8192 bytes. A 20000-byte report takes reads of 8192, 8192 and
        /// 3616 bytes, then a zero-byte read that ends the copy loop.
        /// </summary>
        byte[] m_buff = new byte[8192];
        /// <summary>
        /// Content length of the last OK response, which is -1 when the server sends none. The copy
        /// loop does not use it.
        /// </summary>
        long mRespondSize;
        /// <summary>
        /// Format string for the report download, where {0} receives the token as typed.
        /// </summary>
        public static string BattleReportUrl = "http://gm.example/GMTool/getBattleReport.php?id={0}";

        /// <summary>
        /// The play buttons call this right after registering BattlePlaybackModule, so the lobby
        /// and loading modules are gone while a replay runs.
        /// </summary>
        void deleteOtherModule()
        {
            DALRITRO.App.Module.UnRegisterModule<GameLobbyModule>();
            DALRITRO.App.Module.UnRegisterModule<LoadingModule>();
        }

        /// <summary>
        /// GUILayout.Button returns true only in the pass where it is clicked, so each action below
        /// runs once per click.
        /// </summary>
        protected override void OnRender()
        {
            base.OnRender();
            GUILayout.BeginHorizontal();
            GUILayout.Width(120);
            GUILayout.Label("请输入回放ID:");
            // TextField returns the edited text each pass, and assigning it back keeps the typed
            // token across frames.
            mBattleToken = GUILayout.TextField(mBattleToken);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("播放本地战报"))
            {
                // If FindModule returns null after registering, the click does nothing and any
                // reader from an earlier replay stays shown.
                DALRITRO.App.Module.RegisterModule<BattlePlaybackModule>(false);
                deleteOtherModule();
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    // A local replay reads the token as a binary log. The reader is fetched only
                    // after playback starts, and storing it is what makes the info section appear.
                    battlePlaybackModule.PlaybackBattleByToken(mBattleToken, StorageType.Binary);
                    mBattleLogReader = battlePlaybackModule.SyncLogicContext.BattleReplayer.getBattleLogReader();
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("播放网络战报"))
            {
                DALRITRO.App.Module.RegisterModule<BattlePlaybackModule>(false);
                deleteOtherModule();
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    // A cached file under netbattlelog is replayed directly. Otherwise the report
                    // is first downloaded to that same path, and a failed download leaves playback
                    // unstarted and the old reader in place.
                    if (isFileExist(mBattleToken))
                    {
                        battlePlaybackModule.PlaybackBattleByToken(mBattleToken, StorageType.Json);
                        mBattleLogReader = battlePlaybackModule.SyncLogicContext.BattleReplayer.getBattleLogReader();
                    }
                    else 
                    {
                        if (downLoadBattlelogByToken(mBattleToken))
                        {
                            battlePlaybackModule.PlaybackBattleByToken(mBattleToken, StorageType.Json);
                            mBattleLogReader = battlePlaybackModule.SyncLogicContext.BattleReplayer.getBattleLogReader();
                        }
                    }
                }
            }
            
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            // The speed buttons only change ReplaySpeed on a registered playback module. With no
            // module registered they do nothing.
            if (GUILayout.Button("X1"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 1;
                }
            }
            if (GUILayout.Button("X2"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 2;
                }
            }
            if (GUILayout.Button("X3"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 3;
                }
            }
            if (GUILayout.Button("X4"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 4;
                }
            }
            if (GUILayout.Button("X5"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 5;
                }
            }
            if (GUILayout.Button("X10"))
            {
                var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                if (null != battlePlaybackModule)
                {
                    battlePlaybackModule.ReplaySpeed = 10;
                }
            }
            GUILayout.EndHorizontal();
            // Shown only after a play button has stored a reader. The header values are read fresh
            // on every pass.
            if (mBattleLogReader != null)
            {
                GUILayout.BeginVertical();
                GUILayout.BeginHorizontal();
                GUILayout.Label("版本:");
                int version = mBattleLogReader.BattleLogData.Header.Version;
                GUILayout.Label(version.ToString());
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label("回合数:");
                GUILayout.Label(mBattleLogReader.BattleLogData.Header.TurnCount.ToString());
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label("玩家数:");
                GUILayout.Label(mBattleLogReader.BattleLogData.BattleLogUsers.Count.ToString());
                GUILayout.EndHorizontal();
                foreach (MMO_User user in mBattleLogReader.BattleLogData.BattleLogUsers)
                {
                    GUILayout.BeginHorizontal();
                    string buttonDesc = string.Format("玩家:{0}({1})", user.DisplayName, user.getId());
                    // A positive parent id marks the user as a robot in the button label.
                    if (user.getParentid() > 0)
                    {
                        buttonDesc += "(robot)";
                    }
                    if (GUILayout.Button(buttonDesc))
                    {
                        var battlePlaybackModule = DALRITRO.App.Module.FindModule<BattlePlaybackModule>();
                        if (null != battlePlaybackModule)
                        {
                            // Clears the camera-follow flag on the role the camera follows now,
                            // then sets it on the session whose ID is the clicked user's id cast
                            // to byte.
                            var renderRole = BattleLogicHelper.QueryCameraFollowRole(battlePlaybackModule.SyncLogic);
                            var logicRole = renderRole.LogicObjectBinding as LogicRole;
                            logicRole.Session.ClearFlag(PlayerSession.Flag.CameraFollow);
                            var pSession = battlePlaybackModule.SyncLogic.SessionMgr.GetSessionByID(
                                (byte)user.getId());
                            pSession.AddFlag(PlayerSession.Flag.CameraFollow);
                        }
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Drops the held reader and the load flag, which hides the info section on the next pass.
        /// </summary>
        void clearReplayData()
        {
            mBattleLogReader = null;
            mBattleLogLoadSucced = false;
        }
        /// <summary>
        /// Opens the held reader for the current token, so mBattleLogReader must already be set. If
        /// Begin does not return OK the reader is dropped; otherwise the load flag takes the result
        /// of End().
        /// </summary>
        void readReplay()
        {
            if (mBattleLogReader.Begin(mBattleToken) != ReaderBeginStatus.OK)
            {
                mBattleLogReader = null;
                return;
            }
            short turnCount = mBattleLogReader.BattleLogData.Header.TurnCount;
            mBattleLogLoadSucced = mBattleLogReader.End();
        }

        /// <summary>
        /// Creates the netbattlelog folder if it is missing, then reports whether a file named
        /// after the token exists there.
        /// </summary>
        private bool isFileExist(string token)
        {
            string BattleLogPath = System.IO.Path.Combine(Application.persistentDataPath, "netbattlelog");
            if (!Directory.Exists(BattleLogPath)) { Directory.CreateDirectory(BattleLogPath); }

            string path = BattleLogPath + "/" + token;
            if (File.Exists(path))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the report for token to netbattlelog/token and returns true after a 200 response
        /// has been fully copied. A WebException from GetResponse, which HttpWebRequest also raises
        /// for error statuses, returns false with no file written. A non-200 status that gets past
        /// it also returns false.
        /// </summary>
        private bool downLoadBattlelogByToken(string token) 
        {
            string surl = string.Format(BattleReportUrl, token);
            string BattleLogPath = System.IO.Path.Combine(Application.persistentDataPath, "netbattlelog");
            if (!Directory.Exists(BattleLogPath)) { Directory.CreateDirectory(BattleLogPath); }
            string savingPath = BattleLogPath + "/" + token;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(surl);
            HttpWebResponse res;
            try
            {
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException)
            {
                return false;
            }
            if (res.StatusCode == HttpStatusCode.OK)
            {
                mRespondSize = res.ContentLength;
                // FileMode.Create truncates any existing file of the same name.
                m_fs = new FileStream(savingPath, FileMode.Create);
                m_ns = res.GetResponseStream();

                // The loop ends only when a zero-byte read closes both streams and sets m_ns to
                // null. The file is complete only at that point.
                while (m_ns != null)
                {
                    m_readSize = m_ns.Read(m_buff, 0, (int)m_buff.Length);
                    if (m_readSize > 0)
                    {
                        m_fs.Write(m_buff, 0, m_readSize);
                    }
                    else 
                    {
                        m_fs.Close();
                        m_ns.Close();
                        m_ns = null;
                        m_fs = null;
                    }  
                }
                return true;
            } 
            return false;
        }
    }
}
