/// <summary>
/// Kinds of ammunition a weapon uses (NA: melee).
/// </summary>
public class TPSA_BulletType
{
    public enum Type
    {
        NA,
        Grenade,
        Bullet
    }
}
