/// <summary>
/// Keeps one shared static instance of each camera state for the game camera's state machine, plus
/// two nested states that pin the camera to fixed offsets in the player vehicle's local frame.
/// SetPlayerVehicle copies one vehicle reference into every state instance except GameStartState,
/// so it has to run before any vehicle-based state executes. GameStart fades the screen in on
/// entry, then checks the UI state each frame. Once qualifications or racing begins, it switches
/// the camera machine to FollowClassic2State. Because the states are static, their vehicle fields
/// are shared by every camera that uses them.
/// </summary>
public class CameraStates
{
	public class GarageCamera : FiniteStateMachine.StateBase
	{
		public VehiclePhysics vehicle;

		public override void OnExec ( FiniteStateMachine.ObjectBase self, float time )
		{
			self.GameObject.transform.position = vehicle.VehicleToWorld( new UnityEngine.Vector3( -3.8f, 4.8f, 1.2f ) );
			self.GameObject.transform.LookAt( vehicle.VehicleToWorld( new UnityEngine.Vector3( -0.5f, -1f, -1f ) ), MathUtils.Vector3Up );
		}
	}

	public class StartCamera : FiniteStateMachine.StateBase
	{
		public VehiclePhysics vehicle;

		public override void OnExec ( FiniteStateMachine.ObjectBase self, float time )
		{
			self.GameObject.transform.position = vehicle.VehicleToWorld( new UnityEngine.Vector3(7, 15, 3.5f) );
			self.GameObject.transform.LookAt(vehicle.VehicleToWorld( new UnityEngine.Vector3(0.0f, 0f, 0.5f)), MathUtils.Vector3Up );
		}
	}

	public static GameStart GameStartState = new GameStart( );
	public static FollowVehicle FollowState = new FollowVehicle( );
	public static FollowVehicleNear FollowNearState = new FollowVehicleNear( );
	public static FollowVehicleClassic FollowClassicState = new FollowVehicleClassic( );
	public static FollowVehicleClassic2 FollowClassic2State = new FollowVehicleClassic2( );
	public static FollowVehicleSimple FollowSimpleState = new FollowVehicleSimple( );
	public static FollowVehicleLateral LateralState = new FollowVehicleLateral( );
	public static FollowVehicleTop TopState = new FollowVehicleTop( );
	public static FollowVehicleOn OnState = new FollowVehicleOn( );
	public static GarageCamera GarageCamState = new GarageCamera();
	public static StartCamera StartCamState = new StartCamera();

	/// <summary>
	/// Call this before the garage or start camera runs, because their OnExec uses vehicle without
	/// a null check. GameStartState has no vehicle and is not set here.
	/// </summary>
	public static void SetPlayerVehicle( VehiclePhysics vehicle )
	{
		FollowState.vehicle = vehicle;
		FollowSimpleState.vehicle = FollowState.vehicle;
		FollowNearState.vehicle = FollowState.vehicle;
		LateralState.vehicle = FollowState.vehicle;
		TopState.vehicle = FollowState.vehicle;
		OnState.vehicle = FollowState.vehicle;
		FollowClassicState.vehicle = FollowState.vehicle;
		FollowClassic2State.vehicle = FollowState.vehicle;
		GarageCamState.vehicle = FollowState.vehicle;
        StartCamState.vehicle = FollowState.vehicle;
	}

	public class GameStart : FiniteStateMachine.StateBase
	{
		protected float trackPos;

		protected void UpdateTransform ( UnityEngine.Transform t, float dt )
		{
		}

		public override void OnEnter ( FiniteStateMachine.ObjectBase self, float time )
		{
			UnityEngine.Debug.Log( self.GameObject.name+": GameStart.OnEnter" );
			Singleton<GameCamera>.Instance.Fader.FadeIn( 3f );
		}

		public override void OnExec ( FiniteStateMachine.ObjectBase self, float time )
		{
			UpdateTransform( self.GameObject.transform, Singleton<Game>.Instance.TimeSource.DeltaTime );

			if(TestGame.Instance.UI.State == StartQualifications.Instance ||
			   TestGame.Instance.UI.State == RacingState.Instance)
			{
				Singleton<GameCamera>.Instance.FSM.State = CameraStates.FollowClassic2State;
				CameraStates.FollowClassic2State.vehicle = CameraStates.FollowState.vehicle;
			}
		}

		public override void OnExit ( FiniteStateMachine.ObjectBase self, float time )
		{
			UnityEngine.Debug.Log( self.GameObject.name+": GameStart.OnExit" );
		}
	}
}
