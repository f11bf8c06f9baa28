// Stand-in for the game's HTTP account server (json.php): the accounts, kept in memory, and the answer to
// each command the client sends. An account is made at the first login ("ul") of a device id; the other
// commands name it by "uid", or by the device id the client puts in "_su".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    class UserRole
    {
        public int Id;
        public long Uid;
        public int RoleId;
        public int AttackLevel = 1;
        public int LifeLevel = 1;
        public int PowerLevel = 1;
        public long CreateTime;
        public long UpdateTime;

        public JsonObject ToJson()
        {
            return new JsonObject
            {
                ["id"] = Id,
                ["uid"] = Uid,
                ["roleid"] = RoleId,
                ["attack_level"] = AttackLevel,
                ["life_level"] = LifeLevel,
                ["power_level"] = PowerLevel,
                ["create_time"] = CreateTime,
                ["update_time"] = UpdateTime,
            };
        }
    }

    class UserMap
    {
        public int Pos;
        public int MapId;
        public float MaxScore;
        public float Score;

        public JsonObject ToJson(long uid)
        {
            return new JsonObject
            {
                ["uid"] = uid,
                ["pos"] = Pos,
                ["mapid"] = MapId,
                // no refresh is scheduled
                ["end_time"] = 0,
                ["max_score"] = MaxScore,
                ["score"] = Score,
            };
        }
    }

    class Account
    {
        public long Uid;
        public string Nickname;
        public long Points;
        public float Score;
        public float Rainbow;
        public int TutorialStage;
        public long RegTime;
        public string Country;
        public readonly List<UserRole> Roles = new List<UserRole>();
        public readonly List<UserMap> Maps = new List<UserMap>();
    }

    class Accounts
    {
        // the lobby shows two map slots; the second opens 8 hours after registration
        private const int MAP_SLOTS = 2;
        private const long SECOND_SLOT_DELAY = 8 * 3600;
        // the role a new account starts with (the profession of the first battle)
        private const int FIRST_ROLE = 2;
        // the coins a box costs (the lobby's COST_COIN)
        private const int BOX_COST = 100;
        // error codes the client handles ("rug": 400 no such role, 401 no upgrade; "l": 400 no such role, 404 no such item)
        private const int CODE_ROLE_NOT_FOUND = 400;
        private const int CODE_NO_UPGRADE_CONFIG = 401;
        private const int CODE_NOT_FOUND = 404;
        // a cost the account cannot pay: the client has no alert for it (its buttons offer only what it can pay)
        private const int CODE_NOT_ENOUGH = 405;
        private const int CODE_BAD_NICKNAME = 56;

        private readonly Options mOptions;
        private readonly Tables mTables;
        private readonly Dictionary<string, Account> mByDevice = new Dictionary<string, Account>();
        private readonly Dictionary<long, Account> mByUid = new Dictionary<long, Account>();
        private readonly Random mRandom = new Random();
        private long mNextUid = 10001;
        private int mNextRoleId = 1;

        public Accounts(Options options, Tables tables)
        {
            mOptions = options;
            mTables = tables;
        }

        public Account Find(long uid)
        {
            Account account;
            mByUid.TryGetValue(uid, out account);
            return account;
        }

        /// <summary>Answers one command; p is the command object of "_cs", token the "_su" device id.</summary>
        public JsonObject Handle(string cmd, JsonElement p, string token)
        {
            if (cmd == "ul")
            {
                return Login(p, token);
            }
            if (cmd == "sl")
            {
                Console.WriteLine("track {0} {1} {2}", Str(p, "uid"), Str(p, "category"), Str(p, "ext"));
                return new JsonObject();
            }

            Account account = null;
            long uid;
            if (TryLong(p, "uid", out uid))
            {
                account = Find(uid);
            }
            else if (token != null)
            {
                mByDevice.TryGetValue(token, out account);
            }
            if (account == null)
            {
                return Code(CODE_NOT_FOUND);
            }

            switch (cmd)
            {
                case "up":
                    return new JsonObject { ["points"] = account.Points, ["score"] = account.Score };
                case "gum":
                    EnsureMaps(account);
                    return new JsonObject { ["userMaps"] = MapsJson(account) };
                case "rf":
                    return new JsonObject
                    {
                        ["serverInfo"] = new JsonObject
                        {
                            ["domain"] = Options.HOST,
                            ["ip"] = Options.HOST,
                            ["port"] = mOptions.SfsPort,
                            ["zone"] = Options.ZONE,
                        },
                    };
                case "rug":
                    return RoleUpgrade(account, p);
                case "gr":
                    return Rank(account);
                case "l":
                    return UnpackBox(account);
                case "us":
                    account.TutorialStage = (int)Long(p, "stage");
                    return new JsonObject { ["tutorialstage"] = account.TutorialStage };
                case "cn":
                    return ChangeNickname(account, p);
            }
            return Code(CODE_NOT_FOUND);
        }

        private JsonObject Login(JsonElement p, string token)
        {
            string deviceId = Str(p, "deviceId") ?? token ?? string.Empty;
            Account account;
            if (!mByDevice.TryGetValue(deviceId, out account))
            {
                long now = Now();
                account = new Account
                {
                    Uid = mNextUid++,
                    Score = mOptions.StartScore,
                    Rainbow = mOptions.StartRainbow,
                    TutorialStage = mOptions.StartTutorialStage,
                    RegTime = now,
                    Country = Str(p, "lang") ?? string.Empty,
                };
                account.Nickname = "Guest" + account.Uid;
                AddRole(account, FIRST_ROLE, now);
                mByDevice[deviceId] = account;
                mByUid[account.Uid] = account;
                Console.WriteLine("account {0} made for device {1}", account.Uid, deviceId);
            }
            EnsureMaps(account);

            var answer = new JsonObject
            {
                ["uid"] = Text(account.Uid),
                ["nickname"] = account.Nickname,
                ["points"] = Text(account.Points),
                ["tutorialstage"] = Text(account.TutorialStage),
                ["reg_time"] = Text(account.RegTime),
                ["score"] = Text(account.Score),
                ["rainbow"] = Text(account.Rainbow),
                ["user_maps"] = MapsJson(account),
                ["user_roles"] = new JsonArray(account.Roles.Select(r => (JsonNode)r.ToJson()).ToArray()),
            };
            if (mOptions.ForceUpdateUrl != null)
            {
                answer["rs"] = new JsonArray(new JsonObject { ["force_update"] = true, ["url"] = mOptions.ForceUpdateUrl });
            }
            if (mOptions.TipUpdateUrl != null)
            {
                answer["tip_update"] = true;
                answer["url"] = mOptions.TipUpdateUrl;
            }
            return answer;
        }

        private JsonObject RoleUpgrade(Account account, JsonElement p)
        {
            int id = (int)Long(p, "id");
            UserRole role = account.Roles.FirstOrDefault(r => r.Id == id);
            if (role == null)
            {
                return Code(CODE_ROLE_NOT_FOUND);
            }
            RoleGrowRow grow;
            if (!mTables.RoleGrows.TryGetValue(role.RoleId, out grow))
            {
                return Code(CODE_NO_UPGRADE_CONFIG);
            }
            int nextLevel = (int)Long(p, "next_level");
            int maxLevel;
            float[] costs;
            switch (Str(p, "type"))
            {
                case "attack": maxLevel = grow.AttackMaxLevel; costs = grow.AttackCost; break;
                case "life": maxLevel = grow.LifeMaxLevel; costs = grow.LifeCost; break;
                case "power": maxLevel = grow.PowerMaxLevel; costs = grow.PowerCost; break;
                default: return Code(CODE_NO_UPGRADE_CONFIG);
            }
            if (nextLevel < 1 || nextLevel > maxLevel || nextLevel > costs.Length)
            {
                return Code(CODE_NO_UPGRADE_CONFIG);
            }
            if (account.Rainbow < costs[nextLevel - 1])
            {
                return Code(CODE_NOT_ENOUGH);
            }
            switch (Str(p, "type"))
            {
                case "attack": role.AttackLevel = nextLevel; break;
                case "life": role.LifeLevel = nextLevel; break;
                case "power": role.PowerLevel = nextLevel; break;
            }
            // the cost of reaching a level is the cost table's entry of that level, as the client reckons it
            account.Rainbow -= costs[nextLevel - 1];
            role.UpdateTime = Now();
            return new JsonObject { ["data"] = role.ToJson() };
        }

        private JsonObject Rank(Account account)
        {
            var ranked = mByUid.Values.OrderByDescending(a => a.Points).ThenBy(a => a.Uid).ToList();
            var list = new JsonArray();
            foreach (var a in ranked.Take(50))
            {
                list.Add(new JsonObject
                {
                    ["uid"] = a.Uid,
                    ["country"] = a.Country,
                    ["nickname"] = a.Nickname,
                    ["points"] = a.Points,
                });
            }
            return new JsonObject { ["list"] = list, ["self"] = ranked.IndexOf(account) + 1 };
        }

        private JsonObject UnpackBox(Account account)
        {
            if (account.Score < BOX_COST)
            {
                return Code(CODE_NOT_ENOUGH);
            }
            if (mTables.Items.Count == 0)
            {
                return Code(CODE_NOT_FOUND);
            }
            ItemRow item = mTables.Items[mRandom.Next(mTables.Items.Count)];
            account.Score -= BOX_COST;

            int count = item.Value;
            JsonObject add = null;
            switch (item.Type)
            {
                case "role":
                    {
                        count = 1;
                        if (account.Roles.Any(r => r.RoleId == item.Value))
                        {
                            // a role the account has is turned into rainbow
                            RoleGrowRow grow;
                            int rainbow = mTables.RoleGrows.TryGetValue(item.Value, out grow) ? grow.ConvertRainbow : 0;
                            account.Rainbow += rainbow;
                            add = new JsonObject { ["type"] = "rainbow", ["value"] = rainbow };
                        }
                        else
                        {
                            UserRole role = AddRole(account, item.Value, Now());
                            add = new JsonObject { ["type"] = "role", ["value"] = role.ToJson() };
                        }
                    }
                    break;
                case "score":
                    account.Score += item.Value;
                    break;
                case "point":
                    account.Points += item.Value;
                    break;
                case "rainbow":
                    account.Rainbow += item.Value;
                    break;
            }
            if (add == null)
            {
                add = new JsonObject { ["type"] = item.Type, ["value"] = item.Value };
            }
            return new JsonObject
            {
                ["cost"] = BOX_COST,
                ["hit"] = new JsonObject { ["item_id"] = item.Id, ["item_count"] = count },
                ["add"] = add,
            };
        }

        private JsonObject ChangeNickname(Account account, JsonElement p)
        {
            string name = (Str(p, "nickname") ?? string.Empty).Trim();
            // the rule the client checks before sending
            if (name.Length == 0 || name.Length > 12 || !Regex.IsMatch(name, "^[a-zA-Z0-9]*$"))
            {
                return Code(CODE_BAD_NICKNAME);
            }
            account.Nickname = name;
            return new JsonObject { ["nickname"] = name };
        }

        /// <summary>A finished battle: the points go to the account, and as coins to the map slot it was fought from.</summary>
        public void AddBattlePoints(Account account, int pos, int mapId, int points)
        {
            account.Points += points;
            UserMap map = account.Maps.FirstOrDefault(m => m.Pos == pos && m.MapId == mapId);
            if (map != null && points > 0)
            {
                float coins = Math.Min(points, Math.Max(0, map.MaxScore - map.Score));
                map.Score += coins;
                account.Score += coins;
            }
        }

        private UserRole AddRole(Account account, int roleId, long now)
        {
            var role = new UserRole { Id = mNextRoleId++, Uid = account.Uid, RoleId = roleId, CreateTime = now, UpdateTime = now };
            account.Roles.Add(role);
            return role;
        }

        private void EnsureMaps(Account account)
        {
            if (mTables.Rooms.Count == 0)
            {
                return;
            }
            int open = Now() >= account.RegTime + SECOND_SLOT_DELAY ? MAP_SLOTS : 1;
            for (int pos = account.Maps.Count; pos < open; pos++)
            {
                RoomRow room = mTables.Rooms[pos % mTables.Rooms.Count];
                account.Maps.Add(new UserMap { Pos = pos, MapId = room.Id, MaxScore = room.MaxScore });
            }
        }

        private static JsonArray MapsJson(Account account)
        {
            return new JsonArray(account.Maps.Select(m => (JsonNode)m.ToJson(account.Uid)).ToArray());
        }

        private static JsonObject Code(int code)
        {
            return new JsonObject { ["code"] = code };
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Text(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string Str(JsonElement p, string key)
        {
            JsonElement v;
            if (p.ValueKind != JsonValueKind.Object || !p.TryGetProperty(key, out v))
            {
                return null;
            }
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        private static bool TryLong(JsonElement p, string key, out long value)
        {
            return long.TryParse(Str(p, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static long Long(JsonElement p, string key)
        {
            long value;
            TryLong(p, key, out value);
            return value;
        }
    }
}
