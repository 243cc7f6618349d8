// Stand-in of the Unity engine's script base classes for this project. The player
// (stubs/Player) creates the scripts and calls their Awake, Update and OnDestroy.
namespace UnityEngine
{
    public class Object
    {
    }

    public class MonoBehaviour : Object
    {
    }
}
