// Stand-in for UnityEngine.Font (Unity engine): a font asset that Text.font holds.
namespace UnityEngine
{
    public partial class Font : Object
    {
    }
}
