/*
 * Turns a scene's Token pieces into a lap-shaped track and maps world points and lap distances
 * onto them. TokensManager registers the scene's tokens and links them, either by numbered keys or
 * by which token each end point falls inside. It also finds the token under a world point with a
 * breadth-first search over those links. Track.Build needs tokens that are already registered and
 * linked. It cuts the links into branches that run between junctions, wires the branches together,
 * and works out the lap length and the start and box offsets. Track.EvaluateAt then turns a lap
 * distance into a point, stepping into neighbouring branches chosen by mask.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Object=UnityEngine.Object;
using Math = UnityEngine.Mathf;

public class Track
{
  /// <summary>
  /// Generic is -1, so every bit is set: a Generic branch shares a bit with any non-zero mask, and
  /// a Generic mask argument accepts any branch that isn't None.
  /// </summary>
  [Flags]
  public enum BranchFlags
  {
    None      = 0,
    Finish    = (1 << 0),
    BoxFinish = (1 << 1),
    Generic   = -1
  };

  private Track() {}
  public Track(Vector3 _startPos, Vector3 _boxPos)
  {
    startPos = _startPos;
    boxPos = _boxPos;
    branches = null;
    rootBranch = null;
  }
  public Vector3 StartPosition
  {
    get { return startPos; }
  }
  public TrackBranch[] Branches
  {
    get { return branches; }
  }
  public TrackBranch RootBranch
  {
    get { return rootBranch; }
  }
  public float StartOffset
  {
    get { return startOffset; }
  }
  public float BoxOffset
  {
    get { return boxOffset; }
  }
  public float Length
  {
    get { return length; }
  }
  /// <summary>
  /// Must run after tokens are linked. It fills branches, rootBranch, startOffset, boxOffset and
  /// length, which all stay unset until then.
  /// </summary>
  public void Build()
  {
    TokensManager tokensManager = RacingGame.Instance.TokensManager;
    TokensManager.TokenHit hit;
    // The returned bool is ignored, and a miss leaves hit null, so startPos must lie on a token or
    // hit.token throws.
    tokensManager.GetToken(startPos, out hit);

    Queue<BranchBuildInfo> queue = new Queue<BranchBuildInfo>();
    queue.Enqueue(new BranchBuildInfo(hit.token));
    // The root is the branch that begins at the token under startPos. All track positions are
    // measured along the branch chain that starts here.
    rootBranch = queue.Peek().branch;
    int branchesCount = 0;
    while (queue.Count > 0)
    {
      BranchBuildInfo info = queue.Dequeue();
      if (info.startToken.IsTrackToken) // already visited
        continue;
      branchesCount++;
      BuildRecursive(info.branch, info.startToken, tokensManager, queue);
    }
    // The array is sized from the first pass but filled by walking NextBranches from the root. It
    // relies on every built branch being reachable that way.
    branches = new TrackBranch[branchesCount];
    {
      // Setup links between track branches
      Queue<TrackBranch> queue2 = new Queue<TrackBranch>();
      queue2.Enqueue(rootBranch);
      branchesCount = 0;
      while (queue2.Count > 0)
      {
        TrackBranch currentBranch = queue2.Dequeue();
        if (!currentBranch.HasLinksDirty) // already visited
          continue;
        currentBranch.RefreshLinkedBranches();
        branches[branchesCount++] = currentBranch;
        foreach(TrackBranch nextBranch in currentBranch.NextBranches)
          if (nextBranch.HasLinksDirty)
            queue2.Enqueue(nextBranch);
      }
    }
    // Turns the start point's place on its token into a distance along the root branch; EvaluateAt
    // adds it to every lap position.
    startOffset = rootBranch.GetTrackPosition(rootBranch.FirstToken, hit.longitudinal);

    length = 0.0f;
    // The branches leading into the root close the lap, so the furthest end among them is the lap
    // length. For example, StartLength 80 plus Length 20 gives 100.
    foreach(TrackBranch prevBranch in rootBranch.PrevBranches)
      length = Math.Max(length, prevBranch.StartLength + prevBranch.Length);

    // debug fill
    foreach(TrackBranch branch in branches)
    {
      branch.DebugColor = new Color(0.0f, 0.0f, 0.5f);
      // Every branch is reset to Generic first, so only the branches tagged below carry Finish or
      // BoxFinish.
      branch.Mask = (int)(Track.BranchFlags.Generic);
      Debug.Log(String.Format("{0}-{1} -> {2}, {3}, {4} ({5})", branch.FirstToken.UniqueKey, branch.FirstToken.name, branch.LastToken.UniqueKey, branch.TokensCount, branch.StartLength, branch.Length));
      foreach(TrackBranch prevBranch in branch.PrevBranches)
        Debug.Log("Prev: " + prevBranch.LastToken.UniqueKey);
      foreach(TrackBranch nextBranch in branch.NextBranches)
        Debug.Log("Next: " + nextBranch.FirstToken.UniqueKey);
    }

    // setup start branch and the two previous ones
    tokensManager.GetToken(startPos, out hit);
    // The start branch and two generations of predecessors become Finish. Each of these must have
    // at least one previous branch, or PrevBranches[0] throws.
    hit.token.TrackBranch.Mask = (int)(Track.BranchFlags.Finish);
    hit.token.TrackBranch.DebugColor = new Color(0.5f, 0.0f, 0.0f);
    hit.token.TrackBranch.PrevBranches[0].Mask = (int)(Track.BranchFlags.Finish);
    hit.token.TrackBranch.PrevBranches[0].DebugColor = new Color(0.5f, 0.0f, 0.0f);
    hit.token.TrackBranch.PrevBranches[0].PrevBranches[0].Mask = (int)(Track.BranchFlags.Finish);
    hit.token.TrackBranch.PrevBranches[0].PrevBranches[0].DebugColor = new Color(0.5f, 0.0f, 0.0f);

    // get offset of the box position
    tokensManager.GetToken(boxPos, out hit);
    // The box point's distance is measured on whichever branch holds it, not on the root. A
    // BoxFinish branch swaps this in for startOffset in EvaluateAt.
    boxOffset = hit.token.TrackBranch.GetTrackPosition(hit.token, hit.longitudinal);
    hit.token.TrackBranch.Mask = (int)(Track.BranchFlags.BoxFinish);
    hit.token.TrackBranch.DebugColor = new Color(0.0f, 0.5f, 0.0f);
    hit.token.TrackBranch.PrevBranches[0].Mask = (int)(Track.BranchFlags.BoxFinish);
    hit.token.TrackBranch.PrevBranches[0].DebugColor = new Color(0.0f, 0.5f, 0.0f);

    Debug.Log(String.Format("track length: {0}, startOffset: {1}, boxOffset: {2}", length, startOffset, boxOffset));
  }
  /// <summary>
  /// Walks iteratively rather than recursively. It extends one branch through tokens with at most
  /// two links and hands each fork at a junction back to Build through the queue.
  /// </summary>
  protected void BuildRecursive(TrackBranch branch, Token startToken, TokensManager tokensManager, Queue<BranchBuildInfo> queue)
  {
    Token previous = null;
    Token current = startToken;

    bool complete = false;
    branch.BeginTokens(this);
    // build continues splines
    while(current.Links.Count <= 2)
    {
      branch.AddToken(current);
      complete = true;
      foreach (Token link in current.Links)
      {
        // Skipping previous stops the walk from stepping back onto the token it came from.
        if (!link.IsTrackToken && link != previous)
        {
          previous = current;
          current = link;
          complete = false;
          break;
        }
      }
      // No unvisited neighbour was found, so the run stops at a dead end or where it meets
      // existing track.
      if (complete)
        break;
    }
    if (complete)
    {
      branch.EndTokens();
      return;
    }
    // The junction token itself is closed into this branch as its last token.
    branch.AddToken(current);
    branch.EndTokens();

    // close splines, start new branch for them
    foreach (Token link in current.NextLinks)
    {
      if (previous == link)
        continue;
      if (link.IsTrackToken) // already part of a branch
        continue;
      queue.Enqueue(new BranchBuildInfo(link));
    }
  }
  /// <summary>
  /// Maps a lap distance to a point with a transverse offset. It is first shifted by the start or
  /// box offset and then made local to firstBranch. Overshoot on either side moves into the first
  /// neighbour whose Mask shares a bit with mask.
  /// </summary>
  public Token EvaluateAt(TrackBranch firstBranch, float trackPos, float trasversal, int mask, out Vector3 pos, out Vector3 tang)
  {
    float offset = (firstBranch.Mask == (int)(Track.BranchFlags.BoxFinish)) ? boxOffset : startOffset;

    // Each wrap adds or subtracts length only once, so the value ends up in [0, length] only when
    // it started within one lap of that range.
    float adjustedTrackPos = trackPos + offset;
    adjustedTrackPos = adjustedTrackPos < 0.0f ?
      (adjustedTrackPos + length) : (adjustedTrackPos > length ?
        (adjustedTrackPos - length) : adjustedTrackPos);
    adjustedTrackPos -= firstBranch.StartLength;
    adjustedTrackPos = adjustedTrackPos < 0.0f ?
      (adjustedTrackPos + length) : (adjustedTrackPos > length ?
        (adjustedTrackPos - length) : adjustedTrackPos);

    // After the wraps this is only negative when the position was more than a lap below zero.
    if (adjustedTrackPos < 0.0f) // goto the previous branch
    {
      foreach (TrackBranch prevBranch in firstBranch.PrevBranches)
      {
        if ((prevBranch.Mask & mask) == 0)
          continue;
        offset = (prevBranch.Mask == (int)(Track.BranchFlags.BoxFinish)) ? boxOffset : startOffset;
        // The position is re-expressed so that, in the recursive call, adding the offset and
        // subtracting prevBranch.StartLength leaves Length plus the negative overshoot.
        return EvaluateAt(prevBranch, prevBranch.StartLength + prevBranch.Length + adjustedTrackPos - offset, trasversal, mask, out pos, out tang);
      }
    }
    else if (adjustedTrackPos > firstBranch.Length) // goto the next branch
    {
      foreach (TrackBranch nextBranch in firstBranch.NextBranches)
      {
        if ((nextBranch.Mask & mask) == 0)
          continue;
        offset = (nextBranch.Mask == (int)(Track.BranchFlags.BoxFinish)) ? boxOffset : startOffset;
        // Example: length 100, startOffset 10, firstBranch StartLength 0 and Length 40, trackPos
        // 35. That gives 45, overshoot 5, next StartLength 40. Passing 40+5-10=35 gives 35+10-40=5
        // inside the next branch.
        return EvaluateAt(nextBranch, nextBranch.StartLength + (adjustedTrackPos - firstBranch.Length) - offset, trasversal, mask, out pos, out tang);
      }
    }
    // Also reached when no neighbour matches mask; the current branch then gets a position outside
    // its own length.
    return firstBranch.EvaluateAt(adjustedTrackPos, trasversal, out pos, out tang);
  }
  public Token EvaluateAt(float trackPos, float trasversal, int mask, out Vector3 pos, out Vector3 tang)
  {
    return EvaluateAt(rootBranch, trackPos, trasversal, mask, out pos, out tang);
  }
  public Token EvaluateAt(float trackPos, float trasversal, out Vector3 pos, out Vector3 tang)
  {
    return EvaluateAt(rootBranch, trackPos, trasversal, (int)(BranchFlags.Generic), out pos, out tang);
  }
  /// <summary>
  /// Pairs a new, empty branch with the token it will start from while it waits in Build's queue.
  /// </summary>
  protected class BranchBuildInfo
  {
    private BranchBuildInfo() {}
    public BranchBuildInfo(Token _startToken)
    {
      branch = new TrackBranch();
      startToken = _startToken;
    }
    public TrackBranch branch;
    public Token startToken;
  }
  protected Vector3 startPos;
  protected Vector3 boxPos;
  protected TrackBranch[] branches;
  protected TrackBranch rootBranch;
  protected float startOffset;
  protected float boxOffset;
  protected float length;
}
public class TokensManager
{
  /// <summary>
  /// The range test in GetTokens treats longitudinal 0..1 as along the token and trasversal -1..1
  /// as across it.
  /// </summary>
  public class TokenHit
  {
    public Vector3 position = Vector3.zero;
    public Vector3 tangent = Vector3.zero;
    public Token token = null;
    public float longitudinal = 0.0f;
    public float trasversal = 0.0f;
  }

  public TokensManager() {}
  public Dictionary<string, Token> Tokens
  {
    get { return tokens; }
  }
  public Dictionary<string, Token.TokenDesc> TokensDesc
  {
    get { return tokensDesc; }
  }
  public float LongitudinalExt
  {
    get { return longitudinalExt; }
    set { longitudinalExt = value; }
  }
  public float TrasversalExt
  {
    get { return trasversalExt; }
    set { trasversalExt = value; }
  }
  /// <summary>
  /// Dictionary.Add throws on a repeated prefix. Descriptions must be added before Initialize,
  /// which matches names against them.
  /// </summary>
  public void AddTokenDesc(string prefix, Token.TokenDesc desc)
  {
    tokensDesc.Add(prefix, desc);
  }
  public void Initialize()
  {
    Token[] tokens = Object.FindObjectsOfType(typeof(Token)) as Token[];
    foreach (Token token in tokens)
    {
      // Skips the first four characters of the object name, then takes the text up to the first
      // underscore as the prefix. A name without an underscore makes Substring throw.
      string name = token.gameObject.name.Substring(4);
      string prefix = name.Substring(0, name.IndexOf("_"));
      bool found = false;
      foreach (KeyValuePair<string, Token.TokenDesc> pair in tokensDesc)
      {
        if (prefix == pair.Key)
        {
          string uniqueKey = RacingGame.Instance.GetTokenUniqueKey(token.gameObject.name, pair.Key);
          token.Setup(uniqueKey, pair.Value);
          found = true;
          break;
        }
      }
      DebugUtils.Assert(found, "Unknown token type: \"{0}\"", name);
      // Tokens are keyed by their unique key, so two tokens with the same key make Add throw.
      this.tokens.Add(token.UniqueKey, token);
    }
    // Linking comes last because it needs every token registered and set up.
    RacingGame.Instance.LinkTokens();
  }

  /// <summary>
  /// Links tokens as a ring by the number at the end of the key, expecting keys t_1 to t_N with N
  /// equal to the token count.
  /// </summary>
  public void AutoLinkByKey()
  {
    foreach (var p in tokens)
    {
      // This will not work if we have more than 99 tokens per track
      string num = p.Key.Substring(p.Key.Length - 2).TrimStart('_');
      // For example, "t_7" becomes "_7" and then 7, and "t_12" becomes 12.
      int tokenNumber = int.Parse(num, CultureInfo.InvariantCulture);
      Token prevToken;
      // Token 1's predecessor wraps to the last number and the last token's successor wraps to
      // t_1. A missing key leaves null, which is still added.
      if (tokenNumber == 1)
      {
        tokens.TryGetValue("t_" + tokens.Count, out prevToken);
      }
      else
      {
        tokens.TryGetValue("t_" + (tokenNumber - 1), out prevToken);
      }
      Token nextToken;
      if (tokens.Count == tokenNumber)
      {
        tokens.TryGetValue("t_1", out nextToken);
      }
      else
      {
        tokens.TryGetValue("t_" + (tokenNumber + 1), out nextToken);
      }
      p.Value.Links.Clear();
      p.Value.Links.Add(nextToken);
      p.Value.Links.Add(prevToken);
      p.Value.PrevLinks.Add(prevToken);
      p.Value.NextLinks.Add(nextToken);
    }
  }

  public void AutoLinkByPosition()
  {
    AutoLinkByPosition(0.0001f, 0.0001f, 0.00135f);
  }

  /// <summary>
  /// Links tokens by geometry. Each token's far end and near end are tested against every other
  /// token, and the hit's longitudinal value decides next or previous.
  /// </summary>
  public void AutoLinkByPosition(float searchExt, float straightEndExt, float curveEndExt)
  {
    Dictionary<string, List<Token>> nearLinks = new Dictionary<string, List<Token>>();
    Dictionary<string, List<Token>> prevLinks = new Dictionary<string, List<Token>>();
    Dictionary<string, List<Token>> nextLinks = new Dictionary<string, List<Token>>();
    foreach (Token token in tokens.Values)
    {
      token.Links.Clear();
      token.PrevLinks.Clear();
      token.NextLinks.Clear();
      nearLinks.Add(token.UniqueKey, new List<Token>());
      prevLinks.Add(token.UniqueKey, new List<Token>());
      nextLinks.Add(token.UniqueKey, new List<Token>());
    }

    foreach (Token token in tokens.Values)
    {
      // Results are kept in side lists, and every Links list stays empty until the end. That way
      // each GetToken below only tests otherToken itself instead of searching outward through
      // links.
      List<Token> near = nearLinks[token.UniqueKey];
      List<Token> prev = prevLinks[token.UniqueKey];
      List<Token> next = nextLinks[token.UniqueKey];

      // Widens the shared longitudinal tolerance used by GetTokens while searching. Any value set
      // earlier through LongitudinalExt is lost.
      longitudinalExt = searchExt;

      Vector3 position;
      Vector3 tangent;
      // World point at the far end of the token (longitudinal 1) on its centre line.
      token.TokenToWorld(1.0f, 0.0f, out position, out tangent);
      foreach (Token otherToken in tokens.Values)
      {
        if (token == otherToken)
          continue;
        // End tolerance: curveEndExt for curves and straightEndExt otherwise, compared against the
        // hit's longitudinal value.
        float endExt = (token.Type == Token.TokenType.Curve) ? curveEndExt : straightEndExt;
        TokenHit result;
        if(GetToken(position, otherToken, out result))
        {
          near.Add(result.token);
          // The far end landing near the other token's start makes that token a successor.
          if (result.longitudinal <= endExt)
            next.Add(result.token);
        }
      }
      token.TokenToWorld(0.0f, 0.0f, out position, out tangent);
      foreach (Token otherToken in tokens.Values)
      {
        if (token == otherToken)
          continue;
        float endExt = (token.Type == Token.TokenType.Curve) ? curveEndExt : straightEndExt;
        TokenHit result;
        if(GetToken(position, otherToken, out result))
        {
          near.Add(result.token);
          // The near end landing near the other token's end makes it a predecessor.
          if (result.longitudinal >= 1.0f - endExt)
            prev.Add(result.token);
        }
      }
      if (near.Count < 2) Debug.Log("missed links: " + token.UniqueKey);
      if (near.Count > 2) Debug.Log("extra links: " + token.UniqueKey + " (" + near.Count + ")");
    }
    // Restores the field's initial tolerance so later point queries are not widened.
    longitudinalExt = MathUtils.Epsilon;
    foreach (Token token in tokens.Values)
    {
      List<Token> near = nearLinks[token.UniqueKey];
      List<Token> prev = prevLinks[token.UniqueKey];
      List<Token> next = nextLinks[token.UniqueKey];
      // Everything near either end goes to Links, start-end hits go to PrevLinks, and far-end hits
      // go to NextLinks.
      foreach (Token lt in near)
        token.Links.Add(lt);
      foreach (Token lt in prev)
        token.PrevLinks.Add(lt);
      foreach (Token lt in next)
        token.NextLinks.Add(lt);
    }
  }

  public bool GetToken(Vector3 worldPos, out TokenHit hitInfo)
  {
    return GetToken(worldPos, null, out hitInfo);
  }
  public bool GetToken(Vector3 worldPos, Token startToken, out TokenHit hitInfo)
  {
    return GetToken(worldPos, startToken, null, out hitInfo);
  }
  /// <summary>
  /// Returns the first hit in search order. hitInfo is null and the result false when nothing
  /// matches.
  /// </summary>
  public bool GetToken(Vector3 worldPos, Token startToken, TrackBranch trackBranch, out TokenHit hitInfo)
  {
    TokenHit[] results = GetTokens(worldPos, startToken, trackBranch, true);
    if (results.Length > 0)
    {
      hitInfo = results[0];
      return true;
    }
    hitInfo = null;
    return false;
  }
  public TokenHit[] GetTokens(Vector3 worldPos)
  {
    return GetTokens(worldPos, null);
  }
  public TokenHit[] GetTokens(Vector3 worldPos, Token startToken)
  {
    return GetTokens(worldPos, startToken, null, false);
  }
  /// <summary>
  /// Breadth-first search over Links from startToken. It collects every reachable token whose local
  /// coordinates contain worldPos within the tolerances, optionally only from one branch.
  /// </summary>
  public TokenHit[] GetTokens(Vector3 worldPos, Token startToken, TrackBranch trackBranch, bool exitAtFirstHit)
  {
    if (null == startToken)
    {
      if (trackBranch == null)
      {
        // With no start token or branch, it starts from the first level object that the "tokens"
        // query returns for a zero-size box at worldPos. Failing that, it uses the first of all of
        // them, which throws if there are none.
        LevelObject[] results = Singleton<LevelRoot>.Instance.Query(new Bounds(worldPos, Vector3.zero), "tokens");
        if (results.Length > 0)
          startToken = results[0].gameObject.GetComponent<Token>();
        else
          startToken = Singleton<LevelRoot>.Instance.Query("tokens")[0].gameObject.GetComponent<Token>();
      }
      else
      {
        startToken = trackBranch.FirstToken;
      }
    }

    List<TokenHit> tokens = new List<TokenHit>();
    // Kept sorted so BinarySearch works. ~index is the insertion point it returns for a missing
    // id.
    List<int> visitedTokens = new List<int>();
    Queue<Token> queue = new Queue<Token>();
    queue.Enqueue(startToken);
    visitedTokens.Add(startToken.UniqueId);
    while (queue.Count > 0)
    {
      TokenHit hit = new TokenHit();
      hit.token = queue.Dequeue();
      hit.token.WorldToToken(worldPos, out hit.longitudinal, out hit.trasversal);
      // The token's own bounds are widened on each side by longitudinalExt and trasversalExt. A
      // branch filter of null accepts any token.
      if (hit.longitudinal >= -longitudinalExt && hit.longitudinal <= 1 + longitudinalExt && hit.trasversal >= -1 - trasversalExt && hit.trasversal <= 1 + trasversalExt &&
        (hit.token.TrackBranch == trackBranch || trackBranch == null))
      {
        hit.token.TokenToWorld(hit.longitudinal, hit.trasversal, out hit.position, out hit.tangent);
        tokens.Add(hit);
        if (exitAtFirstHit)
          break;
      }
      // Neighbours are queued even after a miss, so the whole connected set of tokens can be
      // searched.
      foreach (Token token in hit.token.Links)
      {
        int index = visitedTokens.BinarySearch(token.UniqueId);
        if (index < 0)
        {
          queue.Enqueue(token);
          visitedTokens.Insert(~index, token.UniqueId);
        }
      }
    }
    return tokens.ToArray();
  }
  protected Dictionary<string, Token.TokenDesc> tokensDesc = new Dictionary<string, Token.TokenDesc>();
  protected Dictionary<string, Token> tokens = new Dictionary<string, Token>();
  /// <summary>
  /// Shared tolerances that GetTokens adds beyond a token's 0..1 and -1..1 bounds.
  /// </summary>
  protected float longitudinalExt = MathUtils.Epsilon;
  protected float trasversalExt = MathUtils.Epsilon;
}
