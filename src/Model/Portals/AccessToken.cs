namespace sydeTro.RevitPlugin.Model.Portals
{
    /// <summary>
    /// Session token given by the portal service at login, sent back in the "x-auth-token" header.
    /// </summary>
    public class AccessToken
    {
        public string Token { get; set; }
    }
}
