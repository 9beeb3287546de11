/*
 * Keeps the player's weapons and acts on whichever is selected. Selection walks the Weapons array
 * by index and passes over weapons that are not owned. SelectWeapon and DeactivateAllWeapons keep
 * three things in step: the active weapon object, CurrentSelectedWeapon, and the player's
 * WeaponId. Each frame Update checks for a wall in front and shows or hides the scope. The
 * shooting, reloading and melee methods use CurrentSelectedWeapon, so a weapon must be selected
 * first. The player reference is set in Awake, so no method may run before that.
 */
using UnityEngine;

/// <summary>
/// Player's weapons: selection, shooting, reloading, pick-ups and melee.
/// </summary>
public class TPSA_WeaponController : MonoBehaviour
{
    //Instances
    public TPSA_Weapon[] Weapons;
    /// <summary>
    /// Null when no weapon is held; the player's WeaponId is then 0.
    /// </summary>
    public TPSA_Weapon CurrentSelectedWeapon;
    public GameObject Scope;
    public GameObject GrenadePrefab;

    //General
    public bool ActivateScope;
    /// <summary>
    /// True when something lies within MinimumDistance ahead.
    /// </summary>
    public bool ReachMinimumDistance;
    public float MinimumDistance = 1;
    public float Range = 100;

    //Private
    private TPSA_PlayerController player;

    void Awake()
    {
        // Needs a TPSA_PlayerController on the same object.
        player = GetComponent<TPSA_PlayerController>();
    }

    void Update()
    {
        //A wall too close in front leaves no room to aim
        RaycastHit hit;
        // Cast from the camera's LookAt point, but along the body's forward direction, not the
        // camera's.
        ReachMinimumDistance = Physics.Raycast(player.PCamera.LookAt.position, transform.forward, out hit, MinimumDistance);

        //Show the scope only while it is on and the player aims
        bool showScope = ActivateScope && player.IsAimed;
        // SetActive is called only when the wanted state differs from the current one.
        if (Scope.activeSelf != showScope)
        {
            Scope.SetActive(showScope);
        }
    }

    public void WhileShooting()
    {
        TPSA_Weapon weapon = CurrentSelectedWeapon;
        // An empty clip does nothing and spends nothing.
        if (weapon.BulletsLeft <= 0)
        {
            return;
        }
        // Spent before the grenade branch, so grenades count down too: 3 throws.
        weapon.BulletsLeft -= 1;

        Vector3 start = player.PCamera.LookAt.position;
        if (weapon.BulletType == TPSA_BulletType.Type.Grenade)
        {
            //Launch a grenade along the predicted path
            GameObject grenade = (GameObject)Instantiate(GrenadePrefab, start, transform.rotation);
            grenade.GetComponent<Rigidbody>().velocity = player.GetStartingVelocity();
            return;
        }

        //Shoot along the camera's aim
        Ray ray = new Ray(start, player.PCamera.AimTarget.position - start);
        RaycastHit hit;
        // Only the first thing hit within Range (100 m) is told; an object with no ReceiveDamage
        // is skipped without error.
        if (Physics.Raycast(ray.origin, ray.direction, out hit, Range))
        {
            hit.transform.SendMessage("ReceiveDamage", new TPSA_Damage { Damage = weapon.Damage, ray = ray }, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void WhileReloading()
    {
        //Fill the clip from the bullet box
        TPSA_Weapon weapon = CurrentSelectedWeapon;
        // Tops up from the box: clip 10 with 3 left and 20 in the box moves 7, giving 10/13; with
        // 4 in the box it moves 4, giving 7/0.
        int bullets = Mathf.Min(weapon.ClipSize - weapon.BulletsLeft, weapon.BulletBoxCount);
        weapon.BulletsLeft += bullets;
        weapon.BulletBoxCount -= bullets;
    }

    public void SelectPrevWeapon()
    {
        SelectOwnedWeapon(-1);
    }

    public void SelectNextWeapon()
    {
        SelectOwnedWeapon(1);
    }

    void SelectOwnedWeapon(int step)
    {
        //From no weapon, next is the first and previous the last
        int index = System.Array.IndexOf(Weapons, CurrentSelectedWeapon);
        // IndexOf gives -1 when nothing is held; stepping +1 from -1 reaches index 0, and setting
        // Length for -1 makes the first step land on Length - 1.
        if (index < 0 && step < 0)
        {
            index = Weapons.Length;
        }

        for (int i = 1; i <= Weapons.Length; i++)
        {
            // The second modulo keeps the index non-negative, since % in C# can be negative: from
            // 0 with step -1, (-1 % 4 + 4) % 4 = 3. Since i goes up to Length, the held weapon is
            // tried last; if no weapon is owned, nothing changes.
            TPSA_Weapon weapon = Weapons[((index + step * i) % Weapons.Length + Weapons.Length) % Weapons.Length];
            if (weapon.Owned)
            {
                SelectWeapon(weapon);
                return;
            }
        }
    }

    void SelectWeapon(TPSA_Weapon weapon)
    {
        // Resets the scope and WeaponId to 0, then the next lines set the new weapon.
        DeactivateAllWeapons();
        weapon.gameObject.SetActive(true);
        CurrentSelectedWeapon = weapon;
        player.WeaponId = weapon.Id;
    }

    public void DeactivateAllWeapons()
    {
        foreach (TPSA_Weapon weapon in Weapons)
        {
            weapon.gameObject.SetActive(false);
        }
        CurrentSelectedWeapon = null;
        ActivateScope = false;
        player.WeaponId = 0;
    }

    /// <summary>
    /// An id no weapon has changes nothing.
    /// </summary>
    public void PickUpWeapon(int id)
    {
        foreach (TPSA_Weapon weapon in Weapons)
        {
            if (weapon.Id == id)
            {
                weapon.Owned = true;
                SelectWeapon(weapon);
            }
        }
    }

    /// <summary>
    /// Adds the quantity to every weapon that uses that type.
    /// </summary>
    public void PickBulletBox(int quantity, TPSA_BulletType.Type type)
    {
        foreach (TPSA_Weapon weapon in Weapons)
        {
            if (weapon.BulletType == type)
            {
                weapon.BulletBoxCount += quantity;
            }
        }
    }

    public void MeleeAttack(GameObject target, RaycastHit hit)
    {
        // Ray from the body to the hit point; the damage is the held weapon's, 25 for the knife.
        Ray ray = new Ray(transform.position, hit.point - transform.position);
        target.SendMessage("ReceiveDamage", new TPSA_Damage { Damage = CurrentSelectedWeapon.Damage, ray = ray }, SendMessageOptions.DontRequireReceiver);
    }
}
