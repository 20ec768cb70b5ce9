using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Valve.VR;
using static Example.SceneParts;

namespace Example
{
    /// <summary>
    /// The VR game's three scenes, built in code as the game's scenes wire them, with blank
    /// placeholders for art: 0 the hub, 1 the game, 2 death. The device's actions are named:
    /// Grab (grip: press takes, release lets go), Use (trigger: uses what is held), Pointer (the
    /// lasers), Teleport (left hand), TurnLeft, TurnRight (right hand) and Move (the stick).
    /// </summary>
    public static class VRScenes
    {
        // The host's start: registers the three scenes and loads one (0 hub, 1 game, 2 death).
        public static void Start(int index)
        {
            SteamVRStandIn.Reset();
            Register();
            // Only the index is passed; the builders for 0, 1 and 2 were registered just above.
            StandIn.LoadScene(index);
        }

        /// <summary>
        /// Stores the three builder methods by index without building anything; a builder runs only
        /// when its scene is loaded.
        /// </summary>
        public static void Register()
        {
            StandIn.RegisterScene(0, Hub);
            StandIn.RegisterScene(1, Game);
            StandIn.RegisterScene(2, Death);
        }

        // ---------------- scenes ----------------

        public static void Hub()
        {
            Floor();
            // The hub rig keeps movement, so the play area carries the VRController that the
            // movement button receives below.
            GameObject player = Player(out GameObject left, out GameObject right);
            foreach (GameObject hand in new[] { left, right })
            {
                // Each hand gets its own controller, and only Grab's press is bound; releasing the
                // grip does nothing here.
                HubVRController controller = hand.AddComponent<HubVRController>();
                Bind(hand, "Grab", controller.TryInteraction, null);
            }

            // The two menu buttons stand 0.8 ahead of the rig at hand height, one 0.5 to each
            // side.
            GameObject start = Button("Generate Button", new Vector3(-0.5f, 1f, 0.8f));
            Label("Start Text", start, "Start");

            GameObject movement = Button("Movement Button", new Vector3(0.5f, 1f, 0.8f));
            MovementButton button = movement.AddComponent<MovementButton>();
            // The movement label starts empty, and the button gets the left (teleporting) hand and
            // the player's controller.
            button.textObject = Label("Movement Text", movement, "");
            button.teleportHand = left;
            button.playerController = player.GetComponent<VRController>();
        }

        public static void Game()
        {
            Floor();
            // Placed at the world origin; it is made inactive on the next line, so every template
            // built beneath it is inactive in the hierarchy and can only be used by reference.
            GameObject prefabs = Child(null, "Prefabs", Vector3.zero);
            prefabs.SetActive(false);
            // Built first because both spells and the tester keep a reference to it.
            GameObject fireBall = FireBall(prefabs);

            GameObject player = Player(out GameObject left, out GameObject right);
            VRController controller = player.GetComponent<VRController>();
            // The controller keeps the two Hand components; each hand also gets a joint, a socket
            // and its Grab and Use bindings.
            controller.Lefthand = GameHand(left);
            controller.Righthand = GameHand(right);
            // Runs after GameHand, so both hands already carry their Hand components when the
            // lasers are added.
            Lasers(left, right);

            // The belt with its three slots and their starting items.
            GameObject belt = Child(player, "Belt", new Vector3(0f, 0.8f, 0f));
            belt.AddComponent<Belt>();
            // With the belt 0.8 above the play area, the spell slot sits front left, the sword
            // front right and the book 0.25 behind.
            GameObject spellSlot = BeltSlot(belt, new Vector3(-0.25f, 0f, 0.1f));
            GameObject swordSlot = BeltSlot(belt, new Vector3(0.25f, 0f, 0.1f));
            GameObject bookSlot = BeltSlot(belt, new Vector3(0f, 0f, -0.25f));

            // This spell has no parent, so it is live in the scene; its belt socket is the spell
            // slot's socket.
            FireBallObject spell = Spell("FireBall Spell", null, fireBall, spellSlot);
            StartIn(spell.gameObject, spellSlot);
            Moveable sword = Item<Moveable>("Sword", null, new Vector3(0.1f, 0.1f, 0.2f));
            sword.gameObject.AddComponent<Sword>();
            // The blade's trigger box is 1 long and centred 0.6 ahead of the sword's pivot, so it
            // spans from 0.1 to 1.1 forward.
            Box(Child(sword.gameObject, "Blade", new Vector3(0f, 0f, 0.6f)), new Vector3(0.05f, 0.05f, 1f), true);
            StartIn(sword.gameObject, swordSlot);
            BookInteraction book = Item<BookInteraction>("Book", null, new Vector3(0.3f, 0.1f, 0.4f));
            book.bookAnimation = book.gameObject.AddComponent<Animation>();
            StartIn(book.gameObject, bookSlot);

            // A shelf that puts a new spell into an empty hand, and the spell tester.
            Static shelf = Child(null, "Spell Shelf", new Vector3(-1f, 1f, 0.5f)).AddComponent<Static>();
            Box(shelf.gameObject, new Vector3(0.4f, 0.4f, 0.4f), true);
            // The shelf's spawn prefab is a second spell under the inactive root, sharing the same
            // fire ball and spell-slot socket.
            shelf.spawnPrefab = Spell("FireBall Spell", prefabs, fireBall, spellSlot).gameObject;
            FireBallObjectTesting tester = Child(null, "FireBall Tester", new Vector3(-3f, 2f, 0f)).AddComponent<FireBallObjectTesting>();
            tester.fireBall = fireBall;

            // Enemies, health and score.
            Enemy("Skeleton", new Vector3(-1.5f, 1f, 4f), 3, 10);
            // Both skeletons have 3 health and give 10 score, standing 4 ahead at x -1.5 and 1.5.
            Enemy("Skeleton", new Vector3(1.5f, 1f, 4f), 3, 10);
            // Health is given the player's controller; Score is given nothing.
            Child(null, "Health", new Vector3(-0.5f, 2f, 2f)).AddComponent<TextMesh>().gameObject.AddComponent<Health>().Player = controller;
            Child(null, "Score", new Vector3(0.5f, 2f, 2f)).AddComponent<TextMesh>().gameObject.AddComponent<Score>();

            // The key, and the chest it opens: lid, lock, loot point.
            Moveable key = Item<Moveable>("Key", null, new Vector3(0.1f, 0.1f, 0.2f));
            // Tagged "Key"; the Key component on the chest's trigger lock holds the chest's
            // Animation.
            key.tag = "Key";
            key.transform.position = new Vector3(1f, 1f, 1f);
            GameObject chest = Child(null, "Chest", new Vector3(3f, 0.5f, 3f));
            Animation chestAnimation = chest.AddComponent<Animation>();
            LootItems loot = chest.AddComponent<LootItems>();
            // Both loot items are templates under the inactive root, not live objects.
            loot.lootItems = new[] { Item<Moveable>("Potion", prefabs, new Vector3(0.2f, 0.3f, 0.2f)).gameObject, Item<Moveable>("Gold", prefabs, new Vector3(0.2f, 0.1f, 0.2f)).gameObject };
            chest.AddComponent<ChestLoot>().items = loot;
            Child(chest, "Chest Lid", new Vector3(0f, 0.5f, 0f));
            GameObject chestLock = Child(chest, "Lock", new Vector3(0f, 0.3f, -0.5f));
            Box(chestLock, new Vector3(0.3f, 0.3f, 0.3f), true);
            chestLock.AddComponent<Key>().chestAnimator = chestAnimation;
            Child(chest, "Loot Point", new Vector3(0f, 0.6f, 0f));

            // The boss, asleep until the player walks into its trigger, and the agent spawners.
            GameObject boss = Child(null, "Boss", new Vector3(0f, 0f, 20f));
            BossFight fight = boss.AddComponent<BossFight>();
            fight.navMesh = boss.AddComponent<NavMeshAgent>();
            fight.behavior = boss.AddComponent<BehaviorExecutor>();
            // The trigger wall is 6 wide, 3 high and 1 deep at z 15, so the player crosses it
            // before reaching the boss at z 20.
            Box(Child(null, "Boss Trigger", new Vector3(0f, 1f, 15f)), new Vector3(6f, 3f, 1f), true).gameObject.AddComponent<BossFightStart>();

            // One agent template serves both spawners, which also share the 8 by 8 wander area
            // centred at (10, 0, 10).
            GameObject agent = Child(prefabs, "Agent", Vector3.zero);
            agent.AddComponent<NavMeshAgent>();
            agent.AddComponent<BehaviorExecutor>();
            GameObject wanderArea = Child(null, "Wander Area", new Vector3(10f, 0f, 10f));
            Box(wanderArea, new Vector3(8f, 1f, 8f), true);
            Spawner spawner = Child(null, "Spawner", new Vector3(10f, 0f, 6f)).AddComponent<Spawner>();
            spawner.prefab = agent;
            spawner.position = new Vector3(10f, 0f, 8f);
            spawner.wanderArea = wanderArea;
            spawner.player = player;
            MassSpawner mass = Child(null, "Mass Spawner", new Vector3(12f, 0f, 6f)).AddComponent<MassSpawner>();
            mass.prefab = agent;
            // Unlike the single spawner, the mass spawner is given a count of 5 but no player or
            // spawn position.
            mass.Spawns = 5;
            mass.wanderArea = wanderArea;

            // A room with two prop spawners (O begins, P clears): one AABB, one physics.
            GameObject room = Child(null, "Room", new Vector3(-10f, 0f, 10f));
            // Both props are templates on layer 10; the crate's spawn chance is 1 and the barrel's
            // 0.5.
            SpawnableObjectParams[] props = { Prop("Crate", prefabs, new Vector3(1f, 1f, 1f), 1f), Prop("Barrel", prefabs, new Vector3(0.6f, 1f, 0.6f), 0.5f) };
            // Both spawners share the props list and sit 4 to either side of the room's centre;
            // the AABB one uses seed 7 and the physics one seed 11.
            AreaSpawner(room, "Area Spawner", new Vector3(-4f, 1f, 0f), props, true, 7);
            AreaSpawner(room, "Physics Area Spawner", new Vector3(4f, 1f, 0f), props, false, 11);
        }

        public static void Death()
        {
            Floor();
            // Without movement the death rig gets no Teleporter and no VRController.
            Player(out GameObject left, out GameObject right, false);
            foreach (GameObject hand in new[] { left, right })
            {
                DieController controller = hand.AddComponent<DieController>();
                Bind(hand, "Grab", controller.TryInteraction, null);
            }

            // The buttons get no handlers of their own; only the hands' DieController acts, on
            // Grab's press.
            Label("Restart Text", Button("Restart Button", new Vector3(-0.5f, 1f, 0.8f)), "Restart");
            Label("Quit Text", Button("Quit Button", new Vector3(0.5f, 1f, 0.8f)), "Quit");
        }

        // ---------------- the rig ----------------

        // The play area (layer 12, the player's capsule) with the tracked head and two hands; the
        // left hand teleports. With movement, the play area carries the VRController.
        static GameObject Player(out GameObject left, out GameObject right, bool movement = true)
        {
            GameObject player = Child(null, "Player", Vector3.zero);
            player.layer = 12;
            player.AddComponent<CharacterController>();
            // The head sits 1.6 above the play area.
            Child(player, "Head", new Vector3(0f, 1.6f, 0f)).AddComponent<SteamVR_Camera>();
            left = TrackedHand("LeftHand", player, SteamVR_Input_Sources.LeftHand, new Vector3(-0.3f, 1f, 0.3f));
            right = TrackedHand("RightHand", player, SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1f, 0.3f));
            if (movement)
            {
                // Only the left hand teleports.
                left.AddComponent<Teleporter>().m_TeleportAction = SteamVRStandIn.BooleanAction("Teleport");
                VRController controller = player.AddComponent<VRController>();
                controller.m_RotateLeftPress = SteamVRStandIn.BooleanAction("TurnLeft");
                controller.m_RotateRightPress = SteamVRStandIn.BooleanAction("TurnRight");
                controller.m_MoveValue = SteamVRStandIn.Vector2Action("Move");
                // The same left hand is given to the controller as its teleport hand.
                controller.teleportHand = left;
            }
            return player;
        }

        static GameObject TrackedHand(string name, GameObject player, SteamVR_Input_Sources source, Vector3 position)
        {
            GameObject hand = Child(player, name, position);
            hand.tag = "Hand";
            hand.layer = 9;
            // ButtonBinding reads every action on this input source, so each hand responds only to
            // its own controller.
            hand.AddComponent<SteamVR_Behaviour_Pose>().inputSource = source;
            // A kinematic body with a trigger box lets the hand report trigger contacts without
            // being pushed by physics.
            hand.AddComponent<Rigidbody>().isKinematic = true;
            Box(hand, new Vector3(0.2f, 0.2f, 0.2f), true);
            return hand;
        }

        // The game's hand: socket with its joint; the grip takes and lets go, the trigger uses.
        static Hand GameHand(GameObject hand)
        {
            hand.AddComponent<FixedJoint>();
            hand.AddComponent<HandSocket>();
            Hand h = hand.AddComponent<Hand>();
            // Grab binds both edges, taking on press and letting go on release; Use binds
            // TryInteraction on press only.
            Bind(hand, "Grab", h.TryInteraction, h.StopInteraction);
            Bind(hand, "Use", h.TryInteraction, null);
            return h;
        }

        static void Lasers(GameObject left, GameObject right)
        {
            Laser laser = right.AddComponent<Laser>();
            laser.laserLineRenderer = right.AddComponent<LineRenderer>();
            laser.m_PickUpRay = SteamVRStandIn.BooleanAction("Pointer");
            laser.Red = new Material();
            laser.Interact = new Material();
            LaserScript script = left.AddComponent<LaserScript>();
            script.laserLineRenderer = left.AddComponent<LineRenderer>();
            script.m_PickUpRay = SteamVRStandIn.BooleanAction("Pointer");
            // The left laser shares the right laser's two material instances rather than new ones.
            script.Red = laser.Red;
            script.Interact = laser.Interact;
        }

        static GameObject BeltSlot(GameObject belt, Vector3 position)
        {
            GameObject slot = Child(belt, "Slot", position);
            // Slots share layer 8 with items; the kinematic body anchors the slot's joint.
            slot.layer = 8;
            slot.AddComponent<Rigidbody>().isKinematic = true;
            slot.AddComponent<FixedJoint>();
            slot.AddComponent<HandSocket>();
            slot.AddComponent<Slot>();
            return slot;
        }

        static void StartIn(GameObject item, GameObject slot)
        {
            // Reads the slot's joint and socket, so it must run after BeltSlot has added them; a
            // slot without them would leave both fields null.
            StartingItem start = item.AddComponent<StartingItem>();
            start.m_joint = slot.GetComponent<FixedJoint>();
            start.socket = slot.GetComponent<HandSocket>();
        }

        // ---------------- items and props ----------------

        // A carried item: interactable layer, its own body (held by joints, so no gravity), a box.
        static T Item<T>(string name, GameObject parent, Vector3 size) where T : Moveable
        {
            GameObject item = Child(parent, name, Vector3.zero);
            item.layer = 8;
            item.tag = "Interactable";
            item.AddComponent<Rigidbody>().useGravity = false;
            Box(item, size, false);
            T moveable = item.AddComponent<T>();
            // Every item gets the same offset of 0.1 forward and a half-size scale for slots.
            moveable.moveObject = new Vector3(0f, 0f, 0.1f);
            moveable.slotScale = new Vector3(0.5f, 0.5f, 0.5f);
            return moveable;
        }

        static FireBallObject Spell(string name, GameObject parent, GameObject fireBall, GameObject slot)
        {
            FireBallObject spell = Item<FireBallObject>(name, parent, new Vector3(0.2f, 0.2f, 0.2f));
            spell.fireBall = fireBall;
            spell.beltSocket = slot.GetComponent<HandSocket>();
            return spell;
        }

        // The projectile (layer 14): its ball sits ahead of its pivot, so it leaves the hand before
        // it touches anything.
        static GameObject FireBall(GameObject prefabs)
        {
            GameObject fireBall = Child(prefabs, "FireBall Prefab", Vector3.zero);
            fireBall.layer = 14;
            fireBall.AddComponent<Rigidbody>().isKinematic = true;
            GameObject ball = Child(fireBall, "Ball", new Vector3(0f, 0f, 0.6f));
            ball.layer = 14;
            Box(ball, new Vector3(0.3f, 0.3f, 0.3f), true);
            // The projectile's speed is 8.
            fireBall.AddComponent<F>().movmentSpeed = 8;
            fireBall.AddComponent<DoneBulletScript>();
            return fireBall;
        }

        // An enemy: its body (trigger, kinematic body) with health and a slider, and a weapon child
        // tagged "Bad Guy" that hurts the player while the body's Attack clip plays.
        static void Enemy(string name, Vector3 position, int health, int killScore)
        {
            GameObject enemy = Child(null, name, position);
            // The enemy body is a kinematic trigger, so it is never moved by physics.
            enemy.AddComponent<Rigidbody>().isKinematic = true;
            Box(enemy, new Vector3(0.8f, 2f, 0.8f), true);
            enemy.AddComponent<Animation>();
            enemy.AddComponent<AttackLoop>();
            BadGuyCol col = enemy.AddComponent<BadGuyCol>();
            col.health = health;
            col.killScore = killScore;
            // The health bar hangs 1.3 above the enemy's centre.
            col.slider = Child(enemy, "Health Bar", new Vector3(0f, 1.3f, 0f)).AddComponent<Slider>();
            // With no rotation, -0.7 on z points at the origin: for a skeleton at z 4 the weapon
            // sits at z 3.3, toward the player.
            GameObject weapon = Child(enemy, "Weapon", new Vector3(0f, 0f, -0.7f));
            weapon.tag = "Bad Guy";
            Box(weapon, new Vector3(0.3f, 0.3f, 0.6f), true);
        }

        static SpawnableObjectParams Prop(string name, GameObject prefabs, Vector3 size, float chance)
        {
            GameObject prop = Child(prefabs, name, Vector3.zero);
            prop.layer = 10;
            SpawnableObjectParams sop = prop.AddComponent<SpawnableObjectParams>();
            // The bounding box is the prop's own solid box, and its anchor is the bottom face
            // (negative Y).
            sop.boundingBox = Box(prop, size, false);
            sop.spawnChance = chance;
            sop.anchorPoint = SOPAnchor.YNegative;
            return sop;
        }

        static void AreaSpawner(GameObject room, string name, Vector3 position, SpawnableObjectParams[] props, bool aabb, int seed)
        {
            GameObject area = Child(room, name, position);
            AreaSpawner3D spawner = area.AddComponent<AreaSpawner3D>();
            // Each spawn area is a 6 by 2 by 6 trigger box centred on its spawner.
            spawner.spawnArea = Box(area, new Vector3(6f, 2f, 6f), true);
            spawner.availableObjects = props;
            // Both kinds of retry are capped at 20.
            spawner.objectMaximumTries = 20;
            spawner.positionMaximumTries = 20;
            spawner.AABBMode = aabb;
            spawner.seed = seed;
            // The mask 1 << 10 = 1024 selects only layer 10, the layer Prop puts every prop on.
            spawner.avoidanceLayer = 1 << 10;
        }

        // ---------------- menus ----------------

        static GameObject Button(string name, Vector3 position)
        {
            GameObject button = Child(null, name, position);
            button.tag = "Button";
            Box(button, new Vector3(0.3f, 0.1f, 0.3f), true);
            // The button's renderer starts with a plain material; the toggle holds the pink and
            // grey ones.
            button.AddComponent<MeshRenderer>().material = new Material();
            ColorToggle toggle = button.AddComponent<ColorToggle>();
            toggle.PinkMaterial = new Material { name = "Pink" };
            toggle.GreyMaterial = new Material { name = "Grey" };
            return button;
        }

        static GameObject Label(string name, GameObject button, string text)
        {
            // Labels float 0.2 above their button.
            GameObject label = Child(button, name, new Vector3(0f, 0.2f, 0f));
            label.AddComponent<Text>().text = text;
            return label;
        }

        // ---------------- plain parts ----------------

        static void Floor()
        {
            // The floor is 0.2 thick and centred at y -0.1, so its top surface lies at y 0, where
            // the rig stands.
            Box(Child(null, "Floor", new Vector3(0f, -0.1f, 0f)), new Vector3(60f, 0.2f, 60f), false);
        }

        static void Bind(GameObject hand, string action, Action press, Action release)
        {
            // Each call adds a separate binding, so a game hand with Grab and Use carries two,
            // each with its own held state.
            ButtonBinding binding = hand.AddComponent<ButtonBinding>();
            binding.action = SteamVRStandIn.BooleanAction(action);
            binding.press = press;
            binding.release = release;
        }

        // Stands in for the scenes' controller-button events (set up in the editor in the game):
        // press runs when the action goes down on this hand, release when it comes up.
        sealed class ButtonBinding : MonoBehaviour
        {
            public SteamVR_Action_Boolean action;
            public Action press;
            public Action release;
            /// <summary>
            /// False at start, so an action already down on the first frame still counts as a
            /// press.
            /// </summary>
            bool held;

            void Update()
            {
                // Needs a SteamVR_Behaviour_Pose on the same object, which TrackedHand adds to
                // every hand.
                bool now = action.GetState(GetComponent<SteamVR_Behaviour_Pose>().inputSource);
                // For states false, true, true, false across four frames, press runs on the second
                // frame and release on the fourth.
                if (now && !held)
                {
                    press?.Invoke();
                }
                if (!now && held)
                {
                    release?.Invoke();
                }
                // Updated after both checks, so each edge fires exactly once.
                held = now;
            }
        }

        // Stands in for the enemy's attack clip, which plays on a loop.
        sealed class AttackLoop : MonoBehaviour
        {
            void Update()
            {
                Animation animation = GetComponent<Animation>();
                // Starts the clip again whenever nothing is playing, which makes it loop.
                if (!animation.isPlaying)
                {
                    animation.Play("Attack");
                }
            }
        }
    }
}
