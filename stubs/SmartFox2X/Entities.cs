// Stand-in for the SmartFox client's room entities (Sfs2X.Entities): a User and an MMO item, each with
// its id and its named variables, and a joined Room with its users. The client side that fills them from
// the server sets the variables and the room's users.
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public class User
    {
        private readonly Dictionary<string, UserVariable> mVariables = new Dictionary<string, UserVariable>();

        public User(int id, string name, bool isItMe)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>Whether this user is the one this client logged in as.</summary>
        public bool IsItMe { get; private set; }

        public UserVariable GetVariable(string name)
        {
            UserVariable variable;
            mVariables.TryGetValue(name, out variable);
            return variable;
        }

        public void SetVariable(UserVariable variable)
        {
            mVariables[variable.Name] = variable;
        }
    }

    public interface IMMOItem
    {
        int Id { get; }

        IMMOItemVariable GetVariable(string name);
    }

    public class MMOItem : IMMOItem
    {
        private readonly Dictionary<string, IMMOItemVariable> mVariables = new Dictionary<string, IMMOItemVariable>();

        public MMOItem(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public IMMOItemVariable GetVariable(string name)
        {
            IMMOItemVariable variable;
            mVariables.TryGetValue(name, out variable);
            return variable;
        }

        public void SetVariable(IMMOItemVariable variable)
        {
            mVariables[variable.Name] = variable;
        }
    }

    public class Room
    {
        private readonly List<User> mUsers = new List<User>();

        internal Room(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>The users of the room that this client knows of.</summary>
        public int UserCount
        {
            get { return mUsers.Count; }
        }

        internal void AddUser(User user)
        {
            if (!mUsers.Contains(user))
            {
                mUsers.Add(user);
            }
        }

        internal void RemoveUser(User user)
        {
            mUsers.Remove(user);
        }
    }
}
