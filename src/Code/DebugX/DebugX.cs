/*
 * Sends debug output through a team filter. Each log or draw call names a Team, and it reaches the
 * Unity console or scene view only when every bit of that team is set in
 * GameManager.Instance.TeamMember, or when the team is All. Text calls wrap the message in
 * rich-text color tags, taken from GetTeamColorString or built from an explicit Color. Draw calls
 * take their color from GetTeamColor. With no game manager, every log prints and every draw call
 * draws.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using LuckyTower;
using UnityEngine;

public static class DebugX
{
	/// <summary>
	/// Each member holds one distinct bit, so teams can be OR-ed into one mask. Bit 11 is on the
	/// last member, while bits 12 to 17 are on the line above, so a new value must pick an unused
	/// bit rather than follow the listing order.
	/// </summary>
	[Flags]
	public enum Team
	{
		All = 1 << 0, // 1 << 0 is a shortcut for 1
		Belrorix = 1 << 1, // 1 << 1 is a shortcut for 2
		Braretra = 1 << 2, // 1 << 2 is a shortcut for 4
		Obvodex = 1 << 3,  // 1 << 3 is a shortcut for 8
		Jalvonix = 1 << 4,  // 1 << 4 is a shortcut for 16
		Syrelia = 1 << 5,  // 1 << 5 is a shortcut for 32
		Zalmerex = 1 << 6, // 1 << 6 is a shortcut for 64
		Torberio = 1 << 7,  // 1 << 7 is a shortcut for 128
		Welrorex = 1 << 8, // 1 << 8 is a shortcut for 256
		Zalsavel = 1 << 9, // 1 << 9 is a shortcut for 512
		Ixsafen = 1 << 10, // 1 << 10 is a shortcut for 1024
		Josua = 1 << 12, Bene = 1 << 13, Justus = 1 << 14, Valrazo = 1 << 15, Laura = 1 << 16, Emil = 1 << 17,
		Galnefen = 1 << 11 // Put new team members above this line.
	}

	/// <summary>
	/// The message is wrapped in the team's opening tag and a closing &lt;/color&gt;. HasFlag is
	/// true only when every bit of name is also in TeamMember: with TeamMember 2|4, a name of 2
	/// prints and 2|8 does not. Without a game manager the mask can't be read, so the message
	/// always prints in the All color.
	/// </summary>
	public static void Log(string text, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.Log(GetTeamColorString(Team.All) + text + "</color>", obj);
			return;
		}

		// This will print the text if ONE of the teams is selected as the Team member - you can filter different members and even multiple members at once.
		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.Log(GetTeamColorString(name) + text + "</color>", obj);
	}

	/// <summary>
	/// Logs each lambda as "name: value", joined by " / ". A captured reference-type field or
	/// property gives a MemberExpression body. A value-type member is boxed to object, so its body
	/// is a UnaryExpression conversion whose operand holds the member. Example: Log(() =&gt; hp, ()
	/// =&gt; label) with hp 3 and label "door" prints "hp: 3 / label: door". Each expression is
	/// compiled and invoked once per call.
	/// </summary>
	public static void Log(params Expression<Func<object>>[] values)
	{
		StringBuilder _log = new StringBuilder();

		for (int i = 0; i < values.Length; i++)
		{
			_log.Append(
				$"{(values[i].Body is MemberExpression ? ((MemberExpression)values[i].Body).Member.Name : (((UnaryExpression)values[i].Body).Operand as MemberExpression)?.Member.Name)}: {values[i].Compile().Invoke()}"
			);

			if (values.Length != 0)
			{
				if (i < values.Length - 1)
				{
					_log.Append(" / ");
				}
			}
		}

		Log(_log.ToString(), Team.All, null);
	}

	/// <summary>
	/// Uses the same filter as the team overload, but the tag holds color as a six-digit hex RGB
	/// string, so alpha is dropped.
	/// </summary>
	public static void Log(string text, Color color, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.Log("<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>", obj);
			return;
		}

		// This will print the text if ONE of the teams is selected as the Team member - you can filter different members and even multiple members at once.
		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.Log("<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>", obj);
	}

	public static void LogWarning(string text, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.LogWarning("<i>" + GetTeamColorString(Team.All) + text + "</color></i>", obj);
			return;
		}

		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.LogWarning("<i>" + GetTeamColorString(name) + text + "</color></i>", obj);
	}

	/// <summary>
	/// With a game manager the explicit color is used; without one the message falls back to the
	/// All color tag. The error overload below does the same.
	/// </summary>
	public static void LogWarning(string text, Color color, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.LogWarning("<i>" + GetTeamColorString(Team.All) + text + "</color></i>", obj);
			return;
		}

		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.LogWarning("<i><color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color></i>", obj);
	}

	public static void LogError(string text, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.LogError("<b>" + GetTeamColorString(Team.All) + text + "</color></b>", obj);
			return;
		}

		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.LogError("<b>" + GetTeamColorString(name) + text + "</color></b>", obj);
	}

	public static void LogError(string text, Color color, Team name = Team.All, UnityEngine.Object obj = null)
	{
		if (!GameManager.Instance)
		{
			Debug.LogError("<b>" + GetTeamColorString(Team.All) + text + "</color></b>", obj);
			return;
		}

		if (GameManager.Instance.TeamMember.HasFlag(name) || name == Team.All)
			Debug.LogError("<b><color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color></b>", obj);
	}

	/// <summary>
	/// Uses suffix as leading text, and each element adds "value separator ". Remove then cuts the
	/// trailing space, separator and space before appendix is added, so [1, 2] with the defaults
	/// gives "1 - 2". This overload skips the team filter and the color tags.
	/// </summary>
	public static void Log<T>(T[] array, char separator = '-', string suffix = "", string appendix = "")
	{
		foreach (T value in array)
		{
			suffix += $"{value} {separator} ";
		}
		suffix = suffix.Remove(suffix.Length - 3);
		suffix += appendix;

		UnityEngine.Debug.Log(suffix);
	}

	/// <summary>
	/// An empty list logs a notice and returns before reaching the array overload.
	/// </summary>
	public static void Log<T>(System.Collections.Generic.List<T> list, char separator = '-', string suffix = "", string appendix = "")
	{
		if (list.Count == 0)
		{
			DebugX.Log("EMPTY LIST!");
			return;
		}

		Log<T>(list.ToArray(), separator, suffix, appendix);
	}

	// maybe some DEBUG visualisation
	public static void DrawCircle(Vector3 center, float radius, Team name = Team.All, int segments = 16, float duration = 1)
	{
		DrawCircle(center, radius, GetTeamColor(name), name, segments, duration);
	}

	/// <summary>
	/// Approximates the circle with straight segments in the XY plane, always at z 0 whatever
	/// center.z is. With 16 segments each step is 22.5 degrees, so the last line ends at 360 and
	/// closes the loop. Zero segments draws nothing.
	/// </summary>
	public static void DrawCircle(Vector3 center, float radius, Color color, Team name = Team.All, int segments = 16, float duration = 1)
	{
		if (GameManager.Instance && !GameManager.Instance.TeamMember.HasFlag(name) && name != Team.All)
			return;

		float angleStep = 360f / segments;
		for (int i = 0; i < segments; i++)
		{
			float angle1 = Mathf.Deg2Rad * i * angleStep;
			float angle2 = Mathf.Deg2Rad * (i + 1) * angleStep;

			Vector3 point1 = new Vector3(center.x + radius * Mathf.Cos(angle1), center.y + radius * Mathf.Sin(angle1), 0);
			Vector3 point2 = new Vector3(center.x + radius * Mathf.Cos(angle2), center.y + radius * Mathf.Sin(angle2), 0);

			Debug.DrawLine(point1, point2, color, duration);
		}
	}

	public static void DrawBox(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, Team name = Team.All, float duration = 1)
	{
		DrawBox(origin, size, angle, direction, distance, GetTeamColor(name), name, duration);
	}

	/// <summary>
	/// Each corner offset is rotated by angle degrees around z and then added to origin. The loop
	/// draws each edge to the next corner, with the modulo wrapping corner 3 back to 0, and a line
	/// from each corner to origin.
	/// </summary>
	public static void DrawBox(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, Color color, Team name = Team.All, float duration = 1)
	{
		if (GameManager.Instance && !GameManager.Instance.TeamMember.HasFlag(name) && name != Team.All)
			return;

		Quaternion rotation = Quaternion.Euler(0, 0, angle);
		Vector2[] vertex = new Vector2[4] { origin, origin, origin, origin };

		vertex[0] = origin + (Vector2)(rotation * new Vector2(-size.x / 2, -size.y / 2)); // unrotated: new Vector2(origin.x - size.x / 2, origin.y - size.y / 2);
		vertex[1] = origin + (Vector2)(rotation * new Vector2(size.x / 2, -size.y / 2)); // unrotated: new Vector2(origin.x + size.x / 2, origin.y - size.y / 2);
		vertex[2] = origin + (Vector2)(rotation * new Vector2(size.x / 2, size.y / 2)); // unrotated: new Vector2(origin.x + size.x / 2, origin.y + size.y / 2);
		vertex[3] = origin + (Vector2)(rotation * new Vector2(-size.x / 2, size.y / 2)); // unrotated: new Vector2(origin.x - size.x / 2, origin.y + size.y / 2);

		for (int i = 0; i < vertex.Length; i++)
		{
			int j = (i + 1) % vertex.Length;
			Debug.DrawLine(vertex[i], vertex[j], color, duration);
			Debug.DrawLine(vertex[i], origin, color, duration);
		}

		// Two unrotated rays start on the side facing away from direction.x (Mathf.Sign gives 1
		// for 0) and run distance plus half the width. Example: origin (0,0), size (2,1),
		// direction right and distance 3 start the rays at (-1, ±0.5), with length 4, ending at x
		// 3.
		DrawRay(origin + Vector2.left * Mathf.Sign(direction.x) * (size.x / 2) + Vector2.up * (size.y / 2), direction, distance + size.x / 2, color, duration, name);
		DrawRay(origin + Vector2.left * Mathf.Sign(direction.x) * (size.x / 2) - Vector2.up * (size.y / 2), direction, distance + size.x / 2, color, duration, name);
	}

	public static void DrawRay(Vector2 origin, Vector2 direction, float distance, float duration = 0, Team name = Team.All)
	{
		DrawRay(origin, direction, distance, GetTeamColor(name), duration, name);
	}

	/// <summary>
	/// direction is normalized, so only distance sets the length, and a zero direction gives a
	/// zero-length ray.
	/// </summary>
	public static void DrawRay(Vector2 origin, Vector2 direction, float distance, Color color, float duration = 0, Team name = Team.All)
	{
		if (GameManager.Instance && !GameManager.Instance.TeamMember.HasFlag(name) && name != Team.All)
			return;

		Debug.DrawRay(origin, direction.normalized * distance, color, duration);
	}

	/// <summary>
	/// Returns only the opening tag. A mask of several teams matches no case and falls to white, as
	/// do the teams without a case.
	/// </summary>
	private static string GetTeamColorString(Team name)
	{
		string colorString = "<color=";
		switch (name)
		{
			case Team.All:
				colorString += "red>";
				break;
			case Team.Belrorix:
				colorString += "yellow>";
				break;
			case Team.Braretra:
				colorString += "teal>"; 
				break;
			case Team.Obvodex:
				colorString += "purple>";
				break;
			case Team.Jalvonix:
				colorString += "black>";
				break;
			case Team.Syrelia:
				colorString += "red>";
				break;
			case Team.Zalmerex:
				colorString += "blue>";
				break;
			case Team.Torberio:
				colorString += "red>";
				break;
			case Team.Zalsavel:
				colorString += "#FF91E3>";
				break;
			default:
				colorString += "white>";
				break;
		}

		return colorString;	
	}

	/// <summary>
	/// Teams not listed, including combined masks, get red, so a team can show one color in text
	/// and red in drawings.
	/// </summary>
	private static Color GetTeamColor(Team name)
	{
		switch (name)
		{
			case Team.Belrorix:
				return Color.yellow;
			case Team.Braretra:
				return Color.cyan;
			case Team.Obvodex:
				return Color.magenta;
			case Team.Jalvonix:
				return Color.black;
			case Team.Zalmerex:
				return Color.blue;
			case Team.All:
			case Team.Syrelia:
			case Team.Torberio:
			case Team.Welrorex:
			case Team.Ixsafen:
			default:
				return Color.red;
		}
	}
}
