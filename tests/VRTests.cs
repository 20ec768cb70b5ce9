using System;
using System.IO;
using System.Linq;
using BBUnity;
using Example;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Valve.VR;
using Xunit;

namespace Tests
{
    // The VR game (jobs 15-23) through the host's three scenes, with the device played through
    // SteamVRStandIn. PlayerSettings.json is read and written relative to the current directory,
    // so each test runs in a scratch directory holding its own, direct movement on.
    public class VRTests : IDisposable
    {
        const string SettingsDir = "Assets/StreamingAssets/JSONFiles";
        const string Settings = SettingsDir + "/PlayerSettings.json";
        readonly string oldDirectory = Environment.CurrentDirectory;
        readonly string scratch = Path.Combine(Path.GetTempPath(), "vr-" + Guid.NewGuid().ToString("N"));

        public VRTests()
        {
            Directory.CreateDirectory(Path.Combine(scratch, SettingsDir));
            Environment.CurrentDirectory = scratch;
            Write(true);

            StandIn.Reset();
            StandIn.LogToConsole = false;
            SteamVRStandIn.Reset();
            BossFight.playerFight = false;
            Score.playerScore = 0;
            MovementButton.build = false;
            Sword.swordVel = Vector3.zero;
            AreaSpawner3D.idleSceneSpawners.Clear();
            AreaSpawner3D.activeSceneSpawners.Clear();
            AreaSpawner3D.finishedSceneSpawners.Clear();
            LightLevelChecker.lightCheckers.Clear();
            VRScenes.Register();
        }

        public void Dispose()
        {
            StandIn.Reset();
            SteamVRStandIn.Reset();
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(scratch, true);
        }

        static GameObject Find(string name) => StandIn.Find(name);

        static T Find<T>(string name) => Find(name).GetComponent<T>();

        static void Game()
        {
            StandIn.LoadScene(1);
            StandIn.Frames(3);
        }

        // Presses (and holds) or releases an action on a hand, then lets frames run.
        static void Set(string action, SteamVR_Input_Sources hand, bool held, int frames = 3)
        {
            SteamVRStandIn.SetState(action, hand, held);
            StandIn.Frames(frames);
        }

        static void Click(string action, SteamVR_Input_Sources hand)
        {
            Set(action, hand, true);
            Set(action, hand, false);
        }

        // Puts a hand (local to the play area) where an object is, and lets the physics see it.
        static void Touch(string hand, string target)
        {
            Find(hand).transform.position = Find(target).transform.position;
            StandIn.Frames(3);
        }

        static void Write(bool direct) =>
            File.WriteAllText(Settings, "{\"directMovment\":" + (direct ? "true" : "false") + ",\"teleportingMovement\":" + (direct ? "false" : "true") + "}");

        // Issue 7: of two touched moveables the nearer is taken into the socket, unavailable while
        // held; letting go drops it (unparented, gravity on) and frees it.
        [Fact]
        public void HandTakesTheNearestMoveableAndLetsItGo()
        {
            Game();
            Moveable key = Find<Moveable>("Key");
            Moveable other = UnityEngine.Object.Instantiate(key, key.transform.position + new Vector3(0.12f, 0f, 0f), Quaternion.identity);
            Find("RightHand").transform.position = key.transform.position + new Vector3(0.02f, 0f, 0f);
            StandIn.Frames(3);
            Set("Grab", SteamVR_Input_Sources.RightHand, true);
            HandSocket socket = Find<HandSocket>("RightHand");
            Assert.Same(key, socket.GetStoredObject());
            Assert.Same(socket.transform, key.transform.parent);
            Assert.False(key.GetAvailability());
            Assert.True(other.GetAvailability());
            Set("Grab", SteamVR_Input_Sources.RightHand, false);
            Assert.Null(socket.GetStoredObject());
            Assert.Null(key.transform.parent);
            Assert.True(key.GetComponent<Rigidbody>().useGravity);
            Assert.True(key.GetAvailability());
        }

        // Job 15: items start shrunk in their belt slots; the belt follows the head's height and
        // yaw only; the shelf puts a new spell into an empty hand, and only into an empty one.
        [Fact]
        public void BeltHoldsTheStartingItemsFollowsTheHeadAndTheShelfFillsAnEmptyHand()
        {
            Game();
            Moveable spell = Find<Moveable>("FireBall Spell");
            GameObject slot = spell.transform.parent.gameObject;
            Assert.Same(spell, slot.GetComponent<HandSocket>().GetStoredObject());
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), spell.transform.localScale);
            Assert.Equal(Vector3.one, slot.GetComponent<Slot>().oldScale);

            SteamVRStandIn.SetHeadPose(new Vector3(0.2f, 1.8f, 0f), new Vector3(30f, 90f, 10f));
            StandIn.Frame();
            Transform belt = Find("Belt").transform;
            Assert.Equal(0.9f, belt.localPosition.y, 3);
            Assert.Equal(0.2f, belt.localPosition.x, 3);
            Assert.Equal(0f, belt.localEulerAngles.x, 3);
            Assert.Equal(90f, belt.localEulerAngles.y, 3);

            Touch("LeftHand", "Spell Shelf");
            Click("Grab", SteamVR_Input_Sources.LeftHand);
            HandSocket socket = Find<HandSocket>("LeftHand");
            Moveable made = socket.GetStoredObject();
            Assert.Equal("FireBall Spell(Clone)", made.name);
            Click("Grab", SteamVR_Input_Sources.LeftHand);
            Assert.Single(StandIn.FindAll("FireBall Spell(Clone)"));
        }

        // Issue 7 and job 17: a spell taken from the belt fires a FireBall forward on use; each hit
        // takes one health off the enemy and its slider; the hit at 0 adds the kill score and
        // destroys it; letting go puts the spell back in its slot.
        [Fact]
        public void SpellFromTheBeltShootsTheEnemyDown()
        {
            Game();
            Touch("RightHand", "FireBall Spell");
            Set("Grab", SteamVR_Input_Sources.RightHand, true);
            FireBallObject spell = Find<FireBallObject>("FireBall Spell");
            Assert.Same(spell, Find<HandSocket>("RightHand").GetStoredObject());
            Assert.Equal(Vector3.one, spell.transform.localScale);

            BadGuyCol enemy = StandIn.FindAll("Skeleton").Select(s => s.GetComponent<BadGuyCol>()).First(e => e.transform.position.x > 0);
            Find("RightHand").transform.position = enemy.transform.position + new Vector3(0f, 0f, -3f);
            for (int shot = 1; shot <= 3; shot++)
            {
                Click("Use", SteamVR_Input_Sources.RightHand);
                StandIn.Frames(30);
                Assert.Equal(3 - shot, enemy.health);
                Assert.Equal(3 - shot, enemy.slider.value);
            }
            Click("Use", SteamVR_Input_Sources.RightHand);
            StandIn.Frames(30);
            Assert.False(enemy);
            Assert.Equal(10, Score.playerScore);

            Set("Grab", SteamVR_Input_Sources.RightHand, false);
            Assert.Same(spell, spell.beltSocket.GetStoredObject());
        }

        // Job 16: the book opens and closes on use; the held sword publishes its hand's velocity;
        // the tester's FireBalls fly forward and are gone after their two seconds.
        [Fact]
        public void BookSwordAndTesterFireBalls()
        {
            Game();
            Touch("LeftHand", "Book");
            Set("Grab", SteamVR_Input_Sources.LeftHand, true);
            Animation book = Find<BookInteraction>("Book").bookAnimation;
            Click("Use", SteamVR_Input_Sources.LeftHand);
            Assert.True(book.IsPlaying("SpellBookOpen"));
            Click("Use", SteamVR_Input_Sources.LeftHand);
            Assert.True(book.IsPlaying("SpellBookClose"));

            Touch("RightHand", "Sword");
            Set("Grab", SteamVR_Input_Sources.RightHand, true);
            SteamVRStandIn.SetVelocity(SteamVR_Input_Sources.RightHand, new Vector3(0f, -2f, 0.5f));
            StandIn.Frame();
            Assert.Equal(new Vector3(0f, -2f, 0.5f), Sword.swordVel);

            FireBallObjectTesting tester = Find<FireBallObjectTesting>("FireBall Tester");
            tester.go = true;
            StandIn.Frame();
            tester.go = false;
            GameObject ball = Find("FireBall");
            Assert.Equal(0.17f, ball.transform.position.y, 2);
            float z = ball.transform.position.z;
            StandIn.Frames(60);
            Assert.True(ball.transform.position.z > z + 5f);
            StandIn.Frames(70);
            Assert.False(ball);
        }

        // Job 17: a slow swing leaves the enemy, a fast one hurts it; an attacking enemy's weapon
        // hurts the player once per touch and the text shows it; at 0 the hands let go of what they
        // hold and the death scene loads.
        [Fact]
        public void SwordHitsWhenFastAndEnemiesKillThePlayer()
        {
            Game();
            Touch("RightHand", "Sword");
            Set("Grab", SteamVR_Input_Sources.RightHand, true);
            BadGuyCol enemy = StandIn.FindAll("Skeleton")[0].GetComponent<BadGuyCol>();
            Transform hand = Find("RightHand").transform;
            Vector3 swing = enemy.transform.position + new Vector3(-0.3f, 0.5f, -0.8f);
            SteamVRStandIn.SetVelocity(SteamVR_Input_Sources.RightHand, new Vector3(0.5f, 0f, 0f));
            hand.position = swing;
            StandIn.Frames(3);
            Assert.Equal(3, enemy.health);
            hand.position = swing - new Vector3(0f, 0f, 3f);
            StandIn.Frames(3);
            SteamVRStandIn.SetVelocity(SteamVR_Input_Sources.RightHand, new Vector3(0f, 0f, 3f));
            StandIn.Frame();
            hand.position = swing;
            StandIn.Frames(3);
            Assert.Equal(2, enemy.health);
            Assert.Equal(2, enemy.slider.value);
            Set("Grab", SteamVR_Input_Sources.RightHand, false);
            Touch("LeftHand", "Book");
            Set("Grab", SteamVR_Input_Sources.LeftHand, true);

            VRController player = Find<VRController>("Player");
            Transform body = player.transform;
            for (int touch = 1; touch <= 10; touch++)
            {
                body.position = enemy.transform.position + new Vector3(0f, -1f, -1.2f);
                StandIn.Frames(3);
                if (touch < 10)
                {
                    Assert.Equal(10 - touch, player.playerHealth);
                    Assert.Equal("Health: " + (10 - touch), Find<TextMesh>("Health").text);
                }
                body.position = Vector3.zero;
                StandIn.Frames(3);
            }
            Assert.NotNull(Find("Restart Button"));
            Assert.Null(Find("Belt"));
        }

        // Job 18: the stick moves the play area the way the head looks, turned by the stick's
        // angle; snap turns go 90 degrees about the head, right turns clockwise seen from above.
        [Fact]
        public void StickMovesAlongTheHeadAndSnapTurnsTurn()
        {
            Game();
            Transform player = Find("Player").transform;
            SteamVRStandIn.SetAxis("Move", 0f, 1f);
            StandIn.Frames(20);
            SteamVRStandIn.SetAxis("Move", 0f, 0f);
            StandIn.Frame();
            Assert.True(player.position.z > 0.2f);
            Assert.Equal(0f, player.position.x, 3);

            SteamVRStandIn.SetAxis("Move", 1f, 0f);
            StandIn.Frames(20);
            SteamVRStandIn.SetAxis("Move", 0f, 0f);
            StandIn.Frame();
            Assert.True(player.position.x > 0.2f);

            Click("TurnRight", SteamVR_Input_Sources.RightHand);
            Assert.Equal(90f, player.eulerAngles.y, 2);
            Click("TurnLeft", SteamVR_Input_Sources.RightHand);
            Assert.Equal(0f, player.eulerAngles.y % 360f, 2);
            Click("TurnLeft", SteamVR_Input_Sources.LeftHand);
            Assert.Equal(0f, player.eulerAngles.y % 360f, 2);
        }

        // Issue 7 and job 18: the saved setting picks direct movement (teleporter off) or teleport
        // (teleporter on, VRController off); a teleport press moves the play area to where the
        // left hand points.
        [Fact]
        public void SavedSettingSwitchesBetweenDirectAndTeleport()
        {
            Game();
            Teleporter teleporter = Find<Teleporter>("LeftHand");
            VRController controller = Find<VRController>("Player");
            Assert.False(teleporter.enabled);
            Assert.True(controller.enabled);

            Write(false);
            StandIn.Frames(2);
            Assert.True(teleporter.enabled);
            Assert.False(controller.enabled);

            Transform hand = Find("LeftHand").transform;
            hand.position = new Vector3(0f, 1f, 0f);
            hand.rotation = Quaternion.Euler(45f, 0f, 0f);
            Click("Teleport", SteamVR_Input_Sources.LeftHand);
            Transform player = Find("Player").transform;
            Assert.Equal(1f, player.position.z, 2);
            Assert.Equal(0f, player.position.x, 2);
        }

        // Job 19: in the hub the movement button flips the saved setting and shows it, and Start
        // loads the game; in death, Restart loads the hub and Quit quits.
        [Fact]
        public void MenusFlipTheSettingAndLoadTheScenes()
        {
            StandIn.LoadScene(0);
            StandIn.Frames(3);
            Touch("RightHand", "Movement Button");
            Click("Grab", SteamVR_Input_Sources.RightHand);
            Assert.Contains("\"teleportingMovement\":true", File.ReadAllText(Settings));
            Assert.Equal("Teleporting", Find<Text>("Movement Text").text);
            Click("Grab", SteamVR_Input_Sources.RightHand);
            Assert.Contains("\"directMovment\":true", File.ReadAllText(Settings));

            Touch("LeftHand", "Generate Button");
            Click("Grab", SteamVR_Input_Sources.LeftHand);
            Assert.NotNull(Find("Belt"));

            StandIn.LoadScene(2);
            StandIn.Frames(3);
            Touch("RightHand", "Quit Button");
            Click("Grab", SteamVR_Input_Sources.RightHand);
            Assert.True(StandIn.HasQuit);
            Find("RightHand").transform.position = Vector3.zero;
            StandIn.Frames(3);
            Touch("RightHand", "Restart Button");
            Click("Grab", SteamVR_Input_Sources.RightHand);
            Assert.NotNull(Find("Movement Button"));
        }

        // Job 20: while the pointer is held the line runs to the first hit (an interactable, by
        // layer for Laser and by tag for LaserScript, turns it to the Interact material) or full
        // length; released, it is off.
        [Fact]
        public void LaserDrawsToTheFirstHitOrFullLength()
        {
            Game();
            Laser laser = Find<Laser>("RightHand");
            LineRenderer line = laser.laserLineRenderer;
            Transform hand = laser.transform;
            hand.position = new Vector3(1f, 1f, -2f);
            Set("Pointer", SteamVR_Input_Sources.RightHand, true);
            Assert.True(line.enabled);
            Assert.Equal(0.9f, line.GetPosition(1).z, 4);
            Assert.Same(laser.Interact, line.material);
            Assert.True(laser.hitInteractable);

            hand.position = new Vector3(20f, 1f, 0f);
            StandIn.Frames(2);
            Assert.Equal(5f, line.GetPosition(1).z, 4);
            Assert.False(laser.hitInteractable);
            Set("Pointer", SteamVR_Input_Sources.RightHand, false);
            Assert.False(line.enabled);
            Assert.False(laser.hitInteractable);

            LaserScript script = Find<LaserScript>("LeftHand");
            script.transform.position = new Vector3(0f, 0.8f, -0.45f);
            Set("Pointer", SteamVR_Input_Sources.LeftHand, true);
            Assert.Equal(-0.35f, script.laserLineRenderer.GetPosition(1).z, 3);
            Assert.Same(script.Interact, script.laserLineRenderer.material);
        }

        // Job 21: the key carried into the chest's lock opens it and spawns one loot item at the
        // loot point; the key is used up.
        [Fact]
        public void KeyOpensTheChestAndSpawnsOneLootItem()
        {
            Game();
            Touch("RightHand", "Key");
            Set("Grab", SteamVR_Input_Sources.RightHand, true);
            Touch("RightHand", "Lock");
            Assert.True(Find<Animation>("Chest").IsPlaying("ChestOpen"));
            GameObject[] loot = StandIn.FindAll("Potion(Clone)").Concat(StandIn.FindAll("Gold(Clone)")).ToArray();
            Assert.Single(loot);
            Assert.Equal(Find("Loot Point").transform.position, loot[0].transform.position);
            Assert.Null(Find("Key"));
        }

        // Job 22: the spawners place agents with their wander area and player set; walking into the
        // boss trigger wakes the boss's agent and behaviour.
        [Fact]
        public void SpawnersSetAgentsAndTheBossWakesInItsTrigger()
        {
            Game();
            StandIn.Frames(10);
            GameObject area = Find("Wander Area");
            InternalBehaviorExecutor[] agents = StandIn.FindAll("Agent(Clone)").Select(a => a.GetComponent<InternalBehaviorExecutor>()).ToArray();
            Assert.Equal(1 + 6, agents.Length);
            Assert.All(agents, a => Assert.Same(area, a.GetBehaviorParam("wanderArea")));
            Assert.Same(Find("Player"), agents[0].GetBehaviorParam("player"));
            Assert.All(agents.Skip(1), a => Assert.NotNull(((GameObject)a.GetBehaviorParam("player")).GetComponent<BehaviorExecutor>()));

            BossFight boss = Find<BossFight>("Boss");
            Assert.False(boss.navMesh.enabled);
            Assert.False(boss.behavior.enabled);
            Find("Player").transform.position = Find("Boss Trigger").transform.position - new Vector3(0f, 1f, 0f);
            StandIn.Frames(3);
            Assert.True(boss.navMesh.enabled);
            Assert.True(boss.behavior.enabled);
        }

        // Job 23: O begins the spawners: the AABB one fills its box in one pass, the physics one
        // (here at the scene's root, with no script error) over fixed steps, each prop trying its
        // positions until one is free; props stand inside the box and apart (within the AABB
        // slide's 0.01 step) and cover over 40% of its floor, the same for the same seed. O after
        // a run ended starts one that keeps trying.
        [Fact]
        public void AreaSpawnersScatterPropsApartBySeed()
        {
            Game();
            int errors = 0;
            Application.logMessageReceived += (text, trace, type) => errors += type == LogType.Exception ? 1 : 0;
            Find("Physics Area Spawner").transform.parent = null;
            StandIn.Tap(KeyCode.O);
            StandIn.Frames(200);
            Assert.Equal(0, errors);
            Assert.Empty(AreaSpawner3D.activeSceneSpawners);
            foreach (string name in new[] { "Area Spawner", "Physics Area Spawner" })
            {
                Transform spawner = Find(name).transform;
                Vector3 area = spawner.GetComponent<BoxCollider>().size;
                Transform[] props = spawner.Cast<Transform>().ToArray();
                float covered = 0f;
                for (int i = 0; i < props.Length; i++)
                {
                    Vector3 p = props[i].localPosition, half = props[i].GetComponent<BoxCollider>().size * 0.5f;
                    covered += 4f * half.x * half.z;
                    Assert.True(Math.Abs(p.x) + half.x <= area.x / 2 + 0.011f && Math.Abs(p.z) + half.z <= area.z / 2 + 0.011f, name);
                    for (int j = i + 1; j < props.Length; j++)
                    {
                        Vector3 q = props[j].localPosition, other = props[j].GetComponent<BoxCollider>().size * 0.5f;
                        Assert.True(Math.Abs(p.x - q.x) >= half.x + other.x - 0.011f || Math.Abs(p.z - q.z) >= half.z + other.z - 0.011f
                            || Math.Abs(p.y - q.y) >= half.y + other.y - 0.011f, name);
                    }
                }
                Assert.True(covered > 0.4f * area.x * area.z, name + " covers " + covered);
            }
            Vector3[] first = Find("Area Spawner").transform.Cast<Transform>().Select(p => p.localPosition).ToArray();
            Game();
            StandIn.Tap(KeyCode.O);
            StandIn.Frames(2);
            Assert.Equal(first, Find("Area Spawner").transform.Cast<Transform>().Select(p => p.localPosition).ToArray());

            AreaSpawner3D physics = Find<AreaSpawner3D>("Physics Area Spawner");
            StandIn.Frames(200);
            Assert.Empty(AreaSpawner3D.activeSceneSpawners);
            StandIn.Tap(KeyCode.O);
            StandIn.Frames(5);
            Assert.Contains(physics, AreaSpawner3D.activeSceneSpawners);
        }
    }
}
