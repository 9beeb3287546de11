/// <summary>
/// Kinds of objects the player picks up.
/// </summary>
public class TPSA_Object
{
    public enum Type
    {
        Weapon,
        BulletBox
    }
}
