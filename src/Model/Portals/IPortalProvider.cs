/*
 * Login returns an HTTP status paired with an AccessToken, and GetPortals and Logout each take
 * that token as input.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace sydeTro.RevitPlugin.Model.Portals
{
    internal interface IPortalProvider
    {
        Tuple<HttpStatusCode, AccessToken> Login(string username, string password, bool ismanual);
        void Logout(AccessToken token);

        List<Portal> GetPortals(AccessToken token);
    }
}
