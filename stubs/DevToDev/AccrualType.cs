// Stand-in for DevToDev.AccrualType (devtodev SDK): how a currency accrual was obtained.
namespace DevToDev
{
    public enum AccrualType
    {
        Earned,
        Purchased
    }
}
