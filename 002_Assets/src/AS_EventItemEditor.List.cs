// The item rows of AS_EventItemEditor: the held items that can be carried into battle.
public partial class AS_EventItemEditor
{
	private void BuildList()
	{
		// The current ItemButton is passed into Build and replaced by what Build returns.
		ItemButton = AS_ItemRows.Build(scrollAreaClass, ItemButton, itemSpriteCollection, gameObject, true);
	}
}
