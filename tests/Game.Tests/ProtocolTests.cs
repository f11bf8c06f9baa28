/*
 * Covers the round trip of SFS messages. Each message is encoded, wrapped under "data" the way the
 * sender wraps it, and decoded through an ObjectCache. The short-key switch is set by reflection
 * on the ProtocolSpec singleton, and Dispose turns it back off; xUnit builds a new instance for
 * each case and disposes it. One case fills every concrete message in the entity namespace with
 * distinct values and compares the dump of its first encoding with the dump after decoding. Other
 * cases cover keys from the other setting, reuse of recycled messages, and reading MMO_User from
 * user variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.selritor.moba.data;
using com.selritor.moba.entitys;
using DALRITRO.Basic.Cache;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Xunit;

namespace Game.Tests
{
    // A message is written by SFSMessage.encode into an SFSObject (SFSEntity2ObjectWriter) that SFSClient
    // sends as "data"; BattleRoomAgent decodes the "data" it receives into a message from its ObjectCache
    // (SFSObject2EntityReader) and recycles it after the handler. Keys are the field names, or "a", "b", ...
    // when ProtocolSpec.singleton.UseShortKey is on, which every writer and reader asks.
    // ProtocolSpec is global: all the cases that switch it are in this one class, so they never run at once.
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// If the type name is not found, GetType returns null and the static initializer throws,
        /// so every case in the class fails.
        /// </summary>
        private static readonly PropertyInfo ShortKeyProperty = typeof(SFSMessage).Assembly
            .GetType("Assets.Target.App.Game.Network.com.selritor.moba.data.ProtocolSpec").GetProperty("UseShortKey");

        private static void UseShortKeys(bool on)
        {
            object spec = ShortKeyProperty.DeclaringType.GetProperty("singleton").GetValue(null);
            ShortKeyProperty.SetValue(spec, on);
        }

        public void Dispose()
        {
            // Cases that never call UseShortKeys rely on this reset to encode with long keys.
            UseShortKeys(false);
        }

        // what travels: the "data" object of the extension request
        private static ISFSObject Send(SFSMessage msg)
        {
            var param = new SFSObject();
            // The message is stored in and read back from the outer object, so the test sees
            // exactly what the receiver gets under "data".
            param.PutSFSObject("data", (ISFSObject)msg.encode());
            return param.GetSFSObject("data");
        }

        private static T Receive<T>(ISFSObject data, ObjectCache cache = null) where T : SFSMessage
        {
            // With no cache passed, each call takes a fresh cache and never reuses an instance;
            // passing one shared cache lets a recycled message come back.
            var msg = (T)(cache ?? new ObjectCache()).CreateOrReuse(typeof(T));
            msg.decode(data);
            return msg;
        }

        private static UserAction Action(int player, int buttons, int move, int face)
        {
            var act = new UserAction();
            act.setPlayerid(player);
            act.setButtonclickstate(buttons);
            act.setMoveforward(move);
            act.setFaceforward(face);
            return act;
        }

        private static string Fields(UserAction a)
        {
            // For example, player 1, buttons 2, move 300, face -4 gives "1,2,300,-4".
            return string.Join(",", a.getPlayerid(), a.getButtonclickstate(), a.getMoveforward(), a.getFaceforward());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Messages_of_each_shape_decode_back_equal_with_the_keys_ProtocolSpec_chooses(bool shortKeys)
        {
            UseShortKeys(shortKeys);

            // plain fields: int, enum as byte, strings
            var gm = new Req_GMCoommand();
            gm.setPlayerid(3);
            gm.setId(9);
            gm.setCommand(GMCommand.Over);
            gm.setToken("room-7");
            gm.setReason("hash");
            ISFSObject data = Send(gm);
            // The expected value is true only with short keys: there "d" must be present and
            // "Token" absent. With long keys the check must be false, which holds because "d" is
            // not written.
            Assert.Equal(shortKeys, data.ContainsKey("d") && !data.ContainsKey("Token"));
            var gmBack = Receive<Req_GMCoommand>(data);
            Assert.Equal((3, 9, GMCommand.Over, "room-7", "hash"),
                (gmBack.getPlayerid(), gmBack.getId(), gmBack.getCommand(), gmBack.getToken(), gmBack.getReason()));

            // a list of entities
            var turn = new s2c_turn();
            turn.setId(12);
            turn.setFrame(26);
            turn.getAct().Add(Action(1, 2, 300, -4));
            turn.getAct().Add(Action(2, 0, 0, 77));
            data = Send(turn);
            // The list gets its own key: "b" with short keys, "Act" otherwise.
            Assert.True(data.ContainsKey(shortKeys ? "b" : "Act"));
            var turnBack = Receive<s2c_turn>(data);
            Assert.Equal((12, 26), (turnBack.getId(), turnBack.getFrame()));
            Assert.Equal(new[] { "1,2,300,-4", "2,0,0,77" }, turnBack.getAct().Select(Fields));

            // a nested entity
            var req = new Req_Action();
            req.setPlayerid(5);
            req.setAct(Action(5, 8, 11, 13));
            data = Send(req);
            // The nested action is written as its own SFSObject, and its keys start again from
            // "a".
            Assert.True(data.GetSFSObject(shortKeys ? "b" : "Act").ContainsKey(shortKeys ? "a" : "Playerid"));
            var reqBack = Receive<Req_Action>(data);
            Assert.Equal(5, reqBack.getPlayerid());
            Assert.Equal("5,8,11,13", Fields(reqBack.getAct()));
        }

        // Every message class: its fields set to distinct values, encoded, decoded into a new one and encoded
        // again gives the same content.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Every_message_decodes_back_what_it_encoded(bool shortKeys)
        {
            UseShortKeys(shortKeys);
            var types = typeof(SFSMessage).Assembly.GetTypes()
                .Where(t => t.Namespace == "com.selritor.moba.entitys" && typeof(SFSMessage).IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
            // This guards against a filter that matches nothing, which would make the loop below
            // empty and the case pass.
            Assert.True(types.Count > 30);
            foreach (Type type in types)
            {
                var msg = (SFSMessage)Activator.CreateInstance(type);
                // The seed restarts at 1 for each type, so values are distinct within one message,
                // nested entities and list items included.
                int seed = 1;
                Fill(msg, ref seed);
                string sent = ((SFSObject)msg.encode()).GetDump();
                var back = (SFSMessage)Activator.CreateInstance(type);
                back.decode(Send(msg));
                // Pairing with the type name makes a failure name the message whose dumps differ.
                Assert.Equal((type.Name, sent), (type.Name, ((SFSObject)back.encode()).GetDump()));
            }
        }

        /// <summary>
        /// Walks the declared fields from the runtime type up to, but not including, SFSMessage,
        /// and gives each one the next seed value. For example, an int field first gets 1, then a
        /// float gets 2.25 and a string gets "s3". Nested messages are created when null and filled
        /// recursively. Each List&lt;&gt; gets two new filled items appended. Fields of other types
        /// keep their value but still use up a seed.
        /// </summary>
        private static void Fill(object entity, ref int seed)
        {
            // The walk stops only at SFSMessage, so entity and every list item type must derive
            // from it.
            for (Type t = entity.GetType(); t != typeof(SFSMessage); t = t.BaseType)
            {
                // DeclaredOnly visits each level's fields once, private ones included.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    int v = seed++;
                    // Enums alternate between 1 and 2; for example, seed 4 gives 1 and seed 5
                    // gives 2.
                    if (ft.IsEnum) f.SetValue(entity, Enum.ToObject(ft, 1 + v % 2));
                    else if (ft == typeof(int) || ft == typeof(short) || ft == typeof(byte) || ft == typeof(long)) f.SetValue(entity, Convert.ChangeType(v, ft));
                    else if (ft == typeof(float) || ft == typeof(double)) f.SetValue(entity, Convert.ChangeType(v + 0.25, ft));
                    else if (ft == typeof(string)) f.SetValue(entity, "s" + v);
                    else if (ft == typeof(bool)) f.SetValue(entity, true);
                    else if (typeof(SFSMessage).IsAssignableFrom(ft)) Fill(f.GetValue(entity) ?? Set(f, entity, Activator.CreateInstance(ft)), ref seed);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var list = (IList)(f.GetValue(entity) ?? Set(f, entity, Activator.CreateInstance(ft)));
                        for (int i = 0; i < 2; i++)
                        {
                            object item = Activator.CreateInstance(ft.GetGenericArguments()[0]);
                            Fill(item, ref seed);
                            list.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set returns the value so a new instance can be stored and used inline after ??.
        /// </summary>
        private static object Set(FieldInfo f, object entity, object value)
        {
            f.SetValue(entity, value);
            return value;
        }

        [Fact]
        public void Keys_missing_or_of_the_other_setting_read_as_defaults()
        {
            var gm = new Req_GMCoommand();
            gm.setPlayerid(3);
            gm.setToken("room-7");
            var turn = new s2c_turn();
            turn.setId(12);
            turn.getAct().Add(Action(1, 2, 3, 4));

            // both ends must agree on ProtocolSpec: long keys read with short keys find nothing
            ISFSObject gmData = Send(gm);
            ISFSObject turnData = Send(turn);
            // The switch happens after encoding, so the reader looks for short keys in objects
            // written with long keys.
            UseShortKeys(true);
            var gmBack = Receive<Req_GMCoommand>(gmData);
            var turnBack = Receive<s2c_turn>(turnData);
            // Missing keys read as 0 and as an empty string.
            Assert.Equal((0, ""), (gmBack.getPlayerid(), gmBack.getToken()));
            Assert.Equal((0, 0), (turnBack.getId(), turnBack.getAct().Count));
        }

        [Fact]
        public void A_recycled_turn_message_reused_holds_only_the_new_turn()
        {
            // One shared cache: Recycle returns a message to it, and the next CreateOrReuse for
            // that type hands back the same instance.
            var cache = new ObjectCache();
            var first = new s2c_turn();
            first.setId(1);
            first.getAct().Add(Action(1, 2, 3, 4));
            first.getAct().Add(Action(2, 0, 5, 6));
            var second = new s2c_turn();
            second.setId(2);
            second.getAct().Add(Action(2, 8, 9, 10));
            var empty = new s2c_turn();
            empty.setId(3);

            var msg = Receive<s2c_turn>(Send(first), cache);
            Assert.Equal(2, msg.getAct().Count);
            msg.Recycle();
            var reused = Receive<s2c_turn>(Send(second), cache);
            Assert.Same(msg, reused);
            // Only the second turn's single action is present; the two actions of the first turn
            // are gone.
            Assert.Equal(new[] { "2,8,9,10" }, reused.getAct().Select(Fields));

            reused.Recycle();
            reused = Receive<s2c_turn>(Send(empty), cache);
            Assert.Same(msg, reused);
            // A turn with no actions, decoded into the reused instance, leaves its list empty.
            Assert.Equal((3, 0), (reused.getId(), reused.getAct().Count));
        }

        // the other messages with a list, decoded from the cache as BattleRoomAgent does: a reused one whose new
        // message carries an empty list holds an empty list, not the one it held before it was recycled
        [Fact]
        public void Recycled_messages_with_a_list_reused_for_an_empty_list_hold_none()
        {
            var cache = new ObjectCache();
            var hash = new Req_TurnSyncVarify();
            // The error message carries the hash message, which in turn carries a list, so the
            // first check reuses a message whose list items hold lists.
            hash.getLogicobjects().Add(new LogicObjectHash());
            var error = new s2c_hashError();
            error.getInfo().Add(hash);
            var result = new s2c_BattleResult();
            result.getResult().Add(new UserBattleStat());
            var actions = new Req_Actions();
            actions.getActs().Add(Action(1, 2, 3, 4));

            // Each call uses a different message type, so each one reuses only its own recycled
            // instance from the shared cache.
            Assert.Empty(ReusedForEmpty(error, cache).getInfo());
            Assert.Empty(ReusedForEmpty(result, cache).getResult());
            Assert.Empty(ReusedForEmpty(actions, cache).getActs());
            Assert.Empty(ReusedForEmpty(hash, cache).getLogicobjects());
        }

        // the message received, recycled, and received again in its empty form (a new one of its type)
        private static T ReusedForEmpty<T>(T full, ObjectCache cache) where T : SFSMessage, new()
        {
            var msg = Receive<T>(Send(full), cache);
            msg.Recycle();
            // A new T() encodes the message with its list empty.
            var reused = Receive<T>(Send(new T()), cache);
            Assert.Same(msg, reused);
            return reused;
        }

        [Fact]
        public void A_room_user_is_read_from_its_variables_under_the_keys_ProtocolSpec_chooses()
        {
            UseShortKeys(true);
            var user = new User(40, "jack", true);
            // GetKey with true gives the short key, matching the switch turned on above.
            user.SetVariable(new SFSUserVariable(MMO_User.GetKey("Id", true), 7));
            user.SetVariable(new SFSUserVariable(MMO_User.GetKey("Faction", true), 2));
            user.SetVariable(new SFSUserVariable(MMO_User.GetKey("X", true), 12.5));
            user.SetVariable(new SFSUserVariable(MMO_User.GetKey("LifeLv", true), 3));

            var mmoUser = new MMO_User();
            mmoUser.read(new SFSUser2EntityReader(user));
            // The 2 stored under Faction reads as Faction.Blue, the double 12.5 reads as 12.5f,
            // and PowerLv, which was never set, reads as 0.
            Assert.Equal((7, Faction.Blue, 12.5f, 3, 0), (mmoUser.getId(), mmoUser.getFaction(), mmoUser.getX(), mmoUser.getLifeLv(), mmoUser.getPowerLv()));

            UseShortKeys(false);
            mmoUser.read(new SFSUser2EntityReader(user));
            // The same object read again with long keys finds no Id and shows 0, not the 7 it
            // held, so a key that is not found resets the field instead of leaving its old value.
            Assert.Equal(0, mmoUser.getId());
        }
    }
}
