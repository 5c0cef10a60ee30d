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
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			System.Console.Error.WriteLine("sound: " + (clip != null ? clip.name : ""));
		}

		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}
}
