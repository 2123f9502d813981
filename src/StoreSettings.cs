/*
 * Holds the designer-configured product list on a Unity component and resolves product ids back to
 * their StoreItem entries. The store managers rely on these entries for ids, base prices and
 * consumable flags.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using HeavyDutyInspector;

public class StoreSettings : MonoBehaviour
{
    [Serializable]
    public class StoreItem
    {
        [SerializeField]
        private string                                                                  m_id;

        [SerializeField]
        private string                                                                  m_productId;
        [SerializeField]
        private string                                                                  m_productIdGoogle;

        [SerializeField]
        private bool                                                                    m_consumable;

        [SerializeField]
        private float                                                                   m_basePrice                     = 0.99f;

        public string  Id
        {   
            get {return m_id;}
        }
        public float BasePrice
        {   
            get {return m_basePrice;}
        }
        public bool IsConsumable
        {   
            get {return m_consumable;}
        }

        /// <summary>
        /// The Google id overrides the generic one whenever it is non-empty, so every lookup and
        /// store query uses the Google id for such items.
        /// </summary>
        public string ProductId
        {
            get { if( !string.IsNullOrEmpty(m_productIdGoogle))
                    return m_productIdGoogle;
                else
                    return m_productId;
            }
        }

    }

    [ReorderableList(true)]
    public  List<StoreItem>                                                             m_products;

    /// <summary>
    /// Compares against ProductId, so an item that has a Google id can't be found by its generic
    /// id. Null entries are skipped, the first match wins, and null is returned when nothing
    /// matches.
    /// </summary>
    public StoreItem GetStoreItemByProductId( string productId)
    {
        for( int i = 0; i < m_products.Count; i++)
        {
            if( m_products[i].NotNull() && m_products[ i].ProductId == productId)
            {
                return m_products[ i];
            }
        }
        return null;
    }
}
