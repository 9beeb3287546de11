using UnityEngine;

/// <summary>
/// Weapon or bullet box the player can pick up when it walks into its trigger.
/// </summary>
public class TPSA_PickObject : MonoBehaviour
{
    public TPSA_Object.Type type;
    public TPSA_PickPosition.Position PickPosition;
    public int WeaponId;
    public int Quantity;
    public TPSA_BulletType.Type BulletType;

    void OnTriggerEnter(Collider other)
    {
        //Let the player know it can pick this object
        TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
        if (player != null)
        {
            player.SetPickObject(this);
            player.CanPickup = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
        if (player != null)
        {
            player.CanPickup = false;
        }
    }
}
