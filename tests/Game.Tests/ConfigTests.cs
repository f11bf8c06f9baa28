using System;
using System.Collections.Generic;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Json;
using DALRITRO.Sync.Data.BattleLog;
using UnityEngine;
using UT_Data;
using Xunit;

namespace Game.Tests
{
    // Tables (Data and its decoders) and JSON (JSONObject as the HTTP and battle-log readers use it).
    // One class: Data keeps its tables in static state. In the collection of the tests that start the game,
    // which loads the tables and reads the Resource folders too.
    [Collection("Engine")]
    public partial class ConfigTests
    {
        // A battle log as BattleLogReaderForJson reads it: header array, players, turns.
        const string BattleLog =
            "{\"head\":[559170115,3,7,305419024,2],\"mapid\":1," +
            "\"players\":[{\"id\":1,\"DisplayName\":\"Jack \\\"J\\\"\\n\\u00e9\"}]," +
            "\"turnDatas\":[{\"id\":0,\"frame\":2,\"act\":[]},{\"id\":1,\"frame\":4,\"act\":[{\"playerid\":1,\"buttonclickstate\":2}]}]}";

        [Fact]
        public void A_battle_log_reads_through_the_header_and_writes_back_as_it_came()
        {
            JSONObject log = JSONObject.Create(BattleLog, -2, false, false);

            var header = new BattleLogHeader();
            Assert.True(header.ReadJson(log.GetField("head")));
            Assert.Equal(3, header.Version);
            Assert.Equal(BattleLogHeader.TurnExtra.DataHash | BattleLogHeader.TurnExtra.SyncHash | BattleLogHeader.TurnExtra.CRC32, header.Extra);
            Assert.Equal(2, header.TurnCount);
            Assert.Equal(1, (byte)log.GetField("mapid").ValueAsFloat());
            Assert.Equal("Jack \"J\"\n\u00e9", log.GetField("players")[0]["DisplayName"].ValueAsString());
            Assert.Equal(BattleLog.Replace("\\u00e9", "\u00e9"), log.ToString());

            // turns regrouped by id, as the reader does for a turn list, then written and read again
            JSONObject turns = JSONObject.Create(JSONObject.Type.OBJECT);
            JSONObject turnList = log.GetField("turnDatas");
            Assert.True(turnList.IsArray);
            for (int i = 0; i < turnList.list.Count; ++i)
            {
                turns.AddField(((int)turnList[i].GetField("id").ValueAsFloat()).ToString(), turnList[i]);
            }
            JSONObject back = JSONObject.Create(turns.ToString());
            Assert.True(back.IsObject);
            Assert.Equal(4, (int)back["1"].GetField("frame").ValueAsFloat());
            Assert.Equal(2, (int)back["1"].GetField("act")[0]["buttonclickstate"].ValueAsFloat());
            Assert.Empty(back["0"].GetField("act").list);
            Assert.Null(back["2"]);
        }

        [Fact]
        public void An_http_answer_reads_as_the_login_and_lobby_handlers_read_it()
        {
            JSONObject data = JSONObject.Create(
                "{ \"rs\": [ { \"force_update\": 0, \"url\": null } ], \"tip_update\": true, \"url\": \"http://a/b\",\n" +
                "  \"uid\": \"10000000001\", \"points\": 120, \"score\": 12.5, \"code\": 56,\n" +
                "  \"user_maps\": [ { \"mapid\": 1, \"end_time\": 1700000000123, \"max_score\": \"100\" } ] }");

            Assert.Equal(8, data.Count);
            Assert.False(data["rs"][0]["force_update"].ValueAsBool());
            Assert.Null(data["rs"][0]["url"].ValueAsString());
            Assert.True(data.GetField("tip_update").ValueAsBool());
            Assert.True(data["uid"].IsString);
            Assert.Equal(10000000001L, data["uid"].ValueAsLong());
            Assert.Equal(12.5f, data["score"].ValueAsFloat());
            Assert.True(data["code"].IsNumber);
            Assert.Equal(56, int.Parse(data["code"].ToString()));
            Assert.Equal(1700000000123L, data["user_maps"][0]["end_time"].ValueAsLong());
            Assert.Equal(100f, data["user_maps"][0]["max_score"].ValueAsFloat());
            Assert.True(data.HasField("points"));
            Assert.False(data.HasField("nickname"));
            Assert.Null(data["nickname"]);

            // a broken or empty body gives no object; strict parsing refuses text after the value
            Assert.Null(JSONObject.Create("{\"uid\":"));
            Assert.Null(JSONObject.Create(""));
            Assert.NotNull(JSONObject.Create("[1,2] x", -2, false, false));
            Assert.Null(JSONObject.Create("[1,2] x", -2, false, true));
        }

        [Fact]
        public void Register_installs_the_decoders_of_the_table_cells_and_a_missing_row_is_null()
        {
            Data.Register();

            Color red = (Color)Data.decoders[typeof(Color)]("255,51,0");
            Assert.Equal(1f, red.r, 4);
            Assert.Equal(0.2f, red.g, 4);
            Assert.Equal(new Vector2(0f, 64f), (Vector2)Data.decoders[typeof(Vector2)]("0,64"));
            Assert.Equal(new List<int> { 39, 40, 41 }, Data.GetValueList<int>("39,40,41", ','));
            Assert.Throws<FormatException>(() => Data.decoders[typeof(int)](""));

            Assert.Null(DRoom.GetRoom(999));
            Assert.Null(Data.Find<DProfession>(999));
            Assert.Throws<NullReferenceException>(() => DUIAnimation.GetDuration("img_mapUnknow", "no_such_clip"));
        }
    }
}
