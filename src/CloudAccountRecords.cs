using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The backend accounts this player has used, kept in the cloud save so a new device can offer to
/// restore one. Records are matched by PlayFab id.
/// </summary>
[Serializable]
public class CloudAccountRecords
{
    [Serializable]
    public class AccountRecord
    {
        [SerializeField] string playfabId = "";
        [SerializeField] string customId = "";
        [SerializeField] bool facebookLinked = false;
        [SerializeField] int kongs = 0;
        [SerializeField] int coins = 0;

        AccountRecord()
        {
        }

        public AccountRecord(string playfabId, string customId)
        {
            this.playfabId = playfabId ?? "";
            this.customId = customId ?? "";
        }

        public AccountRecord Copy()
        {
            AccountRecord copy = new AccountRecord(playfabId, customId);
            copy.facebookLinked = facebookLinked;
            copy.kongs = kongs;
            copy.coins = coins;
            return copy;
        }

        public bool IsLinkedToFacebook()
        {
            return facebookLinked;
        }

        public void UnLinkFacebook()
        {
            facebookLinked = false;
        }

        /// <summary>
        /// A record can be restored only when it names the account and the custom id to log in
        /// with.
        /// </summary>
        public bool IsValidForRestore()
        {
            return playfabId.NotNullOrEmpty() && customId.NotNullOrEmpty();
        }

        /// <summary>
        /// Records made before custom ids were used hold only the PlayFab id.
        /// </summary>
        public bool IsLegacyAccount()
        {
            return customId.IsNullOrEmpty();
        }

        public string GetCustomId()
        {
            return customId;
        }

        public string GetPlayfabId()
        {
            return playfabId;
        }

        public void SetKongs(int numKongs)
        {
            kongs = numKongs;
        }

        public void SetCoins(int coins)
        {
            this.coins = coins;
        }

        public int GetKongs()
        {
            return kongs;
        }

        public int GetCoins()
        {
            return coins;
        }

        internal bool SameAccount(AccountRecord other)
        {
            return other.NotNull() && playfabId.NotNullOrEmpty() && playfabId == other.playfabId;
        }

        internal bool SameValues(AccountRecord other)
        {
            return SameAccount(other) && customId == other.customId && facebookLinked == other.facebookLinked
                && kongs == other.kongs && coins == other.coins;
        }
    }

    public List<AccountRecord> records = new List<AccountRecord>();

    [NonSerialized] bool m_needsUpload = false;

    public bool HasAccounts()
    {
        return records.NotNull() && records.Count > 0;
    }

    /// <summary>
    /// Adds the record, or updates the stored one for the same account. True when the set changed.
    /// </summary>
    public bool AddAccount(AccountRecord record)
    {
        if (record.IsNull() || record.GetPlayfabId().IsNullOrEmpty())
        {
            return false;
        }
        EnsureList();
        int index = FindIndex(record);
        if (index < 0)
        {
            records.Add(record.Copy());
            return true;
        }
        if (!records[index].SameValues(record))
        {
            records[index] = record.Copy();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes in the records loaded from the cloud. Accounts only the cloud knows are added; the
    /// current account keeps the local values. NeedsUpload tells whether the cloud lacks anything
    /// held here afterwards.
    /// </summary>
    public void Merge(CloudAccountRecords other, AccountRecord currentAccount)
    {
        EnsureList();
        m_needsUpload = false;
        if (other.NotNull() && other.records.NotNull())
        {
            foreach (AccountRecord cloudRecord in other.records)
            {
                if (cloudRecord.IsNull() || cloudRecord.GetPlayfabId().IsNullOrEmpty())
                {
                    continue;
                }
                if (cloudRecord.SameAccount(currentAccount))
                {
                    continue;
                }
                int index = FindIndex(cloudRecord);
                if (index < 0)
                {
                    records.Add(cloudRecord.Copy());
                }
                else
                {
                    records[index] = cloudRecord.Copy();
                }
            }
        }
        if (currentAccount.NotNull() && currentAccount.IsValidForRestore())
        {
            AddAccount(currentAccount);
        }
        foreach (AccountRecord local in records)
        {
            if (other.IsNull() || other.FindMatching(local).IsNull() || !other.FindMatching(local).SameValues(local))
            {
                m_needsUpload = true;
                break;
            }
        }
    }

    public bool NeedsUpload()
    {
        return m_needsUpload;
    }

    void EnsureList()
    {
        if (records.IsNull())
        {
            records = new List<AccountRecord>();
        }
    }

    int FindIndex(AccountRecord record)
    {
        for (int i = 0; i < records.Count; i++)
        {
            if (records[i].NotNull() && records[i].SameAccount(record))
            {
                return i;
            }
        }
        return -1;
    }

    AccountRecord FindMatching(AccountRecord record)
    {
        if (records.IsNull())
        {
            return null;
        }
        int index = FindIndex(record);
        return index >= 0 ? records[index] : null;
    }
}
