/*
 * Helpers that find a child by relative path and point its tk2dSprite at a sprite collection. When
 * the path finds nothing, they return quietly. The overloads without a sprite name keep the
 * sprite's current name and switch only the collection.
 */
using UnityEngine;

public static class AS_EditorSetSprite {
	public static void SetSprite(Transform tf , string path , tk2dSpriteCollectionData data , string sp)
	{
		tf = tf.Find(path);
		if (tf == null ) 
			return;
		tk2dSprite s = tf.GetComponent<tk2dSprite>();
		s.SetSprite( data , sp );
	}

	public static void SetSprite(this GameObject go , string path , tk2dSpriteCollectionData data , string sp)
	{
		Transform tf = go.transform.Find(path);
		if (tf == null ) 
			return;
		tk2dSprite s = tf.GetComponent<tk2dSprite>();
		s.SetSprite( data , sp );
	}
	
	public static void SetSprite(Transform tf , string path , tk2dSpriteCollectionData data )
	{
		tf = tf.Find(path);
		if (tf == null ) 
			return;
		tk2dSprite s = tf.GetComponent<tk2dSprite>();
		// Skipped when the sprite has no current entry, since its name is what gets looked up in
		// the new collection.
		if( s.CurrentSprite != null )
			s.SetSprite( data , s.CurrentSprite.name );
	}
	
	public static void SetSprite(GameObject go , string path , tk2dSpriteCollectionData data )
	{
		Transform tf = go.transform.Find(path);
		if (tf == null ) 
			return;
		tk2dSprite s = tf.GetComponent<tk2dSprite>();
		if( s.CurrentSprite != null )
			s.SetSprite( data , s.CurrentSprite.name );	
	}
}
