using System;
using UnityEngine;

/// <summary>
/// An accessory for the custom characters; its id is the item id "acc.…".
/// </summary>
[Serializable]
public class CustomAccessory
{
    [SerializeField] private string m_id;

    public CustomAccessory()
    {
    }

    public CustomAccessory(string id)
    {
        m_id = id;
    }

    public string Id
    {
        get { return m_id; }
    }
}
