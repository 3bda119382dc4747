/*
 * Internal contracts for a platform client. One interface builds the platform configuration and
 * token clients; the other returns the email and access token directly, but delivers the id token
 * later through a callback.
 */
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
    internal interface IClientImpl
    {
        GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration();
        TokenClient CreateTokenClient(bool reset);
    }

    internal interface TokenClient
    {
        void SetRationale(string rationale);

        string GetEmail();

        string GetAccessToken();

        void GetIdToken(string serverClientId, System.Action<string> idTokenCallback);
    }
}
