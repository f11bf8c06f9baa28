// Stand-in for the SmartFox client's room entities (Sfs2X.Entities): a User with its id and its named
// variables, and a joined Room with its users. The client side that fills them from the server sets the
// variables and the room's users. The server stand-in places no MMO items: MMOItem is only the type the
// callers name.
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

        /// <summary>
        /// This stub keeps a variable whose value is null, and GetVariable returns it; SmartFox's
        /// User.SetVariable removes such a variable instead.
        /// </summary>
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

    public abstract class MMOItem : IMMOItem
    {
        public abstract int Id { get; }

        public abstract IMMOItemVariable GetVariable(string name);
    }

    public class Room
    {
        private readonly List<User> mUsers = new List<User>();

        internal Room(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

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
