/*
 * Round-trips battle logs through files: a binary log is written through the writer proxy and read
 * back by BattleLogReader, and a hand-written JSON log is read by BattleLogReaderForJson. The
 * writer must be locked with LockForWrite, then called in order: Begin, Append per turn, End. The
 * reader is called in order: Begin, then header, players and room, ReadThenFill per turn, End.
 * Each test names its file by a per-instance token, and Dispose removes that file from both log
 * directories afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Target.Common.Controllers;
using com.selritor.moba.entitys;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Data.BattleLog;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The battle log: BattleLogWriter (locked by BattleLogRecorder's proxy) writes the header, the players, the room id,
    // then per turn its TurnData and hashes, and at the end the header again; BattleLogReader reads it back for a replay,
    // and BattleLogReaderForJson reads a log the server kept. Both keep their files under persistentDataPath, which the
    // tests that start the game set: same collection.
    [Collection("Engine")]
    public class BattleLogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file name and tests
        /// cannot read one another's logs.
        /// </summary>
        private readonly string mToken = "battle-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Runs after each test; checks both root directories because the binary test writes under
        /// one and the JSON test under the other, and skips a file that is not there.
        /// </summary>
        public void Dispose()
        {
            foreach (string dir in new[] { IBattleLogIOOperator.ROOT_DIR_NAME, IBattleLogIOOperator.NET_ROOT_DIR_NAME })
            {
                string file = Path.Combine(Application.persistentDataPath, dir, mToken);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Builds a TurnData from the cache with one payload per tuple, stored under the player id.
        /// The move and face vectors are derived from moveRaw so each input carries distinct
        /// numbers: moveRaw -300 gives MoveForward (Fix(-300), Fix(300)) and FaceForward
        /// (Fix(-600), Fix(7)).
        /// </summary>
        private static TurnData Turn(ObjectCache cache, short id, short frame, int seed, params (byte player, InputButton buttons, int moveRaw)[] inputs)
        {
            var turn = cache.CreateOrReuse<TurnData>();
            turn.TurnID = id;
            turn.NextTurnLogicFrameID = frame;
            turn.RandomSeed = seed;
            foreach (var i in inputs)
            {
                var payload = cache.CreateOrReuse<GSGameInputPayload>();
                payload.ClickedButtons = i.buttons;
                payload.MoveForward = new FixVec2(new Fix(i.moveRaw), new Fix(-i.moveRaw));
                payload.FaceForward = new FixVec2(new Fix(i.moveRaw * 2), new Fix(7));
                turn.Inputs.EnsureGetDataByID(cache, i.player).Payload = payload;
            }
            return turn;
        }

        [Fact]
        public void Header_players_and_turns_written_read_back_the_same()
        {
            var cache = new ObjectCache();
            var user = new MMO_User { IsMine = true, DisplayName = "Jack" };
            user.setId(4);
            user.setParentid(2);
            user.setFaction(Faction.Blue);
            user.setDisplay(PlayerDisplay.Woman);
            user.setX(120);
            user.setZ(-35);
            user.setFwdfacex(1);
            user.setFwdfacez(-1);
            user.setLifeLv(3);
            user.setPowerLv(2);
            user.setAttackLv(5);
            // Turn 0 has inputs from two players with combined buttons; turn 1 has none, so an
            // empty input list is round-tripped too.
            var turns = new[]
            {
                Turn(cache, 0, 2, 99, (4, InputButton.Move, 4096), (5, InputButton.Fire | InputButton.Trick, -300)),
                Turn(cache, 1, 4, -7),
            };

            // a battle that sends its hashes logs them with each turn
            var context = new SyncLogicContext(null) { SendSyncVarifyData = true };
            var proxy = new BattleLogWriterProxy();
            // The writer is only taken from the proxy once the lock succeeds.
            Assert.True(proxy.LockForWrite(context));
            BattleLogWriter writer = proxy.Writer;
            // Header is kept by reference, so the assertion after End compares the values the
            // writer holds once the log is closed.
            BattleLogHeader header = writer.BattleLogData.Header;
            // Room id 6 is read back later as BattleRoomId.
            Assert.True(writer.Begin(mToken, new List<MMO_User> { user }, 6));
            foreach (var turn in turns)
            {
                var varify = cache.CreateOrReuse<TurnVarifyData>();
                varify.TurnID = turn.TurnID;
                varify.TurnDataHash = turn.GetContentHashCode();
                // 1000 + TurnID gives each turn a different sync hash, so a turn read back with
                // another turn's hashes would fail the check.
                varify.SyncObjctHash = 1000 + turn.TurnID;
                Assert.True(writer.Append(turn, varify));
            }
            Assert.Equal(ReaderBeginStatus.OpenFileFailed, new BattleLogReader(new ObjectCache()).Begin(mToken)); // not readable before it is closed
            Assert.True(writer.End());

            var readCache = new ObjectCache();
            var reader = new BattleLogReader(readCache);
            Assert.Equal(ReaderBeginStatus.OK, reader.Begin(mToken));
            BattleLogHeader headerBack = reader.BattleLogData.Header;
            // TurnCount must equal the two appended turns; version, extra flags and CRC32 must
            // match what the writer ended with.
            Assert.Equal((header.Version, header.Extra, (short)2, header.CRC32), (headerBack.Version, headerBack.Extra, headerBack.TurnCount, headerBack.CRC32));

            List<MMO_User> users = reader.BattleLogData.BattleLogUsers;
            var userBack = users[0];
            Assert.Equal((1, 4, true, 2, Faction.Blue, PlayerDisplay.Woman, "Jack"),
                (users.Count, userBack.getId(), userBack.IsMine, userBack.getParentid(), userBack.getFaction(), userBack.getDisplay(), userBack.DisplayName));
            Assert.Equal((120f, -35f, 1f, -1f, 3, 2, 5),
                (userBack.getX(), userBack.getZ(), userBack.getFwdfacex(), userBack.getFwdfacez(), userBack.getLifeLv(), userBack.getPowerLv(), userBack.getAttackLv()));
            Assert.Equal(6, reader.BattleLogData.BattleRoomId);

            foreach (var turn in turns)
            {
                // Fresh objects from a separate cache, so nothing read back can come from the
                // objects that were written.
                var turnBack = readCache.CreateOrReuse<TurnData>();
                var varifyBack = readCache.CreateOrReuse<TurnVarifyData>();
                Assert.True(reader.ReadThenFill(turnBack, varifyBack));
                Assert.Equal((turn.TurnID, turn.NextTurnLogicFrameID, turn.RandomSeed, turn.Inputs.Count),
                    (turnBack.TurnID, turnBack.NextTurnLogicFrameID, turnBack.RandomSeed, turnBack.Inputs.Count));
                foreach (var input in turn.Inputs)
                {
                    var sent = (GSGameInputPayload)input.Value.Payload;
                    var got = (GSGameInputPayload)turnBack.Inputs.GetDataByID(input.Key).Payload;
                    Assert.Equal((sent.ClickedButtons, sent.MoveForward, sent.FaceForward), (got.ClickedButtons, got.MoveForward, got.FaceForward));
                }
                // Equal content hashes show the whole turn came back, not just the fields compared
                // above.
                Assert.Equal(turn.GetContentHashCode(), turnBack.GetContentHashCode());
                Assert.Equal((turn.GetContentHashCode(), 1000 + turn.TurnID), (varifyBack.TurnDataHash, varifyBack.SyncObjctHash));
            }
            // The CRC32 the reader works out from what it read must equal the one stored in the
            // header.
            Assert.Equal(headerBack.CRC32, reader.CRC32);
            // the end of the log: no further turn
            Assert.False(reader.ReadThenFill(readCache.CreateOrReuse<TurnData>(), readCache.CreateOrReuse<TurnVarifyData>()));
            Assert.True(reader.End());
        }

        // A log as the server keeps it: header array, players, turns listed with their ids.
        const string NetLog =
            "{\"head\":[559170115,3,7,305419024,2],\"mapid\":1," +
            "\"players\":[{\"id\":1,\"parent\":0,\"Faction\":1,\"Display\":1,\"DisplayName\":\"Jack \\\"J\\\"\\n\\u00e9\"}]," +
            "\"turnDatas\":[{\"id\":0,\"frame\":2,\"act\":[]},{\"id\":1,\"frame\":4,\"act\":[{\"playerid\":1,\"buttonclickstate\":2}]}]}";

        [Fact]
        public void A_json_log_reads_its_header_players_room_and_turns_by_id()
        {
            string dir = Path.Combine(Application.persistentDataPath, IBattleLogIOOperator.NET_ROOT_DIR_NAME);
            Directory.CreateDirectory(dir);
            // The JSON reader looks under the net root directory, so the log is placed there under
            // the token name; Dispose removes it.
            File.WriteAllText(Path.Combine(dir, mToken), NetLog);

            var cache = new ObjectCache();
            var reader = new BattleLogReaderForJson(cache);
            Assert.Equal(ReaderBeginStatus.OK, reader.Begin(mToken));
            BattleLogHeader header = reader.BattleLogData.Header;
            Assert.Equal(3, header.Version);
            Assert.Equal(BattleLogHeader.TurnExtra.DataHash | BattleLogHeader.TurnExtra.SyncHash | BattleLogHeader.TurnExtra.CRC32, header.Extra);
            Assert.Equal(2, header.TurnCount);
            // From the "mapid" field of the log.
            Assert.Equal(1, reader.BattleLogData.BattleRoomId);
            Assert.Equal("Jack \"J\"\n\u00e9", reader.BattleLogData.BattleLogUsers[0].DisplayName);

            var turns = new List<TurnData>();
            // Three reads of a log listing two turns: unlike the binary reader, ReadThenFill still
            // returns true past the last listed turn.
            for (int i = 0; i < 3; i++)
            {
                var turn = cache.CreateOrReuse<TurnData>();
                Assert.True(reader.ReadThenFill(turn, cache.CreateOrReuse<TurnVarifyData>()));
                turns.Add(turn);
            }
            Assert.Equal((0, 2, 0), (turns[0].TurnID, turns[0].NextTurnLogicFrameID, turns[0].Inputs.Count));
            Assert.Equal((1, 4), (turns[1].TurnID, turns[1].NextTurnLogicFrameID));
            // Player 1's "buttonclickstate" of 2 is read as the InputButton with that value.
            Assert.Equal((InputButton)2, ((GSGameInputPayload)turns[1].Inputs.GetDataByID(1).Payload).ClickedButtons);
            // a turn the log does not hold has no inputs
            Assert.Empty(turns[2].Inputs);
        }
    }
}
