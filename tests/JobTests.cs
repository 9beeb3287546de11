/*
 * Each test drives a freshly landed demo scene through the same text lines that Program reads from
 * standard input. It then asserts on the state of the player, animator, weapons, enemy and scene.
 * Scenes share static state such as Engine.Objects, Application.loadedLevelName and the seeded
 * Random, so the assembly attribute below runs tests one at a time. This keeps each run repeatable
 * and stops scenes from leaking into one another.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job of the player and the car spawner, run through the example's scene as a person would.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new JobTests for every test, so this initializer gives each test its own
    /// scene.
    /// </summary>
    DemoScene scene = Landed();
    TPSA_PlayerController Player => scene.Player;
    Animator Animator => scene.PAnimator;
    /// <summary>
    /// Single throws unless exactly one weapon has the id, so a wrong id fails loudly.
    /// </summary>
    TPSA_Weapon Weapon(int id) => scene.PWController.Weapons.Single(w => w.Id == id);

    //Lands the first step of falling, as every run starts
    static DemoScene Landed()
    {
        // A new scene on each call, which lets StepOverEachObstacle reset between obstacles by
        // calling this again.
        DemoScene landed = DemoScene.Build();
        landed.Run("2 play:Land");
        landed.Run("play:Idle");
        return landed;
    }

    void Run(params string[] lines)
    {
        // Lines run in order, and the text scene.Run returns is dropped, unlike in Program, which
        // prints it.
        foreach (string line in lines) { scene.Run(line); }
    }

    void Stand(float x, float z, string turn)
    {
        // Places the player directly, without walking, then runs the given line followed by an
        // empty one.
        Player.transform.position = new Vector3(x, 0, z);
        Run(turn, "");
    }

    [Fact]
    public void WalkAndTurn()
    {
        Run("50 Vertical=1 Horizontal=-1");
        Assert.True(Animator.GetFloat("VerticalSpeed") > 0.9f && Animator.GetFloat("HorizontalSpeed") < -0.9f && Player.TurnRate < -0.5f);
        Assert.True(Player.transform.position.z > 2 && Player.transform.position.x < -2);
        // With Sensitivity 1.25, 90 units of Mouse X lower AimX by 112.5, and the camera's factor
        // of -0.8 turns that into the 90 degrees asserted below.
        Run("MouseX=90");
        Assert.Equal(90, Player.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void AimAndCrouch()
    {
        // No weapon is drawn yet, so Fire2 alone does not aim.
        Run("Fire2");
        Assert.False(Player.IsAimed);
        Run("Alpha2", "Fire2", "Fire2 C");
        Assert.True(Player.IsAimed && Player.IsCrouched && Animator.GetBool("Aim") && scene.PCamera.IsAimed && scene.PCamera.IsCrouched && Player.AimController.Active);
        // TPSA_IKArmSolver has copied the left-hand grip of weapon 1 onto the hand.
        Assert.True(Vector3.Distance(Weapon(1).LeftHandIK.position, Player.IKArmSolver.LeftHand.position) < 1e-4f);
        // An empty line drops both aim and crouch, so they last only while their inputs are on the
        // line.
        Run("");
        Assert.False(Player.IsAimed || Player.IsCrouched);
        Stand(-3.4f, 0, "MouseX=-90");
        Run("2 Fire2 Fire1");
        // CantAim is set here, and the clip is still at 10, so Fire1 fired nothing.
        Assert.True(Animator.GetBool("CantAim"));
        Assert.Equal(10, Weapon(1).BulletsLeft);
    }

    [Fact]
    public void Scope()
    {
        Run("Alpha2", "Fire2 Mouse2");
        Assert.True(scene.Scope.activeSelf);
        Run("Fire2", "Fire2 Mouse2");
        Assert.False(scene.Scope.activeSelf);
    }

    [Fact]
    public void ShootHitsTheEnemy()
    {
        Run("Alpha2", "10 Fire2 Fire1");
        // Two bullets are spent, and the enemy drops from 100 to 60.
        Assert.Equal(8, Weapon(1).BulletsLeft);
        Assert.Equal(60, scene.Enemy.Health);
    }

    [Fact]
    public void ReloadFromTheBox()
    {
        Run("Alpha2");
        Weapon(1).BulletsLeft = 0;
        Run("Fire2 Fire1", "");
        // An empty clip refills from the box on the next shot, leaving 10 in the clip and 10 in
        // the box.
        Assert.Equal((10, 10), (Weapon(1).BulletsLeft, Weapon(1).BulletBoxCount));
        Weapon(1).BulletsLeft = 0;
        Weapon(1).BulletBoxCount = 0;
        Run("10 Fire2 Fire1");
        Assert.Equal(0, Weapon(1).BulletsLeft);
        // With the clip and box both empty, no shot lands and the enemy keeps full health.
        Assert.Equal(100, scene.Enemy.Health);
    }

    [Fact]
    public void MeleeHurtsOnlyWhileAttacking()
    {
        Run("Alpha2", "", "Alpha2", "melee");
        // The melee line alone does no harm; only with Fire1, while Attack is set, does the enemy
        // lose 25.
        Assert.Equal(100, scene.Enemy.Health);
        Run("Fire1 melee");
        Assert.True(Animator.GetBool("Attack"));
        Assert.Equal(75, scene.Enemy.Health);
    }

    [Fact]
    public void ThrowGrenade()
    {
        Run("Alpha1", "Fire2");
        LineRenderer line = Player.PredictionLine;
        Assert.True(line.enabled);
        Assert.Equal(scene.PCamera.LookAt.position, line.GetPosition(0));
        // The prediction arc starts at the camera's LookAt point and ends at ground height 0.
        Assert.Equal(0, line.GetPosition(line.positionCount - 1).y, 3);
        Run("5 Fire2 Fire1");
        // The first run with Fire1 throws nothing; the next one throws exactly one grenade.
        Assert.Empty(Grenades());
        Run("Fire2 Fire1");
        Assert.Equal(Player.GetStartingVelocity().z, Grenades().Single().GetComponent<Rigidbody>().velocity.z, 3);
        Assert.Equal(2, Weapon(3).BulletsLeft);
    }

    /// <summary>
    /// Instantiated copies get the "(Clone)" suffix on their names.
    /// </summary>
    static GameObject[] Grenades() => Engine.Objects.Where(o => o.name == "Grenade(Clone)").ToArray();

    [Fact]
    public void SwitchWeapons()
    {
        Run("Alpha2", "", "Alpha2", "");
        Assert.Equal(2, Animator.GetInteger("Weapon"));
        Run("Alpha1", "");
        Assert.Equal(1, Animator.GetInteger("Weapon"));
        // Pressing Alpha1 again moves the Weapon integer from 1 to 3.
        Run("Alpha1", "", "");
        Assert.Equal(3, Animator.GetInteger("Weapon"));
    }

    [Fact]
    public void PickUpWeaponAndBullets()
    {
        Run("E");
        Assert.False(Animator.GetBool("PickDown"));
        Stand(0, 4.5f, "");
        Run("E");
        Assert.True(Animator.GetBool("PickDown"));
        Run("play:PickObject", "25", "play:Idle");
        Assert.Equal(4, Player.WeaponId);
        Stand(0, -3, "");
        Run("E", "play:PickObject", "25", "play:Idle");
        // Both pickups are used up here: the pistol sets WeaponId to 4, and the box raises its
        // bullet count to 42.
        Assert.Equal(42, Weapon(4).BulletBoxCount);
        Assert.DoesNotContain(Engine.Objects, o => o.name == "PistolPickUp" || o.name == "BulletBox");
    }

    [Fact]
    public void StepOverEachObstacle()
    {
        foreach ((string type, float z) in new[] { ("StepUp", 4f), ("JumpWall", 8f), ("JumpOver", 0f) })
        {
            // After the loop, scene is the one from the last case, JumpOver, at z 0.
            scene = Landed();
            Stand(3.2f, z, "MouseX=90");
            Run("E");
            Assert.True(Animator.GetBool(type), type);
        }
        Run("play:Jump", "5");
        Assert.True(Player.transform.position.y > 0.1f);
        // The collider shrinks to 0.15 while jumping, and it is back to 2 after thirty more steps.
        Assert.Equal(0.15f, Player.PCollider.height);
        Run("30");
        Assert.Equal(2, Player.PCollider.height);
        Assert.Equal(90, Player.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void TakeAndLeaveCover()
    {
        Stand(-3.4f, 0, "MouseX=-90");
        Run("X");
        Assert.True(Player.IsInCover && Animator.GetBool("InCover"));
        Run("W");
        // Moving forward keeps the player in cover; moving back leaves it.
        Assert.True(Player.IsInCover);
        Run("S");
        Assert.False(Player.IsInCover);
        Run("play:Cover", "10");
        Stand(-3.4f, 1, "");
        Run("X");
        Assert.Equal(1, Animator.GetInteger("CoverSide"));
        Run("Space Horizontal=1");
        Assert.False(Player.IsInCover || Animator.GetBool("InCover"));
        // Evading from cover to the right clears InCover and sets EvadeSide to 1.
        Assert.Equal(1, Animator.GetInteger("EvadeSide"));
    }

    [Fact]
    public void HealWithBandages()
    {
        Run("G");
        // At full health G does nothing; after 60 damage it heals.
        Assert.False(Player.IsHealing);
        Run("damage:60", "G");
        Assert.True(Player.IsHealing);
        Run("play:Heal:2", "30", "play:Idle:2", "G", "play:Heal:2", "30", "play:Idle:2");
        // Two heal cycles restore full health and use up every bandage, so the next G after damage
        // does nothing.
        Assert.Equal((100f, 0), (Player.Health, Player.Bandages));
        Run("damage:10", "G");
        Assert.False(Player.IsHealing);
    }

    [Fact]
    public void RollToTheSide()
    {
        Run("5 Horizontal=-1", "Space Horizontal=-1");
        Assert.True(Animator.GetBool("Roll"));
        Assert.Equal(-1, Animator.GetInteger("RollSide"));
        Run("play:Roll");
        // Playing the Roll state clears the Roll flag.
        Assert.False(Animator.GetBool("Roll"));
    }

    [Fact]
    public void FallOffTheLedgeAndLand()
    {
        Stand(0, -4.5f, "");
        Run("30 Vertical=-1");
        Assert.True(Animator.GetBool("Fall") && !Player.IsGrounded);
        Run("30");
        // The fall ends on the lower floor at y -5, and Land stays set until its state is played.
        Assert.Equal(-5, Player.transform.position.y, 3);
        Assert.True(Animator.GetBool("Land"));
        Run("play:Land");
        Assert.False(Animator.GetBool("Land") || Animator.GetBool("Fall"));
    }

    [Fact]
    public void HitUntilTheRagdoll()
    {
        Run("hit:30");
        Assert.Equal(70, Player.Health);
        Assert.True(Animator.GetBool("GetHit"));
        Assert.Equal(1, Animator.GetInteger("HitSide"));
        Run("play:Hit", "hit:30");
        // A hit that lands while the Hit state plays is ignored, so Health stays at 70.
        Assert.False(Animator.GetBool("GetHit"));
        Assert.Equal(70, Player.Health);
        Run("play:Idle hit:80");
        // The 80 damage is fatal: a ragdoll spawns with its head where the player's was, and the
        // player is deactivated.
        GameObject ragDoll = Engine.Objects.Single(o => o.name == "RagDoll(Clone)");
        Vector3 head = Player.gameObject.GetComponentsInChildren<Transform>().Single(t => t.name == "Head").position;
        Assert.Equal(head, ragDoll.GetComponentsInChildren<Transform>().Single(t => t.name == "Head").position);
        Assert.False(Player.gameObject.activeSelf);
    }

    [Fact]
    public void DamageUntilJail()
    {
        Run("damage:40");
        Assert.True(scene.DamageEffect.activeSelf);
        Run("15");
        // The damage effect is hidden again after fifteen steps.
        Assert.False(scene.DamageEffect.activeSelf);
        Run("damage:60", "");
        Assert.True(Animator.GetBool("Die") && !scene.PCamera.CanControll);
        Run("140");
        // No level is loaded 140 steps after death; Prison loads within 20 more.
        Assert.Null(Application.loadedLevelName);
        Run("20");
        Assert.Equal("Prison", Application.loadedLevelName);
    }

    [Fact]
    public void CarsComeOutInOrder()
    {
        Run("490");
        // No car is out at step 490, the first one is out by step 510, and all are out by step
        // 1510.
        Assert.DoesNotContain(scene.Cars, c => c.activeSelf);
        Run("20");
        Assert.Equal(new[] { true, false, false }, scene.Cars.Select(c => c.activeSelf));
        Run("1000");
        Assert.All(scene.Cars, c => Assert.True(c.activeSelf));
    }
}
