// Stand-in for the SmartFox client's room entities (Sfs2X.Entities): a User and an MMO item, each with
// its id and its named variables. The client side that fills them from the server sets the variables.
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
}
