using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's checklines. Each CheckLine registers itself here and, every physics step, sends
/// OnCheckLine with a Message to the level objects of its layers that crossed it.
/// </summary>
public class ChecklinesManager
{
	public class Message
	{
		public Message( CheckLine _checkline, bool _front )
		{
			checkline = _checkline;
			front = _front;
		}

		public CheckLine checkline;
		// true when crossed forward, from behind the line to its front
		public bool front;
	}

	protected static List<CheckLine> checklines = new List<CheckLine>();

	public static List<CheckLine> Checklines
	{
		get { return checklines; }
	}
}
