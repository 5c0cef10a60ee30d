using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of track. Its transform sits at the start of the centreline, local Y along the track
/// and local X across it, so token space (longitudinal 0..1 from start to end, trasversal -1..1
/// from the -X edge to the +X edge) maps onto the piece.
/// </summary>
public class Token : MonoBehaviour
{
  public enum TokenType
  {
    Rect,
    Curve
  };

  public abstract class TokenDesc
  {
    public TokenDesc(float _width)
    {
      width = _width;
    }
    public abstract float Length { get; }
    public abstract void ToLocal(float longitudinal, float trasversal, out Vector3 position, out Vector3 tangent);
    public abstract void FromLocal(Vector3 position, out float longitudinal, out float trasversal);
    public float width;
  }

  /// <summary>
  /// A straight piece, length long.
  /// </summary>
  public class TokenRectDesc : TokenDesc
  {
    public TokenRectDesc(float _width, float _length) : base(_width)
    {
      length = _length;
    }
    public override float Length
    {
      get { return length; }
    }
    public override void ToLocal(float longitudinal, float trasversal, out Vector3 position, out Vector3 tangent)
    {
      position = new Vector3(trasversal * width * 0.5f, longitudinal * length, 0.0f);
      tangent = MathUtils.Vector3Forward;
    }
    public override void FromLocal(Vector3 position, out float longitudinal, out float trasversal)
    {
      longitudinal = position.y / length;
      trasversal = position.x / (width * 0.5f);
    }
    public float length;
  }

  /// <summary>
  /// An arc of the centreline's radius, arc radians long. A positive ver turns about +Z (from +Y
  /// towards -X), a negative one the other way.
  /// </summary>
  public class TokenCurveDesc : TokenDesc
  {
    public TokenCurveDesc(float _width, float _radius, float _arc, float _ver) : base(_width)
    {
      radius = _radius;
      arc = _arc;
      ver = _ver;
    }
    public override float Length
    {
      get { return radius * arc; }
    }
    public override void ToLocal(float longitudinal, float trasversal, out Vector3 position, out Vector3 tangent)
    {
      // The centre lies at (-side * radius, 0); trasversal +1 is outside on a positive turn.
      float side = (ver < 0.0f) ? -1.0f : 1.0f;
      float angle = longitudinal * arc;
      float r = radius + side * trasversal * width * 0.5f;
      position = new Vector3(-side * radius + r * side * Mathf.Cos(angle), r * Mathf.Sin(angle), 0.0f);
      tangent = new Vector3(-side * Mathf.Sin(angle), Mathf.Cos(angle), 0.0f);
    }
    public override void FromLocal(Vector3 position, out float longitudinal, out float trasversal)
    {
      float side = (ver < 0.0f) ? -1.0f : 1.0f;
      float x = position.x + side * radius;
      float angle = Mathf.Atan2(position.y, side * x);
      // Points past either end stay out of 0..1: the angle is measured around the arc's middle.
      if (angle < arc * 0.5f - Mathf.PI)
        angle += 2.0f * Mathf.PI;
      longitudinal = angle / arc;
      trasversal = side * (Mathf.Sqrt(x * x + position.y * position.y) - radius) / (width * 0.5f);
    }
    public float radius;
    public float arc;
    public float ver;
  }

  public string UniqueKey
  {
    get { return uniqueKey; }
  }
  public int UniqueId
  {
    get { return uniqueId; }
  }
  public TokenType Type
  {
    get { return type; }
  }
  /// <summary>
  /// Length of the centreline.
  /// </summary>
  public float Length
  {
    get { return desc.Length; }
  }
  public List<Token> Links
  {
    get { return links; }
  }
  public List<Token> PrevLinks
  {
    get { return prevLinks; }
  }
  public List<Token> NextLinks
  {
    get { return nextLinks; }
  }
  public bool IsTrackToken
  {
    get { return trackBranch != null; }
  }
  public TrackBranch TrackBranch
  {
    get { return trackBranch; }
    set { trackBranch = value; }
  }

  public void Setup(string _uniqueKey, TokenDesc _desc)
  {
    uniqueKey = _uniqueKey;
    uniqueId = uniqueIdCounter++;
    desc = _desc;
    type = (desc is TokenCurveDesc) ? TokenType.Curve : TokenType.Rect;

    // The token is found by its area: its level object takes the "tokens" category and bounds
    // around its edges, a little above and below.
    LevelObject levelObject = GetComponent<LevelObject>();
    if (null == levelObject.Cell)
      levelObject.Initialize();
    levelObject.Category = "tokens";

    Vector3 up = transform.TransformDirection(MathUtils.Vector3Up) * 2.0f;
    Bounds bounds = new Bounds(transform.position, Vector3.zero);
    for (int i = 0; i <= 8; ++i)
    {
      for (int edge = -1; edge <= 1; edge += 2)
      {
        Vector3 position;
        Vector3 tangent;
        TokenToWorld(i / 8.0f, edge, out position, out tangent);
        bounds.Encapsulate(position + up);
        bounds.Encapsulate(position - up);
      }
    }
    levelObject.Bounds = bounds;
  }

  public void TokenToWorld(float longitudinal, float trasversal, out Vector3 position, out Vector3 tangent)
  {
    Vector3 localPosition;
    Vector3 localTangent;
    desc.ToLocal(longitudinal, trasversal, out localPosition, out localTangent);
    position = transform.TransformPoint(localPosition);
    tangent = transform.TransformDirection(localTangent);
  }

  /// <summary>
  /// Height above the token is ignored; points off the token give values out of range.
  /// </summary>
  public void WorldToToken(Vector3 worldPos, out float longitudinal, out float trasversal)
  {
    desc.FromLocal(transform.InverseTransformPoint(worldPos), out longitudinal, out trasversal);
  }

  protected string uniqueKey = null;
  protected int uniqueId = 0;
  protected TokenDesc desc = null;
  protected TokenType type = TokenType.Rect;
  protected TrackBranch trackBranch = null;
  protected List<Token> links = new List<Token>();
  protected List<Token> prevLinks = new List<Token>();
  protected List<Token> nextLinks = new List<Token>();
  protected static int uniqueIdCounter = 0;
}
