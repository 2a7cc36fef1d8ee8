// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform (Unity social API): a sign-in platform
// and its local user.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}
