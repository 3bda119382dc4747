/*
 * Enums with explicit underlying values, mostly starting at one. GAPlatformSignUp has none, so its
 * members are iOS = 0 and Android = 1.
 */
namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity
    {
        Debug = 1, Info = 2, Warning = 3, Error = 4, Critical = 5
    }
    public enum GAGender
    {
        Male = 1, Female = 2
    }
    public enum GAPlatform
    {
        None = 0, iOS = 1, Android = 2
    }
    public enum GAPlatformSignUp
    {
        iOS, Android
    }
    public enum GAProgressionStatus
    {
        Start = 1, Complete = 2, Fail = 3
    }
    public enum GAResourceFlowType
    {
        Source = 1, Sink = 2
    }
}
