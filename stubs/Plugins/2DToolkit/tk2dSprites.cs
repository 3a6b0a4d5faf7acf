// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dClippedSprite), sprite
// collections (tk2dSpriteCollectionData, tk2dSpriteDefinition), tk2dSpriteFromTexture, tk2dSpriteAnimator and
// tk2dAnimationAdapter: a renderer, so nothing is drawn; a sprite holds its sprite name and id, its collection, color
// and scale. The collections' art is not there: a collection gives each sprite name asked of it the next id, so a
// name and its id always match; sprites set without a collection share one such table.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A sprite of a collection; only its name is kept.</summary>
public class tk2dSpriteDefinition
{
	public string name = "";
}

/// <summary>A sprite collection (a component on the collection's prefab).</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
	internal List<string> names = new List<string>();
	static List<string> loose = new List<string>();
	static tk2dSpriteCollectionData() { Engine.ResetHooks.Add(() => loose = new List<string>()); }

	internal static List<string> NamesOf(tk2dSpriteCollectionData collection) { return collection != null ? collection.names : loose; }
	internal static int IdOf(tk2dSpriteCollectionData collection, string name)
	{
		List<string> table = NamesOf(collection);
		int id = table.IndexOf(name);
		if (id < 0) { table.Add(name); id = table.Count - 1; }
		return id;
	}
	internal static string NameOf(tk2dSpriteCollectionData collection, int id)
	{
		List<string> table = NamesOf(collection);
		return id >= 0 && id < table.Count ? table[id] : "";
	}
}

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { MiddleCenter }

	tk2dSpriteCollectionData collection;
	int id;
	string spriteName = "";

	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public int spriteId { get { return id; } }
	/// <summary>The sprite shown (its name is empty while none has been set).</summary>
	public tk2dSpriteDefinition CurrentSprite { get { return new tk2dSpriteDefinition { name = spriteName }; } }

	public bool SetSprite(string name) { return SetSprite(collection, name); }
	public void SetSprite(int newSpriteId) { SetSprite(collection, newSpriteId); }
	public bool SetSprite(tk2dSpriteCollectionData newCollection, string name)
	{
		if (string.IsNullOrEmpty(name)) return false;
		collection = newCollection;
		id = tk2dSpriteCollectionData.IdOf(newCollection, name);
		spriteName = name;
		return true;
	}
	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		id = newSpriteId;
		spriteName = tk2dSpriteCollectionData.NameOf(newCollection, newSpriteId);
	}

	internal void ClearSprite() { id = 0; spriteName = ""; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50, 50);
	public float borderTop = 0.2f, borderBottom = 0.2f, borderLeft = 0.2f;
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect { get; set; } = new Rect(0, 0, 1, 1);
}

/// <summary>The size settings of the collection built from a texture.</summary>
public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 100f;
}

/// <summary>Shows a texture on the sprite of its object: ForceBuild makes a one-sprite collection named after the texture.</summary>
public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
	internal tk2dSpriteCollectionData built;

	tk2dBaseSprite Sprite
	{
		get
		{
			tk2dBaseSprite[] found = GetComponents<tk2dBaseSprite>();
			return found.Length > 0 ? found[0] : gameObject.AddComponent<tk2dSprite>();
		}
	}

	public void ForceBuild()
	{
		if (texture == null) { Clear(); return; }
		if (built == null) built = gameObject.AddComponent<tk2dSpriteCollectionData>();
		built.names = new List<string> { texture.name };
		Sprite.SetSprite(built, texture.name);
	}

	public void Clear()
	{
		tk2dBaseSprite[] found = GetComponents<tk2dBaseSprite>();
		if (found.Length > 0) found[0].ClearSprite();
	}
}

/// <summary>Not part of 2D Toolkit proper: the game's variant of tk2dSpriteFromTexture (it also shows the built collection).</summary>
public class tk2dSpriteFromTextureTest : tk2dSpriteFromTexture
{
	public tk2dSpriteCollectionData spriteCollection { get { return built; } }
}

/// <summary>Plays the sprite animation clips of its sprite; nothing is animated, the clip asked for is kept.</summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
	internal string clipName;
	internal bool playing;

	public void Play(string name) { clipName = name; playing = true; }
	public void Stop() { playing = false; }
	public void StopAndResetFrame() { playing = false; }
}

/// <summary>Passes an animated color on to the sprite or text mesh of its object.</summary>
public class tk2dAnimationAdapter : MonoBehaviour
{
	Color value = Color.white;

	public Color color
	{
		get { return value; }
		set
		{
			this.value = value;
			foreach (tk2dBaseSprite s in GetComponents<tk2dBaseSprite>()) s.color = value;
			foreach (tk2dTextMesh t in GetComponents<tk2dTextMesh>()) t.color = value;
		}
	}
}
