using UnityEngine;

/// <summary>
/// What a shot or a blow carries to ReceiveDamage.
/// </summary>
public class TPSA_Damage
{
    public float Damage;
    public Ray ray;
}
