// Stand-in for the game servers' copy of the game tables: the rows of room.xml, roleGrow.xml and item.xml
// (the client's data/Config/Xml files) that the account and battle servers rule by: the maps, the points
// a battle gives, the role upgrade costs and the box contents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GameServer
{
    class RoomRow
    {
        public int Id;
        public int MaxScore;
        public int WinScore;
        public int LoseScore;
    }

    class RoleGrowRow
    {
        public int Id;
        public int ConvertRainbow;
        public int AttackMaxLevel;
        public int LifeMaxLevel;
        public int PowerMaxLevel;
        public float[] AttackCost;
        public float[] LifeCost;
        public float[] PowerCost;
    }

    class ItemRow
    {
        public int Id;
        public string Type;
        public int Value;
    }

    class Tables
    {
        public readonly List<RoomRow> Rooms = new List<RoomRow>();
        public readonly Dictionary<int, RoleGrowRow> RoleGrows = new Dictionary<int, RoleGrowRow>();
        public readonly List<ItemRow> Items = new List<ItemRow>();

        public static Tables Load(string dataDir)
        {
            var tables = new Tables();
            string xmlDir = Path.Combine(dataDir, "Config", "Xml");
            foreach (var row in Rows(xmlDir, "room"))
            {
                tables.Rooms.Add(new RoomRow
                {
                    Id = Int(row, "id"),
                    MaxScore = Int(row, "maxScore"),
                    WinScore = Int(row, "winScore"),
                    LoseScore = Int(row, "loseScore"),
                });
            }
            foreach (var row in Rows(xmlDir, "roleGrow"))
            {
                var grow = new RoleGrowRow
                {
                    Id = Int(row, "id"),
                    ConvertRainbow = Int(row, "convert_rainbow"),
                    AttackMaxLevel = Floats(row, "attack_grow").Length,
                    LifeMaxLevel = Floats(row, "life_grow").Length,
                    PowerMaxLevel = Floats(row, "power_grow").Length,
                    AttackCost = Floats(row, "attack_grow_cost"),
                    LifeCost = Floats(row, "life_grow_cost"),
                    PowerCost = Floats(row, "power_grow_cost"),
                };
                tables.RoleGrows[grow.Id] = grow;
            }
            foreach (var row in Rows(xmlDir, "item"))
            {
                tables.Items.Add(new ItemRow
                {
                    Id = Int(row, "id"),
                    Type = ((string)row.Attribute("type") ?? string.Empty).Trim(),
                    Value = Int(row, "value"),
                });
            }
            return tables;
        }

        public RoomRow FindRoom(int id)
        {
            return Rooms.FirstOrDefault(r => r.Id == id);
        }

        private static IEnumerable<XElement> Rows(string xmlDir, string name)
        {
            string path = Path.Combine(xmlDir, name + ".xml");
            if (!File.Exists(path))
            {
                Console.WriteLine("tables: no {0}", path);
                return Enumerable.Empty<XElement>();
            }
            return XDocument.Load(path).Root.Elements(name);
        }

        private static int Int(XElement row, string attribute)
        {
            var value = (string)row.Attribute(attribute);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static float[] Floats(XElement row, string attribute)
        {
            var value = (string)row.Attribute(attribute);
            if (string.IsNullOrEmpty(value))
            {
                return new float[0];
            }
            return value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
