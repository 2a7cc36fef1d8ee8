// Stand-in for Firebase.FirebaseApp (Firebase SDK): nothing needs fixing here, so the dependency
// check completes at once with Available.
using System.Threading.Tasks;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
