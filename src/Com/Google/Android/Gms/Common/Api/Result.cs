/*
 * Declares a result type exposing a Status, and a callback that receives such results.
 */
namespace Com.Google.Android.Gms.Common.Api
{
    public interface ResultCallback<R>
        where R: Com.Google.Android.Gms.Common.Api.Result
    {
        void onResult(R arg_Result_1);
        }
    public interface Result
    {
        Com.Google.Android.Gms.Common.Api.Status getStatus();
        }
}
