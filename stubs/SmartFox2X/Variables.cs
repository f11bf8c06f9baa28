// Stand-in for the SmartFox client's user and MMO item variables (Sfs2X.Entities.Variables): a named
// value of the type the server gave it (int, double or string); a getter of another type fails as an
// unboxing would.
namespace Sfs2X.Entities.Variables
{
    public interface Variable
    {
        string Name { get; }

        int GetIntValue();

        double GetDoubleValue();

        string GetStringValue();
    }

    public interface UserVariable : Variable
    {
    }

    public interface IMMOItemVariable : Variable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        private readonly object mValue;

        public SFSUserVariable(string name, object value)
        {
            Name = name;
            mValue = value;
        }

        public string Name { get; private set; }

        public int GetIntValue() { return (int)mValue; }

        public double GetDoubleValue() { return (double)mValue; }

        public string GetStringValue() { return (string)mValue; }
    }
}
