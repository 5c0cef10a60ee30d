using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The level's tokens, linked and built into a track. The level (start/Scenes.cs) runs from the pit
/// fork 150 m behind the start line: straight200 (holding the start line), straight150, straight30,
/// four bends and straights back to the fork; the pit lane pitright, pitleft, pit30, pit120 (holding
/// the box line), pitleft, pitright rejoins at the start of straight30.
/// </summary>
public class TrackRules
{
	static Track Track
	{
		get { return RacingGame.Instance.Track; }
	}

	static string Names(List<Token> tokens)
	{
		List<string> names = tokens.ConvertAll(t => t.name.Substring(4, t.name.LastIndexOf('_') - 4));
		names.Sort();
		return string.Join(" ", names);
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void TokensLinkToTheTokensTouchingTheirEnds()
	{
		Level.Alone();
		Token fork = Level.Token("tok_straight270");
		Assert.Equal("pitright straight200", Names(fork.NextLinks));
		Assert.Equal("bend", Names(fork.PrevLinks));
		Token merge = Level.Token("tok_straight30");
		Assert.Equal("pitright straight150", Names(merge.PrevLinks));
		Assert.Equal("bend", Names(merge.NextLinks));
		// the pit lane leaves from the start of straight200: it touches it, though neither follows the other
		Token start = Level.Token("tok_straight200");
		Assert.Equal("pitright straight150 straight270", Names(start.Links));
		Assert.Equal("straight150", Names(start.NextLinks));
		Assert.Equal("straight270", Names(start.PrevLinks));
	}

	[Fact]
	public void GetTokenFindsTheTokenHoldingThePoint()
	{
		Level.Alone();
		TokensManager tokens = RacingGame.Instance.TokensManager;
		TokensManager.TokenHit hit;
		Assert.True(tokens.GetToken(Vector3.zero, out hit));
		Assert.StartsWith("tok_straight200", hit.token.name);
		Assert.Equal(0.75f, hit.longitudinal, 4);
		Assert.Equal(0.0f, hit.trasversal, 4);

		// the box line, on the pit lane 26.8 m beside the start line: the level widens tokens to 4
		// half-widths, so straight200 holds it too, and a search from there stops at it unless kept
		// to the pit lane's branch
		Vector3 box = new Vector3(26.8f, 0.0f, 0.0f);
		Token pit = Level.Token("tok_pit120");
		Assert.True(tokens.GetToken(box, Level.Token("tok_straight200"), out hit));
		Assert.StartsWith("tok_straight200", hit.token.name);
		Assert.True(tokens.GetToken(box, Level.Token("tok_straight200"), pit.TrackBranch, out hit));
		Assert.Same(pit, hit.token);

		Assert.False(tokens.GetToken(new Vector3(-200.0f, 0.0f, 0.0f), out hit));
	}

	[Fact]
	public void BuildMarksTheStartAndBoxBranchesFromTheRoot()
	{
		Level.Alone();
		Assert.Same(Track.Branches[0], Track.RootBranch);
		Assert.StartsWith("tok_straight200", Track.RootBranch.FirstToken.name);
		Assert.Equal(150.0f, Track.StartOffset, 3);
		Assert.Equal(1300.0f + 600.0f * Mathf.PI, Track.Length, 2);

		Dictionary<string, int> masks = new Dictionary<string, int> {
			{ "tok_straight200", 1 }, { "tok_bend", 1 }, { "tok_straight30", 1 }, { "tok_straight150", -1 },
			{ "tok_pitright", 2 }, { "tok_pitleft", 2 } };
		Assert.Equal(masks.Count, Track.Branches.Length);
		foreach (TrackBranch branch in Track.Branches)
			Assert.Equal(masks[branch.FirstToken.name.Substring(0, branch.FirstToken.name.LastIndexOf('_'))], branch.Mask);
	}

	[Fact]
	public void EvaluateAtCountsFromTheLineOfItsBranchAndWrapsOnceAroundTheLap()
	{
		Level.Alone();
		Vector3 position, tangent;
		Track.EvaluateAt(0.0f, 0.5f, out position, out tangent);
		Near(new Vector3(5.0f, 0.0f, 0.0f), position);
		Near(MathUtils.Vector3Forward, tangent);
		foreach (float at in new float[] { 60.0f, Track.Length + 60.0f, 60.0f - Track.Length })
		{
			Track.EvaluateAt(at, 0.0f, out position, out tangent);
			Near(new Vector3(0.0f, 60.0f, 0.0f), position);
		}

		// 40 m past the fork, on the main line or on the pit lane's first curve (radius 100, to the right)
		TrackBranch lap = Level.Token("tok_bend").TrackBranch;
		Track.EvaluateAt(lap, -110.0f, 0.0f, (int)Track.BranchFlags.Finish, out position, out tangent);
		Near(new Vector3(0.0f, -110.0f, 0.0f), position);
		Track.EvaluateAt(lap, -110.0f, 0.0f, (int)Track.BranchFlags.BoxFinish, out position, out tangent);
		Near(new Vector3(100.0f * (1.0f - Mathf.Cos(0.4f)), -150.0f + 100.0f * Mathf.Sin(0.4f), 0.0f), position);

		// the box branch counts from the box line
		Track.EvaluateAt(Level.Token("tok_pit120").TrackBranch, 0.0f, 0.0f, (int)Track.BranchFlags.BoxFinish, out position, out tangent);
		Near(LevelRoot.Instance.Root.Find(RacingGame.Instance.boxPosition).position, position);
	}
}
