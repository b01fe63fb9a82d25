using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Shows server news and an update notice once the local user is logged in.
    /// </summary>
    public class TitleNews : MonoBehaviour
    {
        public TextMeshProUGUI newsTitle;
        public TextMeshProUGUI newsBody;
        public ErrorPopup errorPopup;

        protected void Awake()
        {
            Social.SocialUser.localUser.onLogInSuccess += OnSocialUserLogin;

            // Stays hidden until a news item is found, in case no news ever arrives.
            gameObject.SetActive(false);

            // If login already happened, no login event will come, so news is fetched now.
            if (Social.SocialUser.localUser.loggedIn)
            {
                BackendClientAPI.GetTitleNews(OnGetTitleNews);
            }
        }

        protected void OnDestroy()
        {
            Social.SocialUser.localUser.onLogInSuccess -= OnSocialUserLogin;
        }

        protected void OnSocialUserLogin()
        {
            BackendClientAPI.GetTitleNews(OnGetTitleNews);
        }

        /// <summary>
        /// Display the result of the GetTitleNews API.
        /// </summary>
        protected void OnGetTitleNews(GetTitleNewsResult result)
        {
            try
            {
                // Bail if the result was null or if any of the required UI elements are missing.
                if (result == null || gameObject == null || newsTitle == null || newsBody == null)
                {
                    return;
                }

                // Bail if the news body is empty.
                if (string.IsNullOrEmpty(result.body))
                {
                    return;
                }

                // Bail if the news body format isn't json.
                if (!result.body.StartsWith("{", StringComparison.Ordinal))
                {
                    return;
                }

                // Deserialize the news body into a generic dictionary to inspect
                // the values in the dictionary independently.
                var content = BackendClientAPI.DeserializeObject<Dictionary<string, object>>(result.body);
                if (content == null)
                {
                    return;
                }

                // If we find currentVersion, compare it with this build's version.
                if (content.TryGetValue("currentVersion", out var currentVersionObject) && currentVersionObject is string currentVersionString)
                {
                    // A malformed version string throws here, and the catch then hides the news.
                    Version newestCurrentVersion = new Version(currentVersionString);
                    Version actualCurrentVersion = new Version(BuildSettings.settings.serverCompatabilityVersion);
                    if (newestCurrentVersion > actualCurrentVersion)
                    {
                        // Ask the user to update to the latest version.
                        errorPopup.Show("New Version Available", "Please Update to the latest version");
                    }
                }

                // Get the titleNews dictionary.
                if (!content.TryGetValue("titleNews", out var titleNewsObject))
                {
                    return;
                }

                // The nested value is turned back into text and parsed again as a map of version
                // key to a title and message map.
                var titleNews = BackendClientAPI.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(titleNewsObject.ToString());
                if (titleNews == null)
                {
                    return;
                }



                // Bail if the news item cannot be found.
                if (!titleNews.TryGetValue(BuildSettings.settings.serverCompatabilityVersion, out var newsItem) &&
                    !titleNews.TryGetValue("default", out newsItem))
                {
                    return;
                }

                // Update the UI if the news item was successfully found.
                newsItem.TryGetValue("title", out string newsTitleString);
                newsItem.TryGetValue("message", out string newsBodyString);

                // Check the newsBodyString for place holders and replace with event value if there is one.
                if (newsBodyString.Contains("{0}"))
                {
                    newsItem.TryGetValue("eventDateUTC", out string eventDate);
                    if (!string.IsNullOrEmpty(eventDate) && DateTime.TryParse(eventDate, out DateTime dateTime))
                    {
                        // A past date gives negative parts.
                        TimeSpan difference = dateTime - DateTime.UtcNow;
                        newsBodyString = string.Format(newsBodyString, difference.Days, difference.Hours, difference.Minutes);
                    }
                }

                gameObject.SetActive(true);

                if (!string.IsNullOrEmpty(newsTitleString))
                {
                    newsTitle.text = newsTitleString;
                }

                if (!string.IsNullOrEmpty(newsBodyString))
                {
                    newsBody.text = newsBodyString;
                }
            }
            catch
            {
                gameObject.SetActive(false);
            }
        }
    }
}
