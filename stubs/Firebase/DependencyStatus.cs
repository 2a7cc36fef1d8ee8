// Stand-in for Firebase.DependencyStatus (Firebase SDK): the result of the dependency check.
namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }
}
