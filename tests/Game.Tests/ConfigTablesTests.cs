using System;
using System.IO;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using DALRITRO.Network.Http;
using UnityEngine;
using UT_Data;
using Xunit;

namespace Game.Tests
{
    // The tables of Assets/StreamingAssets/data/Config/Xml, loaded through Data and XmlConfig as GameModule loads them.
    public partial class ConfigTests
    {
        // Resource keeps the folders it computed; switching isPersistent back and forth drops them.
        static void UseStreamingAssets(string path)
        {
            Application.streamingAssetsPath = path;
            Resource.isPersistent = true;
            Resource.isPersistent = false;
        }

        static string RepoStreamingAssets()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "Assets", "StreamingAssets");
        }

        [Fact]
        public void The_tables_load_as_GameModule_loads_them_and_lookups_return_their_rows()
        {
            UseStreamingAssets(RepoStreamingAssets());
            Data.Register();
            Data.Load<AssetConfig, XmlConfig>();
            Data.Load<DColor, XmlConfig>();
            Data.Load<DProfession, XmlConfig>();
            Data.Load<DTitle, XmlConfig>();
            Data.Load<DUIAnimation, XmlConfig>();
            Data.Load<DRoom, XmlConfig>();
            Data.Load<DMapInfo, XmlConfig>();
            Data.Load<DRoleGrow, XmlConfig>();
            Data.Load<DItem, XmlConfig>();
            Data.Load<DRoleTxt, XmlConfig>();
            Data.Load<DDisplayColorSchema, XmlConfig>();

            DRoom room = DRoom.GetRoom(1);
            Assert.Equal("BilliardsTable_1", room.sceneName);
            Assert.Equal(30, room.winScore);

            DRoleGrow harley = DRoleGrow.GetRoleGrow(2);
            Assert.Equal(5, harley.LifeGrowMaxLevel);
            Assert.Equal(300f, harley.GetPowerGrow(1));
            Assert.Equal(65f, harley.GetAttackGrow(5));
            Assert.Equal(100f, harley.GetLifeGrowCost(2));
            Assert.Equal(new[] { 42, 43, 44 }, DRoleTxt.GetRoleTxt(2).RoleUpgradeWindow_tip_1_array);
            Assert.Equal(2, Data.Find<DProfession>(2).weapon);
            Assert.Equal(1f, DUIAnimation.GetDuration("txt_addTrophy", "run"));
            Assert.Equal(new Vector2(0f, 64f), DMapInfo.GetMapInfo(1).worldRangeZ);

            DDisplayColorSchema blue = Data.Find<DDisplayColorSchema>(Data.Find<DColor>(0).blue);
            Assert.Equal(230f / 255f, blue.paint.b, 4);

            var session = new HttpSession();
            session.Points = 150;
            Assert.Equal("dan_2", session.title.nameid);

            // a missing row
            Assert.Null(DRoom.GetRoom(2));
            Assert.Throws<NullReferenceException>(() => DUIAnimation.GetDuration("img_mapUnknow", "no_such_clip"));
        }

        [Fact]
        public void A_missing_table_file_loads_no_rows()
        {
            string empty = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            try
            {
                UseStreamingAssets(empty);
                Data.Register();
                int before = Data.GetCount<DRoom>();
                Data.Load<DRoom, XmlConfig>();
                Assert.Equal(before, Data.GetCount<DRoom>());
            }
            finally
            {
                Directory.Delete(empty, true);
                UseStreamingAssets(RepoStreamingAssets());
            }
        }
    }
}
