using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Does Unity's part: builds the demo scene in code, runs its frames with the input held and
/// tells what happened. The README says where things stand.
/// </summary>
public class DemoScene
{
    /// <summary>
    /// Layer index of the two ground boxes; the player gets it as a bit mask, 1 &lt;&lt; 8 = 256.
    /// </summary>
    public const int WalkableLayer = 8;
    //Root motion of the walk clips, metres a second at full speed
    public const float WalkSpeed = 3;

    /// <summary>
    /// Filled by Build; Run and Status read them and fail on a scene that was not built by it.
    /// </summary>
    public TPSA_PlayerController Player;
    public TPSA_PlayerController Enemy;
    public TPSA_WeaponController PWController;
    public TPSA_PlayerCamera PCamera;
    public Animator PAnimator;
    public GameObject DamageEffect;
    public GameObject Scope;
    public GameObject[] Cars;

    /// <summary>
    /// Names of public bool fields of TPSA_PlayerController that Status reads by reflection; a name
    /// that is not such a field makes Status throw.
    /// </summary>
    static readonly string[] Flags = { "IsGrounded", "IsAimed", "IsCrouched", "IsShooting", "IsAttacking", "IsInCover",
        "IsHoldingGrenade", "IsHealing", "CanPickup", "IsDead" };

    /// <summary>
    /// The parent is set before localPosition, so the position is relative to the parent, or in
    /// world space when there is none.
    /// </summary>
    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = position;
        return gameObject;
    }

    /// <summary>
    /// Has no parent, so center is a world position; trigger boxes serve as pick-ups.
    /// </summary>
    static GameObject Box(string name, Vector3 center, Vector3 size, bool trigger = false)
    {
        GameObject gameObject = Make(name, center);
        gameObject.transform.localScale = size;
        gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
        return gameObject;
    }

    static GameObject Hidden(GameObject gameObject)
    {
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// Made hidden under the hand; BulletsLeft and ClipSize both take bullets, so every clip starts
    /// full and box is the spare ammunition. With grip, a child 0.3 m ahead becomes the left hand's
    /// IK target.
    /// </summary>
    static TPSA_Weapon Weapon(Transform hand, string name, int id, TPSA_BulletType.Type bulletType, int bullets, int box, float timeout, float damage, bool grip)
    {
        GameObject gameObject = Hidden(Make(name, Vector3.zero, hand));
        TPSA_Weapon weapon = gameObject.AddComponent<TPSA_Weapon>();
        weapon.Id = id;
        //The pistol (4) lies in the scene, to be picked up
        weapon.Owned = id < 4;
        weapon.BulletType = bulletType;
        weapon.BulletsLeft = weapon.ClipSize = bullets;
        weapon.BulletBoxCount = box;
        weapon.ShootTimeout = timeout;
        weapon.Damage = damage;
        weapon.LeftHandIK = grip ? Make("Grip", new Vector3(0, 0, 0.3f), gameObject.transform).transform : null;
        return weapon;
    }

    /// <summary>
    /// The capsule is centred 1 m above the object's origin, which stands at the feet.
    /// </summary>
    static TPSA_PlayerController Character(string name, Vector3 position, GameObject ragDoll)
    {
        GameObject gameObject = Make(name, position);
        CapsuleCollider capsule = gameObject.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 1, 0);
        capsule.radius = 0.3f;
        gameObject.AddComponent<Animator>();
        TPSA_PlayerController character = gameObject.AddComponent<TPSA_PlayerController>();
        character.PCollider = capsule;
        character.RagDoll = ragDoll;
        return character;
    }

    static TPSA_PickObject PickUp(string name, Vector3 position, TPSA_Object.Type type, TPSA_PickPosition.Position pickPosition)
    {
        TPSA_PickObject pickUp = Box(name, position, Vector3.one, true).AddComponent<TPSA_PickObject>();
        pickUp.type = type;
        pickUp.PickPosition = pickPosition;
        return pickUp;
    }

    public static DemoScene Build()
    {
        // Invariant culture, so float.Parse and ToString("F2") use a dot whatever the machine's
        // settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Clears the running scene first, so the objects created below are all that runs, and a
        // second Build drops the first scene.
        Engine.Reset();
        DemoScene scene = new DemoScene();

        //Ground, and past its ledge at z = -5 lower ground 5 m down
        Box("Ground", new Vector3(0, -5, 35), new Vector3(40, 10, 80)).layer = WalkableLayer;
        // Centre -10 and height 10 put its top at -5, spanning z from -35 to -5, where the main
        // ground ends.
        Box("LowerGround", new Vector3(0, -10, -20), new Vector3(40, 10, 30)).layer = WalkableLayer;
        // Not on the walkable layer.
        Box("CoverWall", new Vector3(-4, 1.25f, 0), new Vector3(0.5f, 2.5f, 3));
        TPSA_Jump.Type[] jumpTypes = { TPSA_Jump.Type.JumpOver, TPSA_Jump.Type.StepUp, TPSA_Jump.Type.JumpWall };
        float[] heights = { 1, 0.6f, 2.5f };
        // Three obstacles at x = 4 and z = 0, 4, 8; each centre is half its height, so it stands
        // on y = 0, e.g. JumpWall at 2.5 m has its centre at 1.25.
        for (int i = 0; i < 3; i++)
        {
            Box(jumpTypes[i].ToString(), new Vector3(4, heights[i] / 2, i * 4), new Vector3(1, heights[i], 2))
                .AddComponent<TPSA_JumpObject>().JumpType = jumpTypes[i];
        }
        // Id 4 is the pistol below, the only weapon that starts unowned.
        PickUp("PistolPickUp", new Vector3(0, 0.5f, 5), TPSA_Object.Type.Weapon, TPSA_PickPosition.Position.Down).WeaponId = 4;
        // PickBulletBox adds its 30 to every weapon whose type is Bullet, here the rifle and the
        // pistol.
        TPSA_PickObject bulletBox = PickUp("BulletBox", new Vector3(0, 0.5f, -3), TPSA_Object.Type.BulletBox, TPSA_PickPosition.Position.Middle);
        bulletBox.Quantity = 30;
        bulletBox.BulletType = TPSA_BulletType.Type.Bullet;

        //Prefabs, kept out of the running scene
        GameObject ragDoll = Make("RagDoll", Vector3.zero);
        foreach (string bone in new[] { "Hips", "Spine", "Head", "LeftHand", "RightHand" })
        {
            Make(bone, Vector3.zero, ragDoll.transform);
        }
        // Taken out of the running scene with its bones, so it gets no frames and Status does not
        // count it, yet Instantiate can still clone it in as "RagDoll(Clone)".
        Engine.Unload(ragDoll);
        GameObject grenade = Box("Grenade", Vector3.zero, Vector3.one * 0.2f);
        grenade.AddComponent<Rigidbody>();
        // Kept the same way; shooting clones it in as "Grenade(Clone)", which Status counts.
        Engine.Unload(grenade);

        //The enemy only receives damage
        scene.Enemy = Character("Enemy", new Vector3(0, 0, 12), ragDoll);
        // Disabled, so the engine sends it no frame messages; ReceiveDamage still reaches it
        // through SendMessage, which calls disabled behaviours too.
        scene.Enemy.enabled = false;

        //The player and its bones
        TPSA_PlayerController player = scene.Player = Character("Player", Vector3.zero, ragDoll);
        GameObject body = player.gameObject;
        scene.PAnimator = body.GetComponent<Animator>();
        body.AddComponent<Rigidbody>().useGravity = false;
        player.PredictionLine = body.AddComponent<LineRenderer>();
        TPSA_AimController aim = body.AddComponent<TPSA_AimController>();
        TPSA_IKArmSolver ik = player.IKArmSolver = body.AddComponent<TPSA_IKArmSolver>();
        // One weapon controller shared by the scene, the player and the IK solver.
        TPSA_WeaponController weapons = scene.PWController = player.PWController = ik.PWController = body.AddComponent<TPSA_WeaponController>();
        // Bit mask from the layer index: 1 << 8 = 256.
        player.WalkableLayer = 1 << WalkableLayer;
        Transform hips = Make("Hips", new Vector3(0, 1, 0), body.transform).transform;
        Transform spine = aim.Spine = Make("Spine", new Vector3(0, 0.3f, 0), hips).transform;
        Make("Head", new Vector3(0, 0.5f, 0), spine);
        ik.LeftHand = Make("LeftHand", new Vector3(-0.3f, 0.1f, 0.3f), spine).transform;
        Transform hand = Make("RightHand", new Vector3(0.25f, 0.1f, 0.4f), spine).transform;
        // Array order matters: indexes 0 to 3 hold ids 1 to 4, and selection steps through the
        // indexes.
        weapons.Weapons = new[]
        {
            Weapon(hand, "Rifle", 1, TPSA_BulletType.Type.Bullet, 10, 20, 0.1f, 20, true),
            Weapon(hand, "Knife", 2, TPSA_BulletType.Type.NA, 0, 0, 0.5f, 25, false),
            Weapon(hand, "Grenades", 3, TPSA_BulletType.Type.Grenade, 3, 0, 1, 0, false),
            Weapon(hand, "Pistol", 4, TPSA_BulletType.Type.Bullet, 12, 12, 0.3f, 10, true)
        };
        // Only the rifle shows the scope.
        weapons.Weapons[0].UseScope = true;
        weapons.Scope = scene.Scope = Hidden(Make("Scope", Vector3.zero));
        weapons.GrenadePrefab = grenade;

        //The camera and what it aims at
        GameObject camera = Make("Camera", new Vector3(0, 1.6f, -3));
        TPSA_PlayerCamera playerCamera = scene.PCamera = player.PCamera = camera.AddComponent<TPSA_PlayerCamera>();
        playerCamera.LookAt = Make("LookAt", new Vector3(0, 1.6f, 0), body.transform).transform;
        // A child of the camera 30 m ahead, so it turns with the camera; shots are aimed at it and
        // the spine looks at it.
        playerCamera.AimTarget = aim.AimTarget = Make("AimTarget", new Vector3(0, 0, 30), camera.transform).transform;

        player.healthDamageEffect = scene.DamageEffect = Hidden(Make("DamageEffect", Vector3.zero));

        //Three cars waiting to be spawned
        scene.Cars = Enumerable.Range(1, 3).Select(i => Hidden(Make("Car" + i, new Vector3(10, 0, 10 * i)))).ToArray();
        Make("CarSpawner", new Vector3(10, 0, 0)).AddComponent<carSpawner>().carsToSpawn = scene.Cars;
        return scene;
    }

    /// <summary>
    /// Runs one line of input: [N] token... (see README) and tells what happened.
    /// </summary>
    public string Run(string line)
    {
        // One frame unless the line has a number; a later number overrides an earlier one.
        int frames = 1;
        List<string> held = new List<string>();
        Dictionary<string, float> axes = new Dictionary<string, float>();
        List<string[]> actions = new List<string[]>();
        // For example "25 W MouseX=2 hit:10" holds W with Mouse X at 2 for 25 frames, then applies
        // a 10-point hit. A token that parses as an integer is the frame count; name=value sets an
        // axis; play:State or play:State:layer plays at once, before any frame; damage, hit and
        // melee wait until the frames end; any other token is a held key or button.
        foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splits on both signs, so "MouseX=2" gives ["MouseX", "2"] and "play:Idle:1" gives
            // three parts; "MouseX" becomes the axis "Mouse X" because tokens cannot hold spaces.
            string[] part = token.Split(':', '=');
            if (int.TryParse(token, out int count)) { frames = count; }
            else if (token.Contains('=')) { axes[part[0] == "MouseX" ? "Mouse X" : part[0]] = float.Parse(part[1]); }
            //The animator controller's part
            else if (part[0] == "play") { PAnimator.Play(part[1], part.Length > 2 ? int.Parse(part[2]) : 0, 0); }
            else if (part[0] == "damage" || part[0] == "hit" || part[0] == "melee") { actions.Add(part); }
            else { held.Add(token); }
        }

        // Replaces everything held before, so keys missing from this line are released; what is
        // given stays held through all the frames, and GetKeyDown sees it only on the first.
        Input.Set(held, axes);
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
            //The walk clips' root motion
            Transform body = Player.transform;
            // Root motion: each frame adds (forward × VerticalSpeed + right × HorizontalSpeed) × 3
            // m/s × 0.02 s, so VerticalSpeed 1 moves 0.06 m a frame and 3 m in 50 frames.
            if (!Player.IsDead)
            {
                body.position += (body.forward * PAnimator.GetFloat("VerticalSpeed") +
                    body.right * PAnimator.GetFloat("HorizontalSpeed")) * WalkSpeed * Time.deltaTime;
            }
        }

        //What other objects do to the player: a police car, the enemy's shot, the blade's touch
        foreach (string[] action in actions)
        {
            // The enemy's position is read for each action, as the source of the hit ray and the
            // melee point.
            Vector3 enemy = Enemy.transform.position;
            // damage:N passes an integer; hit:N sends a ray from the enemy to the player; melee
            // gives a hit point 1 m above the enemy.
            if (action[0] == "damage") { Player.Damage(int.Parse(action[1])); }
            else if (action[0] == "hit") { Player.ReceiveDamage(new TPSA_Damage { Damage = float.Parse(action[1]), ray = new Ray(enemy, Player.transform.position - enemy) }); }
            else { Player.HitEnemyWithMelee(Enemy.gameObject, new RaycastHit { point = enemy + Vector3.up }); }
        }
        // Reported right after the actions, so their effect shows with no further frame.
        return Status();
    }

    /// <summary>
    /// Time grows 0.02 a frame, so after 50 frames it reads t=1.00.
    /// </summary>
    public string Status()
    {
        TPSA_Weapon weapon = PWController.CurrentSelectedWeapon;
        LineRenderer line = Player.PredictionLine;
        // True bools appear by name, false ones not at all; floats under 0.005 in size are left
        // out and others get two decimals (VerticalSpeed 0.5 gives VerticalSpeed=0.50); integers
        // appear only when non-zero. The stub's parameters come sorted by name.
        string parameters = string.Join(" ", PAnimator.Parameters.Select(p =>
            p.Value is bool set ? (set ? p.Key : null) : p.Value is float f ? (Math.Abs(f) < 0.005f ? null : p.Key + "=" + f.ToString("F2")) : ((int)p.Value == 0 ? null : p.Key + "=" + p.Value))
            .Where(p => p != null));
        // The line part shows the prediction line's point count and its last point, only while the
        // renderer is enabled.
        return "t=" + Time.time.ToString("F2") + " health=" + Player.Health + " bandages=" + Player.Bandages +
            " weapon=" + Player.WeaponId + (weapon == null ? "" : " bullets=" + weapon.BulletsLeft + "/" + weapon.BulletBoxCount) +
            " pos=" + Player.transform.position + " facing=" + Player.transform.eulerAngles.y.ToString("F0") +
            " flags=[" + string.Join(" ", Flags.Where(f => (bool)typeof(TPSA_PlayerController).GetField(f).GetValue(Player))) + "]" +
            " anim=[" + parameters + "] states=" + string.Join("/", PAnimator.States) +
            (line.enabled ? " line=" + line.positionCount + " points to " + line.GetPosition(line.positionCount - 1) : "") +
            (Scope.activeSelf ? " scope" : "") + (DamageEffect.activeSelf ? " damage-effect" : "") + (PCamera.CanControll ? "" : " camera-stopped") +
            " enemy=" + Enemy.Health + " cars=" + Cars.Count(c => c.activeSelf) +
            " grenades=" + Engine.Objects.Count(o => o.name == "Grenade(Clone)") + " ragdolls=" + Engine.Objects.Count(o => o.name == "RagDoll(Clone)") +
            " level=" + (Application.loadedLevelName ?? "-") + (Player.gameObject.activeSelf ? "" : " player-hidden");
    }
}
