/*
 * Logs in to an authentication endpoint by posting a JSON login and password, and caches the
 * returned token in a static dictionary. Each GetToken call reuses the cached token until its time
 * to live, less ten seconds, has passed, and then logs in again. On any exception it logs the
 * innermost error message and returns whatever token was already cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cylevo.InterMap.Provider.Wfs
{
    public static class CorClassGisTokenManager
    {
        private static readonly Dictionary<string, TokenInfo> CurrentTokens = new Dictionary<string, TokenInfo>();

        public static string GetToken(string authUrl, string userName, string password)
        {
            TokenInfo info;
            // The key joins URL, user name and password, so a change to any of them starts a
            // separate entry with its own login state.
            var key = authUrl + userName + password;
            if (CurrentTokens.ContainsKey(key))
                info = CurrentTokens[key];
            else
            {
                info = new TokenInfo { AuthUrl = authUrl };
                CurrentTokens.Add(key, info);
            }
            try
            {
                // A new entry has LastLogin at DateTime.MinValue and a zero TTL, so the threshold
                // is minus ten seconds and its first call always logs in. With a ttl of 86400, the
                // token is renewed once 86390 seconds have passed.
                if (DateTime.Now - info.LastLogin > info.CurrentTTL.Subtract(TimeSpan.FromSeconds(10)))
                {
                    // The time is taken before the request but stored only after a successful
                    // login, so a failed login is retried on the next call.
                    var loginTime = DateTime.Now;

                    using (var client = new HttpClient())
                    {
                        Trace.WriteLine($"Авторизация в ГИС КорКласс: {authUrl}");
                        var body = new JObject
                        {
                            ["login"] = userName ?? "",
                            ["password"] = password ?? ""
                        };
                        var content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None),
                            Encoding.UTF8, "application/json");
                        var response = client.PostAsync(authUrl, content).Result;
                        // Any other status leaves the entry untouched, so the old token is
                        // returned (an empty string for a new entry) and the next call tries
                        // again.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            //{"token": "<token>","ttl": 86400}
                            var json = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                            info.CurrentToken = json["token"]?.Value<string>();
                            info.LastLogin = loginTime;
                            var ttl = json["ttl"]?.Value<int>();
                            // Without a ttl field the previous TTL stays; for a new entry that is
                            // zero, so every later call logs in again.
                            if (ttl.HasValue) info.CurrentTTL = TimeSpan.FromSeconds(ttl.Value);
                            Trace.WriteLine(
                                $"Получен токен в ГИС КорКласс ({authUrl}). Время жизни: {info.CurrentTTL}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                Trace.TraceError(
                    $"Ошибка при получении токена ({authUrl}): {ex.Message}");
            }

            return info.CurrentToken;
        }

        #region Nested type: TokenInfo

        private class TokenInfo
        {
            public string AuthUrl { get; set; }
            public string CurrentToken { get; set; } = "";
            public TimeSpan CurrentTTL { get; set; } = TimeSpan.FromSeconds(0);
            public DateTime LastLogin { get; set; } = DateTime.MinValue;
        }

        #endregion
    }
}
