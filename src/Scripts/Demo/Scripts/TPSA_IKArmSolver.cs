using UnityEngine;

/// <summary>
/// Puts the left hand on the held weapon.
/// </summary>
public class TPSA_IKArmSolver : MonoBehaviour
{
    //Instances
    public Transform LeftHand;
    public TPSA_WeaponController PWController;

    //General
    public bool IsActive;

    void LateUpdate()
    {
        //The weapon may have changed since the player set IsActive
        TPSA_Weapon weapon = PWController.CurrentSelectedWeapon;
        if (IsActive && weapon != null && weapon.LeftHandIK != null)
        {
            Transform grip = weapon.LeftHandIK;
            LeftHand.position = grip.position;
            LeftHand.rotation = grip.rotation;
        }
    }
}
