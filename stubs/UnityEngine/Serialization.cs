// Stand-in for the Unity engine's serialization callbacks: whatever fills a component's serialized fields
// from an asset calls OnAfterDeserialize once they are set.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
