/// <summary>
/// Heights the player picks an object from.
/// </summary>
public class TPSA_PickPosition
{
    public enum Position
    {
        Down,
        Middle,
        Up
    }
}
