using UnityEngine;

/// <summary>
/// Turns the upper body towards the camera's aim target.
/// </summary>
public class TPSA_AimController : MonoBehaviour
{
    //Instances
    public Transform Spine;
    public Transform AimTarget;

    //General
    public bool Active;

    void LateUpdate()
    {
        if (Active)
        {
            Spine.LookAt(AimTarget);
        }
        else
        {
            Spine.localRotation = Quaternion.identity;
        }
    }
}
