using System;
using System.IO;
using System.Reflection;
using Assets.Target.Common.Controllers;
using com.selritor.moba.entitys;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Data.BattleLog;
using Xunit;

namespace Game.Tests
{
    // The battle log: BattleLogWriter writes, through BattleLogBinaryProcessor and a CompressedFileIO, the header,
    // the players (count, then id and MMO_User each), the room id, then per turn its id and its TurnData (frame,
    // seed, and each player's GSGameInputPayload); at the end the header again. BattleLogReader reads in that order.
    public class BattleLogTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "battlelog-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDir))
            {
                Directory.Delete(mDir, true);
            }
        }

        private CompressedFileIO NewIO()
        {
            return (CompressedFileIO)Activator.CreateInstance(typeof(CompressedFileIO), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { mDir }, null);
        }

        private static bool Handle(string name, params object[] args)
        {
            return (bool)typeof(TurnData).Assembly.GetType("DALRITRO.Sync.Data.BattleLog.BattleLogBinaryProcessor")
                .GetMethod(name).Invoke(null, args);
        }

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
            var header = new BattleLogHeader { Extra = BattleLogHeader.TurnExtra.DataHash | BattleLogHeader.TurnExtra.SyncHash };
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
            var turns = new[]
            {
                Turn(cache, 0, 2, 99, (4, InputButton.Move, 4096), (5, InputButton.Fire | InputButton.Trick, -300)),
                Turn(cache, 1, 4, -7),
            };

            var io = NewIO();
            Assert.True(io.TryOpen("battle-1", true));
            Assert.True(Handle("handleHeader", io, header, StreamMode.Write));
            Assert.True(io.WriteByte(1) && io.WriteByte((byte)user.getId()));
            Assert.True(Handle("handleMMOUser", io, user, StreamMode.Write));
            Assert.True(io.WriteByte(6));
            foreach (var turn in turns)
            {
                Assert.True(io.WriteInt16(turn.TurnID));
                Assert.True(Handle("handleTurnData", io, cache, turn, StreamMode.Write));
                header.TurnCount += 1;
            }
            Assert.True(io.Flush() && io.Seek(0, SeekOrigin.Begin));
            Assert.True(Handle("handleHeader", io, header, StreamMode.Write));
            Assert.False(NewIO().TryOpen("battle-1", false)); // not readable before it is closed
            Assert.True(io.TryClose());

            var reader = NewIO();
            Assert.True(reader.TryOpen("battle-1", false));
            var headerBack = new BattleLogHeader();
            Assert.True(Handle("handleHeader", reader, headerBack, StreamMode.Read));
            Assert.True(headerBack.InvalidateFormat());
            Assert.Equal((header.Version, header.Extra, (short)2, header.CRC32), (headerBack.Version, headerBack.Extra, headerBack.TurnCount, headerBack.CRC32));

            Assert.True(reader.ReadByte(out byte count));
            Assert.True(reader.ReadByte(out byte id));
            var userBack = new MMO_User();
            userBack.setId(id);
            Assert.True(Handle("handleMMOUser", reader, userBack, StreamMode.Read));
            Assert.Equal((1, 4, true, 2, Faction.Blue, PlayerDisplay.Woman, "Jack"),
                ((int)count, userBack.getId(), userBack.IsMine, userBack.getParentid(), userBack.getFaction(), userBack.getDisplay(), userBack.DisplayName));
            Assert.Equal((120f, -35f, 1f, -1f, 3, 2, 5),
                (userBack.getX(), userBack.getZ(), userBack.getFwdfacex(), userBack.getFwdfacez(), userBack.getLifeLv(), userBack.getPowerLv(), userBack.getAttackLv()));
            Assert.True(reader.ReadByte(out byte roomId));
            Assert.Equal(6, roomId);

            var readCache = new ObjectCache();
            foreach (var turn in turns)
            {
                var turnBack = readCache.CreateOrReuse<TurnData>();
                Assert.True(reader.ReadInt16(out short turnId));
                turnBack.TurnID = turnId;
                Assert.True(Handle("handleTurnData", reader, readCache, turnBack, StreamMode.Read));
                Assert.Equal((turn.TurnID, turn.NextTurnLogicFrameID, turn.RandomSeed, turn.Inputs.Count),
                    (turnBack.TurnID, turnBack.NextTurnLogicFrameID, turnBack.RandomSeed, turnBack.Inputs.Count));
                foreach (var input in turn.Inputs)
                {
                    var sent = (GSGameInputPayload)input.Value.Payload;
                    var got = (GSGameInputPayload)turnBack.Inputs.GetDataByID(input.Key).Payload;
                    Assert.Equal((sent.ClickedButtons, sent.MoveForward, sent.FaceForward), (got.ClickedButtons, got.MoveForward, got.FaceForward));
                }
                Assert.Equal(turn.GetContentHashCode(), turnBack.GetContentHashCode());
            }
            Assert.False(reader.ReadInt16(out short _)); // the end of the log: no further turn
            Assert.True(reader.TryClose());
        }
    }
}
