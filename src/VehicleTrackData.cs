using UnityEngine;

/// <summary>
/// Where the car is on the track, found through the TokensManager every physics step. Tracking
/// ignores BranchesMask, so the car is found in the pit lane too; the mask only routes the AI.
/// </summary>
public class VehicleTrackData : MonoBehaviour
{
	protected Token token = null;
	protected TrackBranch trackBranch = null;
	protected float longitudinal = 0.0f;
	protected float trasversal = 0.0f;
	protected float trackPosition = 0.0f;
	protected Vector3 tokenTangent = Vector3.zero;
	protected Vector3 ground = Vector3.zero;
	protected int branchesMask = (int)Track.BranchFlags.Generic;

	#region Properties
	public Token Token { get { return token; } }
	public TrackBranch TrackBranch { get { return trackBranch; } }
	/// <summary>0..1 along the token.</summary>
	public float Longitudinal { get { return longitudinal; } }
	/// <summary>-1..1 across the token.</summary>
	public float Trasversal { get { return trasversal; } }
	/// <summary>Distance along the lap from the start line (from the box line on the pit branch).</summary>
	public float TrackPosition { get { return trackPosition; } }
	public Vector3 TokenTangent { get { return tokenTangent; } }
	/// <summary>The track surface point under the car.</summary>
	public Vector3 Ground { get { return ground; } }

	public int BranchesMask
	{
		get { return branchesMask; }
		set { branchesMask = value; }
	}
	#endregion

	void FixedUpdate()
	{
		Vector3 position = transform.position;
		TokensManager.TokenHit best = null;

		// The token the car is on is kept while the car stays within its edges; otherwise every
		// token containing the car is looked at and the one nearest its centreline wins.
		if( token != null )
		{
			float l, t;
			token.WorldToToken( position, out l, out t );
			if( l >= 0.0f && l <= 1.0f && Mathf.Abs( t ) <= 1.0f )
			{
				best = new TokensManager.TokenHit();
				best.token = token;
				best.longitudinal = l;
				best.trasversal = t;
				token.TokenToWorld( l, t, out best.position, out best.tangent );
			}
		}
		if( best == null )
		{
			foreach( TokensManager.TokenHit hit in RacingGame.Instance.TokensManager.GetTokens( position, token, null, false ) )
			{
				if( best == null || Mathf.Abs( hit.trasversal ) < Mathf.Abs( best.trasversal ) )
					best = hit;
			}
			if( best == null )
				return;
		}

		token = best.token;
		trackBranch = token.TrackBranch;
		longitudinal = best.longitudinal;
		trasversal = best.trasversal;
		tokenTangent = best.tangent;
		ground = best.position;

		// As Track.EvaluateAt counts it: from the start line, or from the box line on the box branch.
		Track track = RacingGame.Instance.Track;
		float offset = ( trackBranch.Mask == (int)Track.BranchFlags.BoxFinish ) ? track.BoxOffset : track.StartOffset;
		trackPosition = Mathf.Repeat( trackBranch.GetTrackPosition( token, longitudinal ) - offset, track.Length );
	}
}
