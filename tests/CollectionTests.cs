/*
 * Tests the Collection component: Create<T> grows its children on demand, reuses earlier children
 * on later calls and hides any surplus, while Clear(true) destroys every child except the first,
 * which later calls reuse.
 */
using UnityEngine;
using Xunit;

public class CollectionItem : MonoBehaviour
{
}

public class CollectionTests
{
	readonly Collection collection;

	public CollectionTests()
	{
		EnginePlayer.Reset();
		collection = new GameObject("list").AddComponent<Collection>();
	}

	[Fact]
	public void CreateReusesItemsAndHidesTheRest()
	{
		CollectionItem[] first = collection.Create<CollectionItem>(3);
		CollectionItem[] second = collection.Create<CollectionItem>(2);

		Assert.Same(collection.GetFirstObject<CollectionItem>(), first[0]);
		Assert.Equal(new[] { first[0], first[1] }, second);
		Assert.False(first[2].gameObject.activeSelf);
		Assert.Equal(2, collection.GetCount());
		// Three children remain because the hidden third is kept; GetCount counts only the two
		// active ones.
		Assert.Equal(3, collection.transform.childCount);
	}

	[Fact]
	public void ClearWithDestroyKeepsOnlyTheTemplate()
	{
		CollectionItem[] items = collection.Create<CollectionItem>(2);
		collection.Clear(true);
		// Unity destroys objects only after the frame, so items[1] compares equal to null only
		// after this frame.
		EnginePlayer.Frame();

		Assert.True(items[1] == null);
		CollectionItem[] again = collection.Create<CollectionItem>(2);
		Assert.Same(items[0], again[0]);
		Assert.True(again[1] != null && again[1] != items[1]);
	}
}
