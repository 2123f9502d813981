using UnityEngine;

/// <summary>
/// Server-driven tuning from the title data's "gameParams.liveOps" object. The last one received is
/// kept in the save so it applies from start-up until fresh title data arrives.
/// </summary>
public class LiveOps
{
    const string SAVE_KEY = "liveOps";

    JSONObjectTorlavan m_data = null;

    public void Init()
    {
        m_data = null;
        string saved = Game.Save.GetStringValue(SAVE_KEY);
        if (saved.NotNullOrEmpty())
        {
            m_data = Parse(saved);
        }
    }

    /// <summary>
    /// Null (no liveOps object in the title data) clears the tuning.
    /// </summary>
    public void UpdateData(JSONObjectTorlavan liveOpsJson)
    {
        if (liveOpsJson == null || liveOpsJson.IsNull)
        {
            m_data = null;
            Game.Save.SetStringValue(SAVE_KEY, null);
            return;
        }
        m_data = liveOpsJson;
        Game.Save.SetStringValue(SAVE_KEY, liveOpsJson.ToString());
        Debug.Log("LiveOps: tuning updated " + m_data.ToString());
    }

    static JSONObjectTorlavan Parse(string json)
    {
        try
        {
            JSONObjectTorlavan parsed = JSONObjectTorlavan.Create(json, -2, false, false);
            return parsed.NotNull() && !parsed.IsNull ? parsed : null;
        }
        catch (System.Exception e)
        {
            Debug.LogError("LiveOps: unreadable saved tuning. " + e.Message);
            return null;
        }
    }
}
