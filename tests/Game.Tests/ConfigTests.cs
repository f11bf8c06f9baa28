/*
 * Checks that JSON text parses into fields read the way the HTTP handlers read them. Checks that
 * the XML tables load from the repository's StreamingAssets and answer the typed row lookups.
 * Checks that loading from a folder with no table files adds no rows. The table tests point
 * StartTests.UseStreamingAssets at a folder and call Data.Register before loading. The
 * missing-file test points back at the repository folder in finally, so later tests load the real
 * tables.
 */
using System;
using System.IO;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Json;
using DALRITRO.Network.Http;
using UnityEngine;
using UT_Data;
using Xunit;

namespace Game.Tests
{
    // Tables (the files of Assets/StreamingAssets/data/Config/Xml, loaded through Data and XmlConfig as GameModule loads
    // them) and JSON (JSONObject as the HTTP handlers read an answer). Data keeps its tables and Resource its folders in
    // static state, which the tests that start the game load and read too: same collection.
    [Collection("Engine")]
    public class ConfigTests
    {
        /// <summary>
        /// Computed once from StartTests.RepoAssets and shared by both table tests.
        /// </summary>
        static readonly string RepoStreamingAssets = Path.Combine(StartTests.RepoAssets(), "StreamingAssets");

        [Fact]
        public void An_http_answer_reads_as_the_login_and_lobby_handlers_read_it()
        {
            JSONObject data = JSONObject.Create(
                "{ \"rs\": [ { \"force_update\": 0, \"url\": null } ], \"tip_update\": true, \"url\": \"http://a/b\",\n" +
                "  \"uid\": \"10000000001\", \"points\": 120, \"score\": 12.5, \"code\": 56,\n" +
                "  \"user_maps\": [ { \"mapid\": 1, \"end_time\": 1700000000123, \"max_score\": \"100\" } ] }");

            // Eight top-level fields: rs, tip_update, url, uid, points, score, code and user_maps.
            Assert.Equal(8, data.Count);
            Assert.False(data["rs"][0]["force_update"].ValueAsBool());
            Assert.Null(data["rs"][0]["url"].ValueAsString());
            Assert.True(data.GetField("tip_update").ValueAsBool());
            Assert.True(data["uid"].IsString);
            // uid is a JSON string, yet ValueAsLong parses it; 10000000001 is beyond int range, so
            // a long is needed.
            Assert.Equal(10000000001L, data["uid"].ValueAsLong());
            Assert.Equal(12.5f, data["score"].ValueAsFloat());
            Assert.True(data["code"].IsNumber);
            // ToString on a number gives text that int.Parse accepts.
            Assert.Equal(56, int.Parse(data["code"].ToString()));
            Assert.Equal(1700000000123L, data["user_maps"][0]["end_time"].ValueAsLong());
            // A number stored as the string "100" still reads as a float.
            Assert.Equal(100f, data["user_maps"][0]["max_score"].ValueAsFloat());
            Assert.True(data.HasField("points"));
            Assert.False(data.HasField("nickname"));
            // The indexer gives null for a missing key rather than throwing.
            Assert.Null(data["nickname"]);

            // a broken or empty body gives no object; strict parsing refuses text after the value
            Assert.Null(JSONObject.Create("{\"uid\":"));
            Assert.Null(JSONObject.Create(""));
            // The two calls differ only in their last argument: the call that passes false accepts
            // trailing text, and the call that passes true rejects it.
            Assert.NotNull(JSONObject.Create("[1,2] x", -2, false, false));
            Assert.Null(JSONObject.Create("[1,2] x", -2, false, true));
        }

        [Fact]
        public void The_tables_load_as_GameModule_loads_them_and_lookups_return_their_rows()
        {
            // Loads the tables from the repository copy, then each table that the lookups below
            // read.
            StartTests.UseStreamingAssets(RepoStreamingAssets);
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

            // The expected values are rows in the repository's XML files; editing those tables
            // changes these results.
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

            // A chained lookup: DColor row 0's blue field is the id of a DDisplayColorSchema row,
            // whose paint blue channel is checked to four places.
            DDisplayColorSchema blue = Data.Find<DDisplayColorSchema>(Data.Find<DColor>(0).blue);
            Assert.Equal(230f / 255f, blue.paint.b, 4);

            var session = new HttpSession();
            session.Points = 150;
            // Setting Points works out the session title from the loaded tables; 150 points give
            // the row named dan_2.
            Assert.Equal("dan_2", session.title.nameid);

            // a missing row
            Assert.Null(DRoom.GetRoom(2));
            // An unknown clip name throws instead of giving a default duration.
            Assert.Throws<NullReferenceException>(() => DUIAnimation.GetDuration("img_mapUnknow", "no_such_clip"));
            // an empty number cell is refused
            Assert.Throws<FormatException>(() => Data.decoders[typeof(int)](""));
        }

        [Fact]
        public void A_missing_table_file_loads_no_rows()
        {
            // A new Guid in "N" form gives each run its own empty folder.
            string empty = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            try
            {
                StartTests.UseStreamingAssets(empty);
                Data.Register();
                // Data is static and may already hold rows from earlier tests, so the test
                // compares counts before and after the load rather than expecting zero.
                int before = Data.GetCount<DRoom>();
                Data.Load<DRoom, XmlConfig>();
                Assert.Equal(before, Data.GetCount<DRoom>());
            }
            finally
            {
                // Deletes the folder with everything in it, then restores the repository path.
                Directory.Delete(empty, true);
                StartTests.UseStreamingAssets(RepoStreamingAssets);
            }
        }
    }
}
