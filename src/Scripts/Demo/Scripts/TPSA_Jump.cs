/// <summary>
/// Ways the player passes over an obstacle.
/// </summary>
public class TPSA_Jump
{
    public enum Type
    {
        JumpOver,
        StepUp,
        JumpWall
    }
}
