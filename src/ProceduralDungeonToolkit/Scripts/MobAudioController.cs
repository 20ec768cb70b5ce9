/*
 * Plays a random clip from clips on the attached AudioSource each time a per-frame timer reaches
 * stepDelay, and avoids repeating the previous clip when there is more than one.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
	public class MobAudioController : MonoBehaviour {
		static System.Random rand = new System.Random();
		static int seedOffset= 0;
		float stepTimer;
		public float stepDelay;

		AudioSource audioSource;

		public AudioClip[] clips;

		int lastClip;

		int nextClip;


		// Use this for initialization
		void Start () {
		}



		bool spawned = false;

		// Update is called once per frame
		void Update () {
			if(spawned==false){
				// On its first frame, each instance reseeds the shared generator with an
				// increasing offset, so instances that start in the same tick get different seeds.
				rand = new System.Random(System.Environment.TickCount + (seedOffset++));
				spawned = true;
				stepTimer+= (float)rand.NextDouble()-0.5f;
			}
			if(clips == null || clips.Length == 0)
				return;

			if(audioSource == null){
				audioSource = GetComponent<AudioSource>();
			}

			if((stepTimer += Time.deltaTime) >= stepDelay) {
				stepTimer = 0;
				do{
					nextClip = rand.Next(clips.Length);
				} while(nextClip == lastClip && clips.Length > 1);
				lastClip = nextClip;
				audioSource.clip = clips[lastClip]; 
				audioSource.Play ();
			}

		}
	}
}
