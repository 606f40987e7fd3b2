using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace sydeTro.RevitPlugin.Model.Portals
{
    /// <summary>
    /// Talks to the portal service over HTTP. The session token travels in the "x-auth-token" header.
    /// </summary>
    internal class PortalProvider : IPortalProvider
    {
        private readonly string baseUrl;

        /// <param name="baseUrl">Service root, ending with "/".</param>
        public PortalProvider(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// Only 201 Created carries a token. Other HTTP statuses come back with a null token; failures
        /// without an HTTP answer (server unreachable) throw.
        /// </summary>
        public Tuple<HttpStatusCode, AccessToken> Login(string username, string password, bool ismanual)
        {
            var body = new JObject
            {
                ["username"] = username,
                ["password"] = password,
                ["ismanual"] = ismanual
            };
            var request = WebRequest.Create(baseUrl + "login");
            request.Method = "POST";
            request.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.Created)
                        return Tuple.Create(response.StatusCode, (AccessToken)null);
                    var json = JObject.Parse(ReadText(response));
                    return Tuple.Create(response.StatusCode, new AccessToken { Token = (string)json["token"] });
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // 4xx and 5xx answers arrive as exceptions; their status is what the caller needs.
                using (var response = (HttpWebResponse)ex.Response)
                {
                    return Tuple.Create(response.StatusCode, (AccessToken)null);
                }
            }
        }

        public void Logout(AccessToken token)
        {
            var request = WebRequest.Create(baseUrl + "logout");
            request.Method = "POST";
            request.Headers.Add("x-auth-token", token.Token);
            // An empty POST still needs its length, or the server answers 411.
            request.ContentLength = 0;
            using (request.GetResponse())
            {
            }
        }

        /// <summary>
        /// A refused token (401) throws the WebException: callers use that to drop the session.
        /// </summary>
        public List<Portal> GetPortals(AccessToken token)
        {
            var request = WebRequest.Create(baseUrl + "portals");
            request.Method = "GET";
            request.Headers.Add("x-auth-token", token.Token);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                var portals = new List<Portal>();
                foreach (var item in JArray.Parse(ReadText(response)))
                {
                    portals.Add(new Portal
                    {
                        ID = (int)item["id"],
                        Name = (string)item["name"],
                        Url = (string)item["url"]
                    });
                }
                return portals;
            }
        }

        private static string ReadText(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
