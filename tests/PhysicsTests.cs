/*
 * Checks TriggerManager's collider count and LightLevelChecker's light sum against objects placed
 * and moved by hand, with StandIn.Frames advancing the simulation between readings. Both tests
 * build boxes with a helper, run frames, then read the component's state, while the fixture's
 * constructor and Dispose reset StandIn and the static checker list around each test.
 */
using System;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The project's code that rests on the physics stand-in: trigger counting and light rays.
    public class PhysicsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor and Dispose bracket every
        /// test; clearing the static lightCheckers list keeps torches from one test out of the next
        /// sum.
        /// </summary>
        public PhysicsTests()
        {
            StandIn.Reset();
            StandIn.LogToConsole = false;
            LightLevelChecker.lightCheckers.Clear();
        }

        public void Dispose()
        {
            StandIn.Reset();
            LightLevelChecker.lightCheckers.Clear();
        }

        static GameObject Box(string name, Vector3 position, Vector3 size)
        {
            GameObject g = new GameObject(name);
            g.transform.position = position;
            g.AddComponent<BoxCollider>().size = size;
            return g;
        }

        [Fact]
        public void TriggerStaysTriggeredUntilTheLastColliderLeaves()
        {
            GameObject door = Box("DoorTrigger", Vector3.zero, new Vector3(2, 2, 2));
            door.GetComponent<BoxCollider>().isTrigger = true;
            TriggerManager trigger = door.AddComponent<TriggerManager>();
            GameObject player = Box("Player", new Vector3(10, 0, 0), Vector3.one);
            // Without gravity the player moves only along its velocity; the kinematic crate moves
            // only when its position is set.
            player.AddComponent<Rigidbody>().useGravity = false;
            GameObject crate = Box("Crate", new Vector3(-10, 0, 0), Vector3.one);
            crate.AddComponent<Rigidbody>().isKinematic = true;
            StandIn.Frames(3);
            Assert.False(trigger.IsTriggered);

            // The player walks in by its velocity; the crate is carried in.
            player.GetComponent<Rigidbody>().velocity = new Vector3(-50, 0, 0);
            crate.transform.position = new Vector3(-0.5f, 0, 0);
            StandIn.Frames(12);
            // Stopping the player and running three more frames lets the count settle before it is
            // read; both bodies are then inside, so Colliders is 2.
            player.GetComponent<Rigidbody>().velocity = Vector3.zero;
            StandIn.Frames(3);
            Assert.True(trigger.IsTriggered);
            Assert.Equal(2, trigger.Colliders);

            crate.transform.position = new Vector3(-10, 0, 0);
            StandIn.Frames(3);
            Assert.True(trigger.IsTriggered);
            Assert.Equal(1, trigger.Colliders);

            player.transform.position = new Vector3(10, 0, 0);
            StandIn.Frames(3);
            Assert.False(trigger.IsTriggered);
            Assert.Equal(0, trigger.Colliders);
        }

        [Fact]
        public void LightLevelSumsTheLightsWhoseRayReachesThePlayer()
        {
            GameObject player = Box("Player", new Vector3(0, 1, 0), Vector3.one);
            // The wall, 0.5 deep at z 3, stands between the player and the light at z 6, which
            // would otherwise be inside its range of 10 at 5.5 units from the player's face.
            Box("Wall", new Vector3(0, 1, 3), new Vector3(4, 4, 0.5f));
            GameObject front = Light(new Vector3(0, 1, -2.5f), player);
            Light(new Vector3(0, 1, 6), player);
            StandIn.Frames(2);

            // Only the light in front reaches it: its ray meets the player's face 2 units away,
            // 1 / 2^2 of its intensity 2.
            Assert.Equal(0.5f, LightLevelChecker.computeLightLevel(), 5);

            // A destroyed light no longer counts.
            UnityEngine.Object.Destroy(front);
            // Unity destroys an object at the end of the frame, so one frame runs before the next
            // reading.
            StandIn.Frames(1);
            Assert.Equal(0f, LightLevelChecker.computeLightLevel(), 5);
        }

        static GameObject Light(Vector3 position, GameObject player)
        {
            GameObject g = new GameObject("Torch");
            g.transform.position = position;
            LightLevelChecker chk = g.AddComponent<LightLevelChecker>();
            chk.playerObj = player;
            chk.lightIntensity = 2;
            chk.lightRange = 10;
            return g;
        }
    }
}
