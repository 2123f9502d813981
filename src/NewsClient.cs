using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
class NewsClient 
{
    [Serializable]
    public class NewsUpdate
    {
        [Flags]
		private enum NewsOptionType
		{
            NONE								    = 0,
            IMPORTANT                               = 1 << 0,       // a type of news we show in annoying pop ups
            IGNORE_IF_NOT_LOCALISED	                = 1 << 1,       // ignore this news if we are not localising it
		}
		
        [Serializable]
        public class LocalNews
        {
            public string lang; 
            public string txt;
            public string url;
            public string url2;
        }

        public int seq;								    // an incremental sequence number for every new 'event'
        public string imageUrl;							// if set a URL that will return the image to display
        public string sticker;          // the sticker name should you wish to show a sticker alongside the news
        public int options;                // options for how the news is displayed and possibly how we act on it
        public LocalNews[] local;							// an array of localised strings (locale and text)
        LocalNews m_default = null;

        public bool Init()
        {
            // With no local entries m_default stays null, so Init returns false and the update is
            // rejected.
            if (local != null && local.Length > 0)
            {
                
                // default the m_default to english, and if no default language is results in first listed language.
                for (int i = 0; i < local.Length; ++i)
                {
                    // English is the preferred fallback. If there is no English entry, the first
                    // listed language is used.
                    if (local[i].lang.CompareCaseInsensitive("en"))
                    {
                        m_default = local[i];
                        break;
                    }
                }
                
                
                if(m_default == null)
                {
                    m_default = local[0];
                }
                
                // back-fill any null url with a default
                for (int i = 0; i < local.Length; i++)
                {
                    // Only entries with an empty url are back-filled. url2 is copied only along
                    // with url, so an entry that has a url keeps its own url2, even when that url2
                    // is empty.
                    if (local[i] != m_default && local[i].url.IsNullOrEmpty())
                    {
                        local[i].url = m_default.url;
                        local[i].url2 = m_default.url2;
                    }
                }
            }

            // An update is valid only when seq is positive and it has at least one localised
            // entry.
            return seq > 0 && m_default != null;
        }

        internal bool IsImportant()
        {
            return (options & (int)NewsOptionType.IMPORTANT) > 0;
        }

        internal bool ShouldIgnore(string languageCode)
        {
            // if this news update is for specific languages and the language code does not match, return true
            if((options & (int)NewsOptionType.IGNORE_IF_NOT_LOCALISED) > 0)
            {
                // Relies on Init having run so that local is non-null. When the flag is set, a
                // missing language hides the whole update.
                for (int i = 0; i < local.Length; ++i)
                {
                    if(local[i].lang.CompareCaseInsensitive(languageCode))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }
        

        /// <summary>
        /// Returns the entry matching the current language, falls back to m_default, and returns
        /// null until Init has succeeded.
        /// </summary>
        internal LocalNews GetNews()
        {
            if(m_default != null)
            {
                string langCode = StringTable.GetLanguageCode();
                for (int i = 0; i < local.Length; i++)
                {
                    if (local[i].lang.CompareCaseInsensitive(langCode))
                    {
                        return local[i];
                    }
                }

                return m_default;
            }

            return null;
        }
    }

    //
    // A structure that closely matches the new logic from the server 
    //
    [Serializable]
    public class GameUpdate
    {
        public NewsUpdate news;
        public int time; //  time at which the news item was created - YYYY - MM - DD
    }

    [Serializable]
    public class NewsRequest
    {
        public string sku;
        public string game;
    }

    [Serializable]
    public class GameFetchResponse
    {
        public NewsUpdate news;
        public System.Object settings;
        public int time;
    }

    private NewsUpdate m_update = null;
    private WWW m_imageDownloadRequest = null;
    private Texture2D m_newsImage = null;

    static readonly string DATAFIELD_PASSWORD                           = "password";
    static readonly string DATAFIELD_LANGUAGE                           = "language";
    static readonly string DATAFIELD_SKU                                = "sku";
    static readonly string m_fetchUrl = "https://news.example/fetch";
    private WWW m_serverReq = null;

    static readonly string HTTPHEADER_CONTENT_TYPE                      = "Content-Type";
    static readonly string HTTPHEADER_CONTENT_TYPE_JSON                 = "application/json";

    // Keys
    static readonly string KEY_NEWS = "news";
    static readonly string KEY_SETTINGS = "settings";

    public NewsClient() { }

    public Texture2D NewsImage
    {
        get { return m_newsImage; }
    }

    internal string GetSticker()
    {
        if(m_update != null)
        {
            return m_update.sticker;
        }

        return null;
    }

    public void Init()
    {
        m_update = null;
        string json = Game.Save.GetStringValue(GameSave.KeyString.NEWS);

        if (!string.IsNullOrEmpty(json))
        {
            ApplyNewsUpdate(json);
        }
    }


    public void Update()
    {
        // Completion is polled from Update, so this must be called every frame for server replies
        // and images to arrive.
        if(m_serverReq.NotNull() && m_serverReq.isDone)
        {
            OnServerUpdate();
        }

        if (m_imageDownloadRequest == null)
            return;

        // is there a news image we are waiting for?
        if (m_imageDownloadRequest.isDone)
        {
            // The previous m_newsImage is destroyed in SetNews before a new download starts, so no
            // old texture is lost here.
            m_newsImage = m_imageDownloadRequest.texture;
            m_imageDownloadRequest.Dispose();
            m_imageDownloadRequest = null;
        }
    }

    /// <summary>
    /// Determines if there is a new update available
    /// </summary>
    /// <returns><c>true</c> if this instance is new news; otherwise, <c>false</c>.</returns>
    public bool IsNewNews()
    {
        // News is never reported as new before 5 sessions, whatever seq is.
        if(Game.Stats.GetStatPersistent("sessions") < 5)
        {
            return false;
        }

        // New means the seq is above the last one saved by Acknowledge.
        return m_update != null && m_update.seq > Game.Save.GetIntValue(GameSave.KeyInt.NEWS_SEQ);  
    }

    public bool IsImportantNewNews()
    {
        // An important update that has an image counts only after its download has finished, which
        // keeps the popup from showing without its image.
        if (IsNewNews() && m_update.IsImportant())
        {
            // Missing Image OR no image download pending
            if (m_update.imageUrl.IsNullOrEmpty() || m_imageDownloadRequest == null)
            {
                return true;
            }
        }

        return false;
    }

    public NewsUpdate.LocalNews GetNews()
    {
        if(m_update != null)
        {
            return m_update.GetNews();
        }

        return null;
    }

    public void Acknowledge()
    {
        if (m_update != null)
        {
            Game.Save.SetIntValue(GameSave.KeyInt.NEWS_SEQ, m_update.seq);
        }
    }

    #region Update Flows
    /// <summary>
    /// Apply an update from the game to the internal state of the client
    /// </summary>
    /// <param name="update">Game Update</param>
    public void ApplyNewsUpdate(string update)
    {
        NewsUpdate newUpdate = null;
        try
        {
            newUpdate = JsonUtility.FromJson<NewsUpdate>(update);
        }
        catch
        {
        }

        if (newUpdate != null)
        {
            SetNews(newUpdate);
        }
    }

    /// <summary>
    /// Applies the news to the game.
    /// </summary>
    /// <param name="newNews">New news.</param>
    private void SetNews(NewsUpdate newNews)
    {
        if (newNews.NotNull() && newNews.Init())
        {
            // An ignored update leaves the current news as it is, but the text conversion below
            // still runs on the rejected object.
            if (!newNews.ShouldIgnore(StringTable.GetLanguageCode()))
            {
                m_update = newNews;
                // The update is saved before the RTL and Farsi conversion below, so Init reloads
                // the raw text and converts it again.
                Game.Save.SetStringValue(GameSave.KeyString.NEWS, JsonUtility.ToJson(newNews));

                // we have an important update - we need to attempt to download any image for it as well,
                // in place of any download still pending for the news it replaces.
                if (IsNewNews() && m_update.IsImportant() && m_update.imageUrl.NotNullOrEmpty())
                {
                    if (m_newsImage.NotNull())
                    {
                        GameObject.Destroy(m_newsImage);
                        m_newsImage = null;
                    }

                    if (m_imageDownloadRequest.NotNull())
                    {
                        m_imageDownloadRequest.Dispose();
                    }
                    m_imageDownloadRequest = new WWW(m_update.imageUrl);
                }
            }

            if(ExtensionsArray.NotNullOrEmpty(newNews.local))
            {
                foreach (NewsUpdate.LocalNews news in newNews.local)
                {
                    if (I2.Loc.LocalizationManager.IsRTL(news.lang))
                    {
                        // Newlines are replaced before the RTL fix so the line breaks are
                        // reordered along with the text.
                        news.txt = I2.Loc.LocalizationManager.ApplyRTLfix(NativeUtils.ReplaceNewLineInString(news.txt));
                        
                    }
                    else if (news.lang == "fa")
                    {
                        news.txt = Fa.faConvert(NativeUtils.ReplaceNewLineInString(news.txt));
                    }
                }
            }
        }
    }
    #endregion
    #region Online Updates
    /// <summary>
    /// Check for news updates
    /// </summary>
    internal void RequestServerUpdateFromTorlavan()
    {
        // if we already have any outstanding requests, they will be become stale, and/or be much earlier - don't start another one
        if (m_serverReq == null)
        {
            RequestServerUpdate();
        }
    }

    private void RequestServerUpdate()
    {
        NewsRequest request = new NewsRequest
        {
            sku = Game.Instance.SKU,
            game = MiscDefines.GetServerGameId()
        };

        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader[HTTPHEADER_CONTENT_TYPE] = HTTPHEADER_CONTENT_TYPE_JSON;
        m_serverReq = new WWW(m_fetchUrl,
            Encoding.UTF8.GetBytes(JsonUtility.ToJson(request)),
            postHeader
        );
    }

    private void OnServerUpdate()
    {
        // check for errors
        string error = null;
        // Errors are logged only while online, and the request is always cleared so a retry is
        // possible.
        if (!String.IsNullOrEmpty(m_serverReq.error))
        {
            error = "News Client Error: OnServerUpdate: " + m_serverReq.error;
        }
        else
        {
            ApplyServerUpdate(m_serverReq.text);
        }

        if (error.NotNullOrEmpty() && Game.IsOnline())
        {
            Debug.LogError(error);
        }

        m_serverReq.Dispose();
        m_serverReq = null;
    }

    private void ApplyServerUpdate(string update)
    {
        NewsUpdate news = null;
        JSONObjectTorlavan miscParams = null;
        try
        {
            JSONObjectTorlavan jsonRoot = JSONObjectTorlavan.Create(update, useWrapper: -2, printDebug: false, treatNumbersAsStrings: false);

            JSONObjectTorlavan newsResponse = jsonRoot[KEY_NEWS];
            // A missing or JSON-null "news" key leaves news null, and SetNews then does nothing.
            if (newsResponse.NotNull() && !newsResponse.IsNull)
            {
                string raw = newsResponse.ToString();
                news = JsonUtility.FromJson<NewsUpdate>(raw);
            }

            miscParams = jsonRoot[KEY_SETTINGS];
        }
        catch
        {
            Debug.LogError("ApplyServerUpdate: bad json");
        }

        // Runs after a parse failure as well. Settings are applied only when they were read before
        // the failure.
        SetNews(news);
        if (miscParams != null)
        {
            Game.Backend.ApplyMiscParams(miscParams);
        }
    }
    #endregion
}
