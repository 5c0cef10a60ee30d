/*
 * BitmapFont maps characters to glyph images held in overlay batches, each with its own horizontal
 * offset and advance width. BitmapFontText uses such a font to lay out a string as a row of
 * overlays, one per drawable character. RenderText reuses an existing overlay where the glyph is
 * in the same batch, creates a new one otherwise, and hides leftover overlays instead of
 * destroying them. The Text and Position setters render at once; a font change only destroys the
 * overlays, and a color change only recolors them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BitmapFont
{
	public BitmapFont()
	{
		chars = new Dictionary<char, CharacterDesc>();
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so each character can be registered only once.
	/// </summary>
	public void AddCharacter( char c, int offset, int width, OverlaysBatch batch, Rect rect )
	{
		CharacterDesc desc;
		desc.offset = offset;
		desc.width = width;
		desc.batch = batch;
		desc.rect = rect;
		chars.Add( c, desc );
	}

	public bool HasCharacter( char c )
	{
		if ( chars.ContainsKey( c ) )
			return true;

		return false;
	}

	/// <summary>
	/// The glyph is drawn offset units left of the pen, and the pen advances by width from there.
	/// With position.x 100, offset 2 and width 12, the glyph starts at 98 and the next one at 110.
	/// </summary>
	public Overlay DrawCharacter( char c, Color color, ref Rect position )
	{
		CharacterDesc desc;
		if ( chars.TryGetValue( c, out desc ) )
		{
			Rect r = new Rect( position );
			r.x -= desc.offset;
			r.width = desc.rect.xMax - desc.rect.xMin;
			r.height = desc.rect.yMax - desc.rect.yMin;

			Overlay overlay = new Overlay( desc.batch, Matrix4x4.identity, r, desc.rect, color );

			position.x = r.x + desc.width;
			return overlay;
		}

		return null;
	}

	/// <summary>
	/// The overlay is reused only when the glyph is in the same batch. Otherwise null comes back
	/// and the pen is left unmoved, so the caller can draw again from the same spot.
	/// </summary>
	public Overlay DrawCharacter( Overlay overlay, char c, Color color, ref Rect position )
	{
		CharacterDesc desc;
		if ( chars.TryGetValue( c, out desc ) )
		{
			if ( overlay.Batch == desc.batch )
			{
				Rect r = new Rect( position );
				r.x -= desc.offset;
				r.width = desc.rect.xMax - desc.rect.xMin;
				r.height = desc.rect.yMax - desc.rect.yMin;

				overlay.ScreenRect = r;
				overlay.ImageRect = desc.rect;
				overlay.Color = color;

				position.x = r.x + desc.width;
				return overlay;
			}
		}

		return null;
	}

	#region Protected data

	protected struct CharacterDesc
	{
		public int offset;
		public int width;

		public OverlaysBatch batch;
		public Rect rect;
	}

	protected Dictionary<char, CharacterDesc> chars;

	#endregion
}

public class BitmapFontText
{
	public BitmapFontText()
	{
		font = null;
		color = Color.white;
		text = string.Empty;
		position = Vector2.zero;
		visible = true;

		overlays = new List<Overlay>();
	}

	public BitmapFont Font
	{
		get { return font; }
		set
		{
			// destroy old overlays
			foreach ( Overlay overlay in overlays )
				overlay.Destroy();

			overlays.Clear();

			font = value;
		}
	}

	public Color Color
	{
		get { return color; }
		set
		{
			color = value;

			// Need to set each overlay since it can come from different batches
			//
			foreach ( Overlay overlay in overlays )
				overlay.Color = color;
		}
	}

	public string Text
	{
		get { return text; }
		set
		{
			// Renders before storing, because RenderText takes the new value as an argument;
			// Position does the same.
			RenderText( position, value );
			text = value;
		}
	}

	public Vector2 Position
	{
		get { return position; }
		set
		{
			RenderText( value, text );
			position = value;
		}
	}

	public bool Visibility
	{
		get { return visible; }
		set
		{
			if ( visible != value )
			{
				visible = value;

				if ( value )
				{
					// Showing again re-renders the current text, which sets each used overlay
					// visible and keeps surplus ones hidden.
					RenderText( position, text );
				}
				else
				{
					foreach ( Overlay overlay in overlays )
						overlay.Visibility = false;
				}
			}
		}
	}

	protected void RenderText( Vector2 position, string text )
	{
		if ( null == font )
			return;

		// The pen starts at position with zero size; each draw sets the glyph size and moves x
		// forward.
		Rect rect = new Rect( position.x, position.y, 0, 0 );
		int i = 0;
		foreach ( char c in text )
		{
			// A character the font lacks is skipped.
			if ( !font.HasCharacter( c ) )
				continue;

			// i counts only drawn characters, so overlay i always matches the i-th drawable
			// character.
			if ( i >= overlays.Count )
			{
				Overlay overlay = font.DrawCharacter( c, color, ref rect );
				overlay.Visibility = visible;
				overlays.Add( overlay );
			}
			else
			{
				Overlay overlay = overlays[i];
				if ( null == font.DrawCharacter( overlay, c, color, ref rect ) )
				{
					// The glyph is in another batch: a new overlay there replaces this one.
					overlay.Destroy();
					overlay = overlays[i] = font.DrawCharacter( c, color, ref rect );
				}
				overlay.Visibility = visible;
			}

			i++;
		}

		// Overlays left over from a longer earlier text are hidden, not destroyed, so a later
		// longer text can reuse them.
		for ( int j = i; j < overlays.Count; j++ )
		{
			overlays[j].Visibility = false;
		}
	}

	public void Destroy()
	{
		foreach ( Overlay overlay in overlays )
			overlay.Destroy();

		overlays.Clear();
	}

	#region Protected data

	protected BitmapFont font;
	protected Color color;
	protected string text;
	protected Vector2 position;
	protected bool visible;
	protected List<Overlay> overlays;

	#endregion

}
