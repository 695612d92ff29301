/*
 * Platform hook that builds a native configuration and a token client.
 */
namespace GooglePlayGames
{
    interface IClientImpl
    {
        Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration();

        TokenClient CreateTokenClient(bool reset);
    }
}
