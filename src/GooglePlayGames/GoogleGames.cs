/*
 * Declares the shared delegates, enums and small interfaces of the Play Games API, spread across
 * its namespaces. Progress reports, invitations, matches, saved-game conflicts and nearby
 * endpoints all reach the caller through callbacks rather than return values. The enums name the
 * states and choices those calls pass around.
 */
namespace GooglePlayGames
{
    /// <summary>
    /// The progress for the id is a double, and the outcome arrives later through the bool callback
    /// instead of being returned.
    /// </summary>
    internal delegate void ReportProgress(string id, double progress, System.Action<bool> callback);
}
namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no member; MilestoneState, QuestState
    /// and the leaderboard enums follow the same rule.
    /// </summary>
    public enum EventVisibility
    {
        Hidden = 1, Revealed = 2
    }
}
namespace GooglePlayGames.BasicApi.Quests
{
    public enum MilestoneState
    {
        NotStarted = 1, NotCompleted = 2, CompletedNotClaimed = 3, Claimed = 4
    }
    public enum QuestAcceptStatus
    {
        /// <summary>
        /// Success is implicitly 0, so a status left unset reads as Success; the claim-milestone
        /// status below is numbered the same way.
        /// </summary>
        Success, BadInput, InternalError, NotAuthorized, Timeout, QuestNoLongerAvailable, QuestNotStarted
    }
    public enum QuestClaimMilestoneStatus
    {
        Success, BadInput, InternalError, NotAuthorized, Timeout, MilestoneAlreadyClaimed, MilestoneClaimFailed
    }
    public enum QuestState
    {
        Upcoming = 1, Open = 2, Accepted = 3, Completed = 4, Expired = 5, Failed = 6
    }
}
namespace GooglePlayGames.BasicApi
{
    public delegate void InvitationReceivedDelegate(GooglePlayGames.BasicApi.Multiplayer.Invitation invitation, bool shouldAutoAccept);
    public enum LeaderboardTimeSpan
    {
        Daily = 1, Weekly = 2, AllTime = 3
    }
    public enum LeaderboardCollection
    {
        Public = 1, Social = 2
    }
    public enum LeaderboardStart
    {
        TopScores = 1, PlayerCentered = 2
    }
}
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Receives both conflicting saves with their bytes; the handler settles the conflict by
    /// passing its chosen metadata to the resolver's ChooseMetadata.
    /// </summary>
    public delegate void ConflictCallback(IConflictResolver resolver,
                                          ISavedGameMetadata original,
                                          byte[] originalData,
                                          ISavedGameMetadata unmerged,
                                          byte[] unmergedData);
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime, UseOriginal, UseUnmerged
    }
    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }
}
namespace GooglePlayGames.BasicApi.Nearby
{
    public enum InitializationStatus
    {
        Success, VersionUpdateRequired, InternalError
    }
}
namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork, ReadNetworkOnly
    }
}
namespace GooglePlayGames.BasicApi.Events
{
    public interface IEventsClient
    {
        void FetchAllEvents(DataSource source, System.Action<ResponseStatus, System.Collections.Generic.List<IEvent>> callback);
        void FetchEvent(DataSource source, string eventId, System.Action<ResponseStatus, IEvent> callback);
        /// <summary>
        /// The step count is unsigned, so this call can only raise an event's count and never lower
        /// it.
        /// </summary>
        void IncrementEvent(string eventId, uint stepsToIncrement);
        }
}
namespace GooglePlayGames.BasicApi.Nearby
{
    public interface IDiscoveryListener
    {
        void OnEndpointFound(EndpointDetails discoveredEndpoint);
        void OnEndpointLost(string lostEndpointId);
    }
    public interface IMessageListener
    {
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
