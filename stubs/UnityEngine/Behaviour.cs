// A plain stand-in for the Unity engine: Behaviour and MonoBehaviour.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledFlag = true;

		// Setting it sends OnEnable/OnDisable when the object is live and active.
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (go != null && go.live && go.active && awoken && !destroyed)
					Host.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}
}
