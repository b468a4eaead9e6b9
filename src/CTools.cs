using System;
using System.Text;
using UnityEngine;
using ylands;
using ylands.gui;

/// <summary>
/// Small helpers of the game's scripts: angles and easing, names for display, particles, GUI panels, seeds and
/// death texts.
/// </summary>
public static class CTools
{
	/// <summary>
	/// The angle in degrees from a to b about normal, negative when the turn is clockwise seen along normal.
	/// </summary>
	public static float AngleSigned(Vector3 a, Vector3 b, Vector3 normal)
	{
		return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// An angle in degrees (as euler angles give them, 0 to 360) as -180 to 180: 270 becomes -90.
	/// </summary>
	public static float AngleToSigned180(float angle)
	{
		angle = Mathf.Repeat(angle, 360f);
		return angle > 180f ? angle - 360f : angle;
	}

	/// <summary>
	/// The inverse of AngleToSigned180: -90 becomes 270.
	/// </summary>
	public static float SignedAngle180To360(float angle)
	{
		return angle < 0f ? angle + 360f : angle;
	}

	/// <summary>
	/// The shortest turn in degrees from angle a to angle b (-180 to 180).
	/// </summary>
	public static float AngleBetween(float a, float b)
	{
		return Mathf.DeltaAngle(a, b);
	}

	/// <summary>
	/// Eases elapsed time over duration: 0 at the start, 1 from the end on, smooth at both ends.
	/// </summary>
	public static float GetSmoothLerpValue(float duration, float elapsed)
	{
		float t = Mathf.Clamp01(elapsed / duration);
		return t * t * (3f - 2f * t);
	}

	/// <summary>
	/// "HotbarSlot" becomes "Hotbar Slot". A run of capitals such as "GUI" stays together; with preserveAcronyms
	/// a word after it is split off too ("GUIPanel" becomes "GUI Panel").
	/// </summary>
	public static string AddSpacesToSentence(string text, bool preserveAcronyms)
	{
		if (string.IsNullOrEmpty(text))
			return string.Empty;
		var sb = new StringBuilder(text.Length * 2);
		sb.Append(text[0]);
		for (int i = 1; i < text.Length; i++)
		{
			if (char.IsUpper(text[i]))
			{
				bool afterLower = text[i - 1] != ' ' && !char.IsUpper(text[i - 1]);
				bool endsAcronym = preserveAcronyms && char.IsUpper(text[i - 1]) && i < text.Length - 1 && !char.IsUpper(text[i + 1]);
				if (afterLower || endsAcronym)
					sb.Append(' ');
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// A field name as a label: "m_MaxCount" or "_maxCount" becomes "Max Count".
	/// </summary>
	public static string BeautifyFieldName(string name)
	{
		if (name.StartsWith("m_"))
			name = name.Substring(2);
		name = name.TrimStart('_');
		if (name.Length == 0)
			return name;
		return AddSpacesToSentence(char.ToUpper(name[0]) + name.Substring(1), true);
	}

	/// <summary>
	/// An enum name as a label: "HIT_BY_ACTOR" becomes "Hit By Actor", "HitByActor" becomes "Hit By Actor".
	/// </summary>
	public static string BeautifyEnumName(string name)
	{
		if (name.IndexOf('_') < 0 && name != name.ToUpper())
			return BeautifyFieldName(name);
		var words = name.Trim('_').ToLower().Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < words.Length; i++)
			words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1);
		return string.Join(" ", words);
	}

	/// <summary>
	/// A new world seed of nine digits.
	/// </summary>
	public static string GenerateRandomSeed()
	{
		return new System.Random().Next(100000000, 1000000000).ToString();
	}

	/// <summary>
	/// The child of root with the given name (searching the whole subtree when recursive), or null.
	/// </summary>
	public static Transform FindTransform(Transform root, string name, bool recursive)
	{
		return recursive ? root.FindChildRecursive(name) : root.FindChild(name);
	}

	public static void PlayIfStopped(ParticleSystem particles)
	{
		if (particles != null && !particles.isPlaying)
			particles.Play();
	}

	public static void StopIfPlaying(ParticleSystem particles)
	{
		if (particles != null && particles.isPlaying)
			particles.Stop();
	}

	public static void ScaleParticleSystem(ParticleSystem particles, float scale)
	{
		ScaleParticleSystem(particles.gameObject, scale);
	}

	/// <summary>
	/// Sizes a particle effect (with its child systems) to scale times its own size.
	/// </summary>
	public static void ScaleParticleSystem(GameObject effect, float scale)
	{
		effect.transform.localScale = Vector3.one * scale;
	}

	public static void ToggleGUIObject(GameObject go, bool enable)
	{
		if (go != null)
			go.SetActive(enable);
	}

	/// <summary>
	/// Instantiates the panel prefab at path under parent and returns its panel.
	/// </summary>
	public static CGUIPanel CreateRuntimePanel(string path, Transform parent)
	{
		var prefab = Base.Assets.AssetManager.Instance.Load<GameObject>(path);
		if (prefab == null)
		{
			Debug.LogErrorFormat("Missing panel prefab {0}", path);
			return null;
		}
		var go = UnityEngine.Object.Instantiate(prefab, parent, false);
		return go.GetComponent<CGUIPanel>();
	}

	/// <summary>
	/// The translated text of the cause of a death, naming the attacker when the world knows it.
	/// </summary>
	public static string GetDeathTextForCause(Player.DieCause cause, WorldData world = null)
	{
		string text = LanguageManager.Instance.GetTextValue("deathCause." + cause.causeType);
		Entity attacker = world != null && cause.attacker.IsValid ? world.GetEntity(cause.attacker) : null;
		return attacker != null ? text + " (" + attacker.Name + ")" : text;
	}

	/// <summary>
	/// The slider's position within its own range, carried over to min..max; for example 5 on a
	/// 0..10 slider gives 0.5 for 0..1.
	/// </summary>
	public static float SliderAdjustedVal(UnityEngine.UI.Slider slider, float min, float max)
	{
		float position = (slider.value - slider.minValue) / (slider.maxValue - slider.minValue);
		return min + position * (max - min);
	}
}
