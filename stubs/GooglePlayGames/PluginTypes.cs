// Stand-in for the Google Play Games plug-in: empty declarations of the types that src's plug-in fragments
// (src/GooglePlayGames/IClientImpl.cs and GoogleGames.cs, src/Com/Google/Android/Gms/Common/Api/Result.cs) name.
namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus
	{
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameMetadata
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class TurnBasedMatch
	{
	}

	public class Invitation
	{
	}
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public struct EndpointDetails
	{
	}
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}
}
