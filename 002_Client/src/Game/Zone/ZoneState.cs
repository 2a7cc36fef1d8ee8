/*
 * Enums for the zone's phase and for classing an area as dangerous, neutral or safe.
 */
namespace Client.Game.Zone
{
    public enum ZoneState
    {
        Blue,
        BlueRedStatic,
        BlueRedDynamic,
        ZoneLimited
    }

    public enum ZoneType
    {
        Danger,
        Neutral,
        Safe
    }
}
