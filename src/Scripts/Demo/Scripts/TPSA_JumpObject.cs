using UnityEngine;

/// <summary>
/// Marks an obstacle the player can pass over.
/// </summary>
public class TPSA_JumpObject : MonoBehaviour
{
    public TPSA_Jump.Type JumpType;
}
