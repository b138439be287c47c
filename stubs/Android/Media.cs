// Stand-in for the Android API (Android.Media): a plain MediaPlayer that plays nothing (there is no
// sound device); Start prints "sound: NAME" with the raw resource's name.
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
	public class MediaPlayer
	{
		private string _name;
		private bool _released;

		private MediaPlayer(string name) { _name = name; }

		// A player for raw resource resid; null when the id is not a raw resource (as Android's null on failure).
		public static MediaPlayer Create(Context context, int resid)
		{
			try
			{
				if (context.Resources.GetResourceTypeName(resid) != "raw") return null;
				return new MediaPlayer(context.Resources.GetResourceEntryName(resid));
			}
			catch (Android.Content.Res.Resources.NotFoundException)
			{
				return null;
			}
		}

		// Nothing is played: the sound is over as soon as it starts, so IsPlaying stays false.
		public bool IsPlaying { get { return false; } }

		public void Start()
		{
			if (_released) throw new System.InvalidOperationException("MediaPlayer released");
			StandIn.Print("sound: " + _name);
		}

		public void Stop() {}
		public void Release() { _released = true; }
	}
}
