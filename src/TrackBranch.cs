using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A run of tokens between junctions. Positions on it are track distances: StartLength is the
/// distance from the start of the root branch to the start of this one.
/// </summary>
public class TrackBranch
{
  public TrackBranch() {}
  public Token FirstToken
  {
    get { return tokens[0]; }
  }
  public Token LastToken
  {
    get { return tokens[tokens.Count - 1]; }
  }
  public int TokensCount
  {
    get { return tokens.Count; }
  }
  public float StartLength
  {
    get { return startLength; }
  }
  public float Length
  {
    get { return length; }
  }
  public int Mask
  {
    get { return mask; }
    set { mask = value; }
  }
  public Color DebugColor
  {
    get { return debugColor; }
    set { debugColor = value; }
  }
  public List<TrackBranch> PrevBranches
  {
    get { return prevBranches; }
  }
  public List<TrackBranch> NextBranches
  {
    get { return nextBranches; }
  }
  public bool HasLinksDirty
  {
    get { return linksDirty; }
  }
  public void BeginTokens(Track track)
  {
    tokens.Clear();
    linksDirty = true;
  }
  public void AddToken(Token token)
  {
    tokens.Add(token);
    token.TrackBranch = this;
  }
  public void EndTokens()
  {
    offsets = new float[tokens.Count];
    length = 0.0f;
    for (int i = 0; i < tokens.Count; ++i)
    {
      offsets[i] = length;
      length += tokens[i].Length;
    }
  }
  /// <summary>
  /// Links this branch to the branches of the tokens before its first token and after its last.
  /// Track.Build calls it breadth-first from the root, so the first previous branch already
  /// refreshed gives where this one starts; the root starts at 0.
  /// </summary>
  public void RefreshLinkedBranches()
  {
    prevBranches.Clear();
    foreach (Token token in FirstToken.PrevLinks)
      prevBranches.Add(token.TrackBranch);
    nextBranches.Clear();
    foreach (Token token in LastToken.NextLinks)
      nextBranches.Add(token.TrackBranch);

    startLength = 0.0f;
    foreach (TrackBranch prevBranch in prevBranches)
    {
      if (!prevBranch.linksDirty)
      {
        startLength = prevBranch.startLength + prevBranch.length;
        break;
      }
    }
    linksDirty = false;
  }
  public float GetTrackPosition(Token token, float longitudinal)
  {
    return startLength + offsets[tokens.IndexOf(token)] + longitudinal * token.Length;
  }
  /// <summary>
  /// The point at branchPos along the branch (0..Length) and trasversal across it; positions
  /// before or past the branch are carried on from its first or last token.
  /// </summary>
  public Token EvaluateAt(float branchPos, float trasversal, out Vector3 pos, out Vector3 tang)
  {
    int index = 0;
    while (index < tokens.Count - 1 && branchPos > offsets[index + 1])
      ++index;
    Token token = tokens[index];
    token.TokenToWorld((branchPos - offsets[index]) / token.Length, trasversal, out pos, out tang);
    return token;
  }
  protected List<Token> tokens = new List<Token>();
  protected float[] offsets = null;
  protected float startLength = 0.0f;
  protected float length = 0.0f;
  protected int mask = (int)(Track.BranchFlags.Generic);
  protected Color debugColor = Color.white;
  protected List<TrackBranch> prevBranches = new List<TrackBranch>();
  protected List<TrackBranch> nextBranches = new List<TrackBranch>();
  protected bool linksDirty = true;
}
