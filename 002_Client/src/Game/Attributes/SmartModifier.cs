namespace Client.Game.Attributes
{
    /// <summary>
    /// A value its holder changes at any time, added on top of an attribute's calculated value by
    /// the containers it is registered with.
    /// </summary>
    public class SmartModifier
    {
        public float value;
    }
}
