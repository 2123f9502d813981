/*
 * Keeps named float statistics in two sets. The persistent set is loaded from and saved to a JSON
 * string. The session set starts empty and is emptied by InitSession. Init must run before any
 * other call, because both sets are created there.
 */
using System.Collections.Generic;
using UnityEngine;

public class Stats {
    public class StatsSet
    {
        Dictionary<string, float> m_stats;

        public StatsSet(string savedInfo)
        {
            if (savedInfo.NotNullOrEmpty())
            {
                // Each saved value becomes a float entry.
                JSONObjectProtostar progress = JSONObjectProtostar.Create(savedInfo, -2);
                m_stats = progress.ToDictionaryNumeric();
            }
            else
            {
                m_stats = new Dictionary<string, float>();
            }
        }
        public void SetStat(string key, float val)
        {
            m_stats[key] = val;
        }

        public void AdjustStat(string key, float delta)
        {
            float val = 0;
            // A missing key counts as 0, so adjusting an absent "coins" by 5 stores 5.
            if (m_stats.TryGetValue(key, out val))
            {
                m_stats[key] = val + delta;
            }
            else
            {
                m_stats[key] = delta;  // if doesn't exist, default to 0 and add again
            }
        }

        internal void Clear()
        {
            m_stats.Clear();
        }

        internal string GetString()
        {
            JSONObjectProtostar json = JSONObjectProtostar.Create(m_stats);
            return json.ToString();
        }

        internal float GetStat(string key)
        {
            float stat = 0f;
            // Missing keys read as 0.
            m_stats.TryGetValue(key, out stat);
            return stat;
        }
    }

    StatsSet m_session;
    StatsSet m_persistent;

    public void Init( string savedInfo )
    {
        m_persistent = new StatsSet( savedInfo );
        // Null input gives an empty dictionary.
        m_session = new StatsSet(null);
    }

    public void InitSession()
    {
        m_session.Clear();
    }

    public string GetSaveString()
    {
        // Only the persistent set is saved.
        return m_persistent.GetString();
    }

    public void SetStat( string key, float val, bool persistent = true ) {
        // The session set always gets the value; persistent=false only keeps it out of the saved
        // string.
        if( persistent ) { m_persistent.SetStat( key, val ); }
        m_session.SetStat( key, val );
    }

    public void AdjustStat( string key, float delta, bool persistent = true ) {
        if( persistent ) { m_persistent.AdjustStat( key, delta ); }
        m_session.AdjustStat( key, delta );
    }

    public float GetStatPersistent( string key )
    {
        return m_persistent.GetStat( key );
    }


}
