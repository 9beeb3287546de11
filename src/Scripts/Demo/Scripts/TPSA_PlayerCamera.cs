using UnityEngine;

/// <summary>
/// Camera that follows the player from behind and turns with the mouse.
/// </summary>
public class TPSA_PlayerCamera : MonoBehaviour
{
    //Instances
    public Transform LookAt;
    public Transform AimTarget;

    //General
    public bool CanControll = true;
    public bool IsAimed;
    public bool IsCrouched;
    public float AimX;
    public float Sensitivity = 1.25f;
    public float Distance = 3;
    public float AimedDistance = 1.5f;
    public float CrouchedDrop = 0.5f;

    void Update()
    {
        //The player faces AimX * -0.8, so one unit of Mouse X turns it one degree
        if (CanControll)
        {
            AimX -= CFInput.GetAxis("Mouse X") * Sensitivity;
        }
    }

    void LateUpdate()
    {
        //Behind LookAt, nearer when aimed, lower when crouched
        transform.localEulerAngles = new Vector3(0, AimX * -0.8f, 0);
        Vector3 position = LookAt.position - transform.forward * (IsAimed ? AimedDistance : Distance);
        if (IsCrouched)
        {
            position.y -= CrouchedDrop;
        }
        transform.position = position;
    }

    public void SetFreeRotation(bool free)
    {
        //The camera turned alone; come back behind the player's facing
        //so the player does not snap round
        if (!free)
        {
            AimX = LookAt.eulerAngles.y / -0.8f;
        }
    }
}
