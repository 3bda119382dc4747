// Stand-in for the PreviewLabs file-backed PlayerPrefs (PreviewLabs.PlayerPrefs): src only names it in a
// using alias, so it is empty.
namespace PreviewLabs
{
	public static class PlayerPrefs
	{
	}
}
