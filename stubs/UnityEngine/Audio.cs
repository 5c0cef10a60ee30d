// A plain stand-in for the Unity engine: audio (Play writes "sound: <clip>" to standard error).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		bool playing;
		// A clip that does not loop is over once played.
		public bool isPlaying { get { return playing && loop; } }

		public void Play()
		{
			playing = true;
			System.Console.Error.WriteLine("sound: " + (clip != null ? clip.name : ""));
		}

		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
	}
}
