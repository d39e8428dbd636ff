// Stand-in for Odin Inspector: SerializedMonoBehaviour is a MonoBehaviour (Odin only adds inspector serialization).
namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour { }
}
