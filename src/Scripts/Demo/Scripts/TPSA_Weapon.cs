using UnityEngine;

/// <summary>
/// A weapon the player can hold.
/// </summary>
public class TPSA_Weapon : MonoBehaviour
{
    //Instances
    public Transform LeftHandIK;

    //General
    public int Id;
    public bool Owned;
    public TPSA_BulletType.Type BulletType;
    public bool UseScope;
    public int BulletsLeft;
    public int ClipSize;
    public int BulletBoxCount;
    public float ShootTimeout;
    public float Damage;
}
