namespace Oblatix.ManicTime.Server.Authentication
{
    public static class ServerAuthenticationSchemes
    {
        public const string OAuth = "OAuth";
    }
}
