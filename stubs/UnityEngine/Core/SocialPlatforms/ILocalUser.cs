// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity social API): the signed-in player.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }
}
