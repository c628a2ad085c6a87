// Stand-in for LaunchDarkly's client SDK (not served): asks the flag service (stubs/FlagService)
// once for the flags of the user, sending the mobile key in the Authorization header and the user
// as JSON: POST <BaseUri>flags {"key":"...","custom":{"name":"value"}} -> {"flag":value,...}.
// When the service cannot be reached or refuses the key within the wait time, the client holds no
// flags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using LaunchDarkly.Client;

namespace LaunchDarkly.Xamarin
{
    public sealed class LdClient : IDisposable
    {
        private readonly Dictionary<string, LdValue> flags = new Dictionary<string, LdValue>();

        private LdClient()
        {
        }

        public static LdClient Init(Configuration config, User user, TimeSpan maxWaitTime)
        {
            var client = new LdClient();
            try
            {
                client.Fetch(config, user, maxWaitTime);
            }
            catch (Exception)
            {
                client.flags.Clear();
            }

            return client;
        }

        private void Fetch(Configuration config, User user, TimeSpan maxWaitTime)
        {
            var body = new Dictionary<string, object> { ["key"] = user.Key, ["custom"] = user.Custom };
            byte[] payload = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));

            var request = (HttpWebRequest)WebRequest.Create(new Uri(config.BaseUri, "flags"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers[HttpRequestHeader.Authorization] = config.MobileKey;
            request.Timeout = (int)maxWaitTime.TotalMilliseconds;
            request.ReadWriteTimeout = request.Timeout;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(payload, 0, payload.Length);
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            using (JsonDocument document = JsonDocument.Parse(reader.ReadToEnd()))
            {
                foreach (JsonProperty flag in document.RootElement.EnumerateObject())
                {
                    flags[flag.Name] = LdValue.FromJson(flag.Value);
                }
            }
        }

        public IDictionary<string, LdValue> AllFlags() => new Dictionary<string, LdValue>(flags);

        /// <summary>
        /// This stand-in records no analytics events, so there is nothing to send.
        /// </summary>
        public void Flush()
        {
        }

        public void Dispose()
        {
            flags.Clear();
        }
    }
}
