/*
 * Creates the dungeon scene from code and renders its generated map as text. Build clears the
 * shared roots list, makes every root through Root so it starts inactive, then fills them in a
 * fixed order: BuildPrefabs makes the templates, BuildPlayer the player and its HUD, and BuildMap
 * the generator, menus, network objects and further roots. BuildMap reads templates back by name
 * and completes components added in BuildPlayer. Only after all three does Build activate each
 * root with its recorded flag. The Items array feeds both the item spawner's models and the
 * generator's item list, and MapText later finds the generator through the Map object's name.
 */
using System.Collections.Generic;
using System.Text;
using NavmeshScripts;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Example.SceneParts;

namespace Example
{
    /// <summary>
    /// The dungeon toolkit's scene, built in code the way the game's scene wires it: the generator
    /// with its menus and multiplayer link, the navmesh root, the prefab collection the generator
    /// copies from (blank placeholders carrying the scripts, colliders, lights and children those
    /// scripts use), the player, and the item list. Each root is wired while inactive and then
    /// activated, as a scene's objects have their fields before their Awake.
    /// </summary>
    public static class DungeonScene
    {
        /// <summary>
        /// Objects get these numbers as layers, and the player controller gets them as bit masks, 1
        /// &lt;&lt; layer. GroundLayer 8, for example, becomes mask 256.
        /// </summary>
        public const int GroundLayer = 8;
        public const int PlayerLayer = 9;
        public const int WallLayer = 10;
        public const int StairsLayer = 11;

        /// <summary>
        /// Both player controllers receive the same three keys, so a lean or crouch key reaches
        /// both.
        /// </summary>
        public const KeyCode LeanLeftKey = KeyCode.Q;
        public const KeyCode LeanRightKey = KeyCode.E;
        public const KeyCode CrouchKey = KeyCode.C;

        // Each root and whether the scene has it active.
        static readonly List<KeyValuePair<GameObject, bool>> roots = new List<KeyValuePair<GameObject, bool>>();

        /// <summary>
        /// Clearing the list keeps a second Build from reactivating roots of an earlier build. The
        /// order matters: BuildMap looks up templates made by BuildPrefabs and components added by
        /// BuildPlayer, and either lookup returns null if run first.
        /// </summary>
        public static void Build()
        {
            roots.Clear();
            // The player waits inactive behind the main menu; generation places and shows it.
            GameObject player = Root("Player", false);
            GameObject map = Root("Map");
            GameObject navmap = Root("GlobalNavmap");
            GameObject collection = Root("PrefabCollection");
            // The template collection sits 1000 units below the origin.
            collection.transform.position = new Vector3(0, -1000, 0);

            BuildPrefabs(collection, player);
            BuildPlayer(player, map);
            BuildMap(map, navmap, collection, player);

            // Roots activate in creation order: Player, Map, GlobalNavmap, PrefabCollection, then
            // the roots that BuildMap adds. That creation order is the order in which their Awake
            // calls happen.
            foreach (KeyValuePair<GameObject, bool> r in roots)
            {
                r.Key.SetActive(r.Value);
            }
        }

        /// <summary>
        /// Deactivating at once means components added later get no Awake until Build activates the
        /// root, by which time their fields are set.
        /// </summary>
        static GameObject Root(string name, bool active = true)
        {
            GameObject g = new GameObject(name);
            g.SetActive(false);
            roots.Add(new KeyValuePair<GameObject, bool>(g, active));
            return g;
        }

        /// <summary>
        /// Returns the TriggerManager so the caller can store it in its script's trigger field.
        /// </summary>
        static TriggerManager Trigger(GameObject parent, string name, Vector3 localPosition, Vector3 size)
        {
            GameObject t = Child(parent, name, localPosition);
            Box(t, size, true);
            return t.AddComponent<TriggerManager>();
        }

        static Light AddLight(GameObject g, float intensity, float range)
        {
            Light l = g.AddComponent<Light>();
            l.intensity = intensity;
            l.range = range;
            return l;
        }

        /// <summary>
        /// The child's own active flag is set before the component is added. The flag takes effect
        /// only once the root above it is activated.
        /// </summary>
        static T Ui<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            GameObject g = Child(parent, name);
            g.SetActive(active);
            return g.AddComponent<T>();
        }

        static InputField Field(GameObject parent, string name, string text)
        {
            InputField f = Ui<InputField>(parent, name);
            f.text = text;
            return f;
        }

        static Text Label(GameObject parent, string name, string text = "", bool active = true)
        {
            Text t = Ui<Text>(parent, name, active);
            t.text = text;
            return t;
        }

        /// <summary>
        /// Returns n newly made clips; callers pass one per audio category, three for footsteps or
        /// two for the monster.
        /// </summary>
        static AudioClip[] Clips(int n)
        {
            AudioClip[] clips = new AudioClip[n];
            for (int i = 0; i < n; i++)
            {
                clips[i] = new AudioClip();
            }
            return clips;
        }

        /// <summary>
        /// Clips and Categories share one length, with categories named by index: 4 gives "0" to
        /// "3".
        /// </summary>
        static void AudioControl(GameObject g, int categories)
        {
            IObjectAudioControl a = g.AddComponent<IObjectAudioControl>();
            a.Source = g.AddComponent<AudioSource>();
            a.Clips = Clips(categories);
            a.Categories = new string[categories];
            for (int i = 0; i < categories; i++)
            {
                a.Categories[i] = i.ToString();
            }
        }

        /// <summary>
        /// Each template is a child of the collection, gets the given layer (default 0) and a box
        /// collider of the given size; callers later fetch that collider with
        /// GetComponent&lt;BoxCollider&gt;.
        /// </summary>
        static GameObject Template(GameObject collection, string name, Vector3 size, int layer = 0)
        {
            GameObject g = Child(collection, name);
            g.layer = layer;
            Box(g, size);
            return g;
        }

        // ---------------- the prefab collection ----------------

        static void BuildPrefabs(GameObject c, GameObject player)
        {
            // Floor: its navmap pieces go under GlobalNavmap at placement; the node collider
            // lets CustomOcclusionArea switch the floor's model (its first child).
            GameObject floor = Template(c, "floor", new Vector3(3, 0.2f, 3), GroundLayer);
            Child(floor, "FloorModel");
            GameObject nav = Child(floor, "Navmap");
            // Each Navmap piece gets an empty mesh and a NavMeshSourceTag.
            nav.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            nav.AddComponent<NavMeshSourceTag>();
            Box(Child(floor, "NavmapCollider"), new Vector3(3, 0.2f, 3));
            Box(Child(floor, "NodeCollider"), new Vector3(3, 0.2f, 3), true);

            Template(c, "ceiling", new Vector3(3, 0.2f, 3), WallLayer);
            Template(c, "wall", new Vector3(3, 5, 3), WallLayer);

            // Door: iron, its lock, the range trigger around it and the lock-side trigger in
            // front of it.
            GameObject door = Template(c, "door", new Vector3(0.2f, 0.2f, 0.2f));
            // The panel's centre is 2 units up and its box is 4 high, so it spans 0 to 4 above the
            // door's origin.
            Box(Child(door, "Panel", new Vector3(0, 2, 0)), new Vector3(3, 4, 0.2f));
            GameObject doorLock = Child(door, "lock", new Vector3(0, 2, -0.2f));
            door.AddComponent<InteractiveObject>();
            // The door gets four audio categories, named "0" to "3".
            AudioControl(door, 4);
            DoorOpener opener = door.AddComponent<DoorOpener>();
            opener.PlayerObj = player;
            opener.isIron = true;
            opener.lockObj = doorLock;
            // The open trigger is 4 deep centred on the door, covering z -2 to 2. The lock trigger
            // is 2 deep centred at z -1, covering only -2 to 0, the side where the lock sits at
            // negative z.
            opener.opentrig = Trigger(door, "OpenTrigger", new Vector3(0, 2, 0), new Vector3(3, 4, 4));
            opener.locktrig = Trigger(door, "LockTrigger", new Vector3(0, 2, -1), new Vector3(3, 4, 2));

            // Torch: particles on itself, its light first child (flickering, counted in the
            // player's light level), and its trigger.
            GameObject torch = Template(c, "torch", new Vector3(0.2f, 0.6f, 0.2f));
            torch.AddComponent<ParticleSystem>();
            GameObject torchLight = Child(torch, "Light", new Vector3(0, 0.5f, 0));
            // The flicker and the light-level checker get the light's own values, intensity 1 and
            // range 8.
            Flicker(torchLight, AddLight(torchLight, 1, 8));
            Checker(torchLight, player, 1, 8);
            torch.AddComponent<InteractiveObject>();
            InteractiveTorch it = torch.AddComponent<InteractiveTorch>();
            it.playerObj = player;
            // The 2-deep trigger is centred 0.5 ahead, so it covers z -0.5 to 1.5.
            it.trigger = Trigger(torch, "Trigger", new Vector3(0, 0, 0.5f), new Vector3(2, 3, 2));

            // The stairs template sits on StairsLayer, the layer that the controller's stairsLayer
            // mask selects.
            GameObject stairs = Template(c, "stairs", new Vector3(3, 5, 3), StairsLayer);
            GameObject stairNav = Child(stairs, "Navmap");
            stairNav.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            stairNav.AddComponent<NavMeshSourceTag>();

            Template(c, "drawer", new Vector3(2, 1, 0.6f));
            // The small drawer slot holds the secret drawer: pulling its book opens it.
            GameObject secret = Template(c, "SecretDrawer", new Vector3(1.5f, 1.5f, 1.5f));
            // Template gives every template a solid box, so the secret drawer's box is switched to
            // a trigger afterwards.
            secret.GetComponent<BoxCollider>().isTrigger = true;
            secret.AddComponent<Animation>();
            secret.AddComponent<OpenCell>();
            secret.AddComponent<BookToggle>();
            Template(c, "barrel", new Vector3(1, 1.2f, 1));
            Template(c, "barrelbunch", new Vector3(2, 1.2f, 1));
            Template(c, "table", new Vector3(2, 1, 1));
            Template(c, "painting1", new Vector3(1, 1, 0.1f));
            Template(c, "painting2", new Vector3(1, 1, 0.1f));
            GameObject firepit = Template(c, "firepit", new Vector3(1.5f, 0.5f, 1.5f));
            firepit.AddComponent<ParticleSystem>();
            GameObject fireLight = Child(firepit, "Light", new Vector3(0, 0.5f, 0));
            // The firepit light is twice as strong as the torch's, intensity 2 and range 10, with
            // the checker given the same values.
            Flicker(fireLight, AddLight(fireLight, 2, 10));
            Checker(fireLight, player, 2, 10);

            // Cell: animated bars that a LeverToggle beside it or its own OpenCell queue moves.
            GameObject cell = Template(c, "cell", new Vector3(3, 3, 0.2f));
            cell.AddComponent<Animation>();
            cell.AddComponent<OpenCell>();

            // Cell with a lever: ToggleLever finds the CellOpener among its siblings and the
            // handle as its model's second child; CellOpener moves its model's second child. A
            // LeverToggle placed beside it opens it as the first cell.
            GameObject cell2 = Child(c, "cell2");
            cell2.AddComponent<Animation>();
            cell2.AddComponent<OpenCell>();
            // The lever stands 1.2 units to the side of the cell, with its trigger 0.75 in front
            // of it.
            GameObject lever = Child(cell2, "CellLever", new Vector3(1.2f, 1, 0));
            GameObject leverModel = Child(lever, "LeverModel");
            Child(leverModel, "Base");
            Child(leverModel, "Handle");
            lever.AddComponent<InteractiveObject>();
            AudioControl(lever, 1);
            ToggleLever tl = lever.AddComponent<ToggleLever>();
            tl.playerObj = player;
            tl.trigger = Trigger(lever, "Trigger", new Vector3(0, 0, 0.75f), new Vector3(1.5f, 3, 1.5f));
            GameObject cellBox = Child(cell2, "Cell");
            GameObject cellModel = Child(cellBox, "CellModel");
            Child(cellModel, "Frame");
            Box(Child(cellModel, "Bars"), new Vector3(3, 3, 0.2f));
            CellOpener co = cellBox.AddComponent<CellOpener>();
            // The open position is 3 units up, the same as the bars' 3-unit height; closed is the
            // starting position.
            co.openTranslation = new Vector3(0, 3, 0);
            co.closedTranslation = Vector3.zero;

            // Objects placed through the custom object list.
            GameObject chest = Template(c, "Chest", new Vector3(1.2f, 0.8f, 0.8f));
            GameObject chestModel = Child(chest, "ChestModel");
            Child(chestModel, "Lid");
            Child(chestModel, "Body");
            Child(chestModel, "ChestLock");
            chest.AddComponent<InteractiveObject>();
            LootableChest lc = chest.AddComponent<LootableChest>();
            lc.playerObj = player;
            // A chest's item count is set to a range of 1 to 4.
            lc.minItemCount = 1;
            lc.maxItemCount = 4;
            lc.trigger = Trigger(chest, "Trigger", new Vector3(0, 0, 1), new Vector3(2, 3, 2));

            // The lamp has two lights: A (intensity 1, range 6) and B (0.5, 3). Only A gets a
            // light-level checker, with A's values, and the lamp starts with an oil count of 100.
            GameObject lamp = Template(c, "Lamp", new Vector3(0.4f, 0.6f, 0.4f));
            GameObject lampA = Child(lamp, "LightA", new Vector3(0, 0.3f, 0));
            GameObject lampB = Child(lamp, "LightB", new Vector3(0, 0.5f, 0));
            lamp.AddComponent<InteractiveObject>();
            InteractiveLamp il = lamp.AddComponent<InteractiveLamp>();
            il.playerObj = player;
            il.particles = lamp.AddComponent<ParticleSystem>();
            il.lightSourceA = AddLight(lampA, 1, 6);
            il.lightSourceB = AddLight(lampB, 0.5f, 3);
            Checker(lampA, player, 1, 6);
            il.oilCount = 100;
            il.trigger = Trigger(lamp, "Trigger", Vector3.zero, new Vector3(2, 3, 2));

            GameObject spawner = Template(c, "ItemSpawner", new Vector3(0.4f, 0.4f, 0.4f));
            spawner.AddComponent<InteractiveObject>();
            // The spawner's item models come from Items, the same array the generator receives a
            // copy of.
            ItemSpawner(spawner, player);

            GameObject mob = Template(c, "Monster", new Vector3(0.8f, 1.8f, 0.8f));
            // Eyes is the monster's first child, which is why GetChild(0) below yields it as the
            // vision origin.
            Child(mob, "Eyes", new Vector3(0, 0.8f, 0));
            NavMeshAgent agent = mob.AddComponent<NavMeshAgent>();
            // The agent is added disabled.
            agent.enabled = false;
            mob.AddComponent<AudioSource>();
            SpawnableMob sm = mob.AddComponent<SpawnableMob>();
            // "Player" is the name Build gives the player root.
            sm.followName = "Player";
            sm.visionOrigin = mob.transform.GetChild(0).gameObject;
            sm.anim = mob.AddComponent<Animation>();
            sm.startDelay = 1;
            MobAudioController mac = mob.AddComponent<MobAudioController>();
            mac.stepDelay = 0.5f;
            mac.clips = Clips(2);

            GameObject animDoor = Template(c, "AnimatedDoor", new Vector3(3, 4, 2));
            // As with the secret drawer, the animated door's template box is turned into a trigger
            // after Template.
            animDoor.GetComponent<BoxCollider>().isTrigger = true;
            Child(animDoor, "lock");
            animDoor.AddComponent<Animation>();
            animDoor.AddComponent<OpenDoorAnimated>();

            GameObject leverToggle = Template(c, "Lever", new Vector3(1.5f, 3, 1.5f));
            leverToggle.GetComponent<BoxCollider>().isTrigger = true;
            // The lever template carries its Animation on the Handle child, not on itself.
            Child(leverToggle, "Handle").AddComponent<Animation>();
            leverToggle.AddComponent<LeverToggle>();
        }

        /// <summary>
        /// The flicker's maximum change is 30% of the light's intensity: 0.3 for the torch (1) and
        /// 0.6 for the firepit (2).
        /// </summary>
        static void Flicker(GameObject g, Light l)
        {
            LightFlicker f = g.AddComponent<LightFlicker>();
            f.lightSource = l;
            f.intensity = l.intensity;
            f.max = 10;
            f.maxChange = 0.3f * l.intensity;
            f.flickdelay = 0.1f;
        }

        static void Checker(GameObject g, GameObject player, float intensity, float range)
        {
            LightLevelChecker chk = g.AddComponent<LightLevelChecker>();
            chk.playerObj = player;
            chk.lightIntensity = intensity;
            chk.lightRange = range;
        }

        static void ItemSpawner(GameObject spawner, GameObject player)
        {
            // One hidden model per item type; the spawner shows the one it is given.
            foreach (CustomItem item in Items)
            {
                // Each hidden child is named after its item type, e.g. "Gold Key", and there is
                // one per Items entry.
                Child(spawner, item.type).SetActive(false);
            }
            CustomItemSpawner s = spawner.AddComponent<CustomItemSpawner>();
            s.playerObj = player;
            s.trigger = Trigger(spawner, "Trigger", Vector3.zero, new Vector3(2, 3, 2));
        }

        // ---------------- the player ----------------

        static void BuildPlayer(GameObject p, GameObject map)
        {
            p.layer = PlayerLayer;
            // The Rigidbody is added with its gravity switched off.
            Rigidbody body = p.AddComponent<Rigidbody>();
            body.useGravity = false;
            p.layer = PlayerLayer;
            Box(p, new Vector3(0.6f, 1.8f, 0.6f));
            p.AddComponent<AudioSource>();

            // Camera and Hand hang under LeanPivot. The pivot goes to CFPSController and the hand
            // to AdvancedFPSControl, each with a maxAngle of 15.
            GameObject pivot = Child(p, "LeanPivot", new Vector3(0, 0.6f, 0));
            GameObject cam = Child(pivot, "Camera");
            GameObject hand = Child(pivot, "Hand", new Vector3(0.3f, -0.3f, 0.5f));
            // The player's box is 1.8 high, so Feet at -0.9 marks its bottom. The head box, 0.4
            // tall at 0.7, spans 0.5 to 0.9 and reaches the top.
            GameObject feet = Child(p, "Feet", new Vector3(0, -0.9f, 0));
            GameObject head = Child(p, "PlayerHead", new Vector3(0, 0.7f, 0));
            head.layer = PlayerLayer;
            BoxCollider headCollider = Box(head, new Vector3(0.4f, 0.4f, 0.4f));
            GameObject lamp = Child(p, "PlayerLamp", new Vector3(0.3f, 0.2f, 0.3f));
            // The player's lamp light has intensity 1 and range 25; the inventory and the action
            // manager both get references to it.
            Light lampLight = AddLight(lamp, 1, 25);

            // A trigger box around the player that switches nodes' models on as they come near.
            // Off until switched on (collider and script): its box would also fill the objects'
            // triggers.
            GameObject occlusion = Child(p, "OcclusionArea");
            occlusion.layer = PlayerLayer;
            // Box returns the collider, so the occlusion box can be disabled right away;
            // CustomOcclusionArea is added disabled too.
            Box(occlusion, new Vector3(30, 10, 30), true).enabled = false;
            occlusion.AddComponent<Rigidbody>().isKinematic = true;
            occlusion.AddComponent<CustomOcclusionArea>().enabled = false;

            CFPSController fps = p.AddComponent<CFPSController>();
            fps.INPUT_SENSITIVITY = 2;
            fps.PlayerCamera = cam.transform;
            fps.FeetTransform = feet.transform;
            fps.HeadTransform = head.transform;
            fps.HeadCollider = headCollider;
            fps.WALK_SPEED = 3;
            fps.RUN_SPEED = 6;
            fps.JUMP_SPEED = 5;
            fps.CLIMB_SPEED = 2;
            fps.CROUCHED_SPEED_SCALE = 0.5f;
            fps.GRAVITY = 20;
            fps.GROUND_DETECTION_RANGE = 0.2f;
            // The three masks come from the layer constants: ground 1 << 8 = 256, stairs 1 << 11 =
            // 2048, walls 1 << 10 = 1024.
            fps.groundLayer = 1 << GroundLayer;
            fps.stairsLayer = 1 << StairsLayer;
            fps.BendCheckLayer = 1 << WallLayer;
            fps.pivot = pivot.transform;
            fps.leanLeft = LeanLeftKey;
            fps.leanRight = LeanRightKey;
            fps.crouch = CrouchKey;
            fps.maxAngle = 15;
            fps.HEADSIZE = 0.2f;
            // The controller gets three footstep clips, with a step distance of 1.
            fps.footsteps = Clips(3);
            fps.stepDistance = 1;

            AdvancedFPSControl adv = p.AddComponent<AdvancedFPSControl>();
            adv.hand = hand.transform;
            adv.maxAngle = 15;
            adv.holsterDistance = 0.5f;
            adv.holsterSpeed = 2;
            adv.leanSpeed = 2;
            adv.leanLeft = LeanLeftKey;
            adv.leanRight = LeanRightKey;
            adv.crouch = CrouchKey;

            PlayerInventory inv = p.AddComponent<PlayerInventory>();
            inv.lamp = lampLight;

            // The HUD canvas is a child of the player, so it starts inactive with the player root.
            // Its labels and images are shared between HUD, DrawMap, ShaderMinimapManager and
            // PlayerActionManager.
            GameObject hud = Child(p, "HUDCanvas");
            hud.AddComponent<Canvas>();
            Text prompt = Label(hud, "Prompt");
            Text items = Label(hud, "ItemCount");
            RawImage oilBar = Ui<RawImage>(hud, "OilBar");
            Image minimap = Ui<Image>(hud, "Minimap");
            Image shaderMap = Ui<Image>(hud, "ShaderMap");

            HUD h = p.AddComponent<HUD>();
            h.canvas = hud;
            h.inventory = inv;
            h.drawOilBar = true;
            h.drawItemCount = true;
            h.oilBarObj = oilBar.gameObject;
            h.itemCountObj = items.gameObject;

            // DrawMap sits on the minimap image's object and reads the Map root and the player.
            DrawMap dm = minimap.gameObject.AddComponent<DrawMap>();
            dm.mapObject = map;
            dm.playerObject = p;
            dm.explorationRange = 3;

            ShaderMinimapManager smm = p.AddComponent<ShaderMinimapManager>();
            smm.rend = shaderMap;

            // Fields that need objects from BuildMap, such as playMode, pauseMenu and the two
            // links, are filled there.
            PlayerActionManager pam = p.AddComponent<PlayerActionManager>();
            pam.LampObject = lamp;
            pam.promptObj = prompt.gameObject;
            pam.canvas = hud;
            pam.mapImage = minimap.gameObject;
            pam.hasPauseMenu = true;
        }

        // ---------------- the generator, its menus and its multiplayer link ----------------

        static void BuildMap(GameObject map, GameObject navmap, GameObject collection, GameObject player)
        {
            // The navmesh builder goes on the GlobalNavmap root, which the generator later
            // receives as GlobalNavmap.
            navmap.AddComponent<LocalNavMeshBuilder>();

            // Root adds these to the roots list, so Build activates them with the rest. The main
            // menu, its camera, the server and the client start active; play mode, pause, death
            // and lobby start inactive.
            GameObject camera = Root("MainMenuCamera");
            GameObject menu = Root("MainMenu");
            menu.AddComponent<Canvas>();
            InputField seedField = Field(menu, "SeedField", "");
            Slider progress = Ui<Slider>(menu, "Progress", false);
            Text progressInfo = Label(menu, "ProgressInfo");
            InputField ipField = Field(menu, "IPField", "127.0.0.1");
            InputField clientPort = Field(menu, "ClientPortField", "27000");
            InputField serverPort = Field(menu, "ServerPortField", "27000");

            GameObject playMode = Root("PlayModeCanvas", false);
            playMode.AddComponent<Canvas>();
            GameObject pause = Root("PauseMenu", false);
            pause.AddComponent<Canvas>();
            GameObject death = Root("DeathCanvas", false);
            death.AddComponent<Canvas>();
            Label(death, "DeathText", "You Died");

            GameObject lobby = Root("Lobby", false);
            Canvas lobbyCanvas = lobby.AddComponent<Canvas>();
            // The host and client lobby canvases are children of the lobby and start inactive
            // inside it.
            Canvas host = Ui<Canvas>(lobby, "HostLobby", false);
            Canvas client = Ui<Canvas>(lobby, "ClientLobby", false);

            GameObject serverObj = Root("Server");
            Server server = serverObj.AddComponent<Server>();
            GameObject clientObj = Root("Client");
            Client cl = clientObj.AddComponent<Client>();
            // The three avatar roots get no components and start active.
            GameObject[] avatars = { Root("Avatar2"), Root("Avatar3"), Root("Avatar4") };
            // Chained assignment hands the server and the client the same four player objects,
            // with the real player in slot 1.
            server.player1 = cl.player1 = player;
            server.player2 = cl.player2 = avatars[0];
            server.player3 = cl.player3 = avatars[1];
            server.player4 = cl.player4 = avatars[2];

            // All three components sit on the root named Map, which is how MapText finds the
            // generator later.
            DungeonGenerator gen = map.AddComponent<DungeonGenerator>();
            GeneratorUILink ui = map.AddComponent<GeneratorUILink>();
            GeneratorMPLink mp = map.AddComponent<GeneratorMPLink>();

            ui.mainMenuCanvas = menu;
            ui.playModeCanvas = playMode;
            ui.deathCanvas = death;
            ui.mainMenuCamera = camera;
            ui.seedField = seedField;
            ui.progress = progress;
            ui.progressInfo = progressInfo;

            mp.client = cl;
            mp.server = server;
            // This is the Canvas added to the menu root above.
            mp.mainMenu = menu.GetComponent<Canvas>();
            mp.ClientIPField = ipField;
            mp.ClientPortField = clientPort;
            mp.ServerPortField = serverPort;
            mp.lobby = lobbyCanvas;
            mp.hostLobby = host;
            mp.clientLobby = client;
            GameObject h = host.gameObject;
            GameObject c = client.gameObject;
            mp.hostPlayerList = Label(h, "HostPlayerList");
            mp.hostNameField = Field(h, "HostNameField", "Host");
            mp.hostGameParams = Label(h, "HostGameParams");
            // The game-start labels start hidden, with their message already set.
            mp.hostGameStart = Label(h, "HostGameStart", "Game Starting...", false);
            mp.hostProgress = Ui<Slider>(h, "HostProgress");
            mp.seedField = Field(h, "LobbySeedField", "");
            mp.serverChatBox = Label(h, "ServerChatBox");
            mp.serverChatBar = Ui<Scrollbar>(h, "ServerChatBar");
            mp.serverChatInput = Field(h, "ServerChatInput", "");
            mp.serverAutoScroll = Ui<Toggle>(h, "ServerAutoScroll");
            // Both chat auto-scroll toggles start on.
            mp.serverAutoScroll.isOn = true;
            mp.serverCharCount = Label(h, "ServerCharCount");
            mp.clientPlayerList = Label(c, "ClientPlayerList");
            mp.clientNameField = Field(c, "ClientNameField", "Player");
            mp.clientGameParams = Label(c, "ClientGameParams");
            mp.clientGameStart = Label(c, "ClientGameStart", "Game Starting...", false);
            mp.clientProgress = Ui<Slider>(c, "ClientProgress");
            mp.clientChatBox = Label(c, "ClientChatBox");
            mp.clientChatBar = Ui<Scrollbar>(c, "ClientChatBar");
            mp.clientChatInput = Field(c, "ClientChatInput", "");
            mp.clientAutoScroll = Ui<Toggle>(c, "ClientAutoScroll");
            mp.clientAutoScroll.isOn = true;
            mp.clientCharCount = Label(c, "ClientCharCount");
            mp.playerObject = player;

            // These components were added by BuildPlayer; here they get the references that only
            // exist once the menus and links are built.
            PlayerActionManager pam = player.GetComponent<PlayerActionManager>();
            pam.playMode = playMode;
            pam.pauseMenu = pause;
            pam.mplink = mp;
            pam.uilink = ui;
            player.GetComponent<ShaderMinimapManager>().gen = gen;

            // The inspector's values.
            gen.player = player;
            gen.tmboOrigin = player;
            gen.GlobalNavmap = navmap;
            gen.prefabCollection = collection;
            gen.removeCollectionAtLaunch = true;
            // Resources.Load returns null when nothing is found at that path, and the cast passes
            // null through, leaving the container unset.
            gen.customObjectContainer = (CustomObjectListContainer)Resources.Load("PDTFiles/Saved Data/CustomObjects", typeof(CustomObjectListContainer));
            Transform t = collection.transform;
            // Each template is found by the name BuildPrefabs gave it. A renamed template makes
            // Find return null and .gameObject throw.
            gen.floor = t.Find("floor").gameObject;
            gen.ceiling = t.Find("ceiling").gameObject;
            gen.solidwall = t.Find("wall").gameObject;
            gen.door = t.Find("door").gameObject;
            gen.drawer = t.Find("drawer").gameObject;
            gen.sdrawer = t.Find("SecretDrawer").gameObject;
            gen.barrel = t.Find("barrel").gameObject;
            gen.barrelbunch = t.Find("barrelbunch").gameObject;
            gen.table = t.Find("table").gameObject;
            gen.cell = t.Find("cell").gameObject;
            gen.cell2 = t.Find("cell2").gameObject;
            gen.torch = t.Find("torch").gameObject;
            gen.paint1 = t.Find("painting1").gameObject;
            gen.paint2 = t.Find("painting2").gameObject;
            gen.stairs = t.Find("stairs").gameObject;
            gen.firepit = t.Find("firepit").gameObject;
            // Chained assignment turns on every placement option listed on these three lines.
            gen.addEntrances = gen.addDrawer = gen.addSmallDrawer = gen.addBarrel = gen.addBarrelBunch = true;
            gen.addTable = gen.addCell = gen.addCell2 = gen.addTorch = gen.addPaint = gen.addPaint2 = true;
            gen.addStairs = gen.addFirepit = true;
            gen.width = 30;
            gen.height = 30;
            gen.maxFloors = 2;
            gen.corridorBranching = 1;
            gen.corridorEnding = 1;
            gen.staircaseChance = 1;
            gen.roomChance = 1;
            gen.v2UseRequirements = true;
            gen.v2MaxGenTries = 10;
            // Clone copies the array, so replacing slots in gen.customItems leaves Items and the
            // spawner's models unchanged.
            gen.customItems = (CustomItem[])Items.Clone();

            // The toolkit editor's translation preview, with the chest chosen in its object list.
            Root("TranslationPreview").AddComponent<VisualTranslationEditor>();
            // The preview is given the Chest template with id 0, and the generator's current
            // nodeSize, which this builder does not set.
            VisualTranslationEditor.currentObj = new CustomObject(0, "Chest", t.Find("Chest").gameObject);
            VisualTranslationEditor.nodeSize = gen.nodeSize;
        }

        /// <summary>
        /// The item list: keys, gold keys, coins, oil, ingots and the one big ingot.
        /// </summary>
        static readonly CustomItem[] Items =
        {
            Item("Key"), Item("Gold Key"), Item("Coin"), Item("Oil"), Item("Ingot"), Item("Big Ingot", true)
        };

        static CustomItem Item(string type, bool unique = false)
        {
            // Every item is pickupable; only "Big Ingot" is marked unique.
            return new CustomItem { type = type, pickupable = true, unique = unique };
        }

        // ---------------- the map as text ----------------

        /// <summary>
        /// The generated map as the screen's map shows it: one character per tile type, a block
        /// per level (north at the top), the player's tile marked '@'.
        /// </summary>
        public static string MapText()
        {
            // GameObject.Find sees only active objects, so before Build, or while Map is inactive,
            // the placeholder reply is given.
            GameObject mapObj = GameObject.Find("Map");
            DungeonGenerator gen = mapObj == null ? null : mapObj.GetComponent<DungeonGenerator>();
            // A built Map with nothing generated yet also gets the placeholder.
            if (gen == null || gen.m == null || gen.m.data == null)
            {
                return "(no map generated)";
            }
            TileType[,,] data = gen.m.data;
            // The default of -1 on every axis never equals a tile index, so no '@' appears while
            // the player is missing or inactive.
            Vector3 p = new Vector3(-1, -1, -1);
            if (gen.player != null && gen.player.activeInHierarchy)
            {
                // The tile index comes back as a Vector3: x is the column i, y the row j, z the
                // level. The int casts below truncate it.
                p = gen.worldPosToTileIndex(gen.player.transform.position);
            }
            StringBuilder sb = new StringBuilder();
            // data is indexed [level, i, j]. Rows run from the highest j down to 0, each listing i
            // from 0 upward, so in a level 3 wide and 2 deep the first printed row is j = 1.
            for (int l = 0; l < data.GetLength(0); l++)
            {
                sb.Append("Level ").Append(l).Append('\n');
                for (int j = data.GetLength(2) - 1; j >= 0; j--)
                {
                    for (int i = 0; i < data.GetLength(1); i++)
                    {
                        bool here = (int)p.x == i && (int)p.y == j && (int)p.z == l;
                        sb.Append(here ? '@' : TileChar(data[l, i, j]));
                    }
                    sb.Append('\n');
                }
            }
            // The legend follows TileChar's cases, including the shared '?' and 'B' characters and
            // the '+' fallback.
            sb.Append("Legend: . empty, # corridor, R room, r room2, D entrance, d entrance2, S stairs, s staircase, ")
              .Append("P spawn, E ending, C chest, B boss, ? secret, T toilet, + other, @ player\n");
            return sb.ToString();
        }

        /// <summary>
        /// Both secret tile types share '?', and all six boss-related types share 'B'. Any type not
        /// listed prints '+'.
        /// </summary>
        static char TileChar(TileType t)
        {
            switch (t)
            {
                case TileType.Empty: return '.';
                case TileType.Corridor: return '#';
                case TileType.Room: return 'R';
                case TileType.Room2: return 'r';
                case TileType.Entrance: return 'D';
                case TileType.Entrance2: return 'd';
                case TileType.Stairs: return 'S';
                case TileType.Staircase: return 's';
                case TileType.Spawn: return 'P';
                case TileType.Ending: return 'E';
                case TileType.Chest: return 'C';
                case TileType.ToiletRoom: return 'T';
                case TileType.SecretEntrance:
                case TileType.SecretCorridor: return '?';
                case TileType.BossRoom:
                case TileType.BossSpawn:
                case TileType.BossBridge:
                case TileType.BossStairs:
                case TileType.BossRaised:
                case TileType.EntranceBoss: return 'B';
                default: return '+';
            }
        }
    }
}
