using System;
using System.Collections.Generic;
using UnityEngine;

// Backing model for a quantity that needs to be synchronised to the server, in
// a way that is tolerant to offline play.
//
// A review of concepts before we begin:
// * Client: this application running on the user device
// * Server: A remote back-end service running on known infrasctucture not
//      under the user's control
// * ServerBal: The quantity of currency that the Player has, as it has been
//      fetched from the server.
// * LocalBal: The amount that has been changed locally and not yet sent to
//      the server.
// * SyncBal: The amount that has been sent and that is still pending
//      authorization from the Server.
// * Balance: The amount that the player can spend according to the Client,
//      this property will revert to ServerBal if the server or network
//      declines transactions or is unavailable.
// * initialAmount: Only relevant to new players. The initial amount given to a
//      player.
//
// On a sync request the local balance is moved to the sync balance. When the
// server responds, the server balance is taken over; if the request failed,
// the sync balance is moved back to the local balance so that it can be
// settled later.

[Serializable()]
public class ServerCurrency
{
    /// <summary>
    /// We want to transact currency only 1 session at a time to avoid race conditions
    /// </summary>
    private static bool s_isSyncing = false;
    /// <summary>
    /// Static and shared by every currency instance, so one sync in flight blocks all currencies,
    /// not just this one.
    /// </summary>
    public static bool IsSyncing
    {
        get { return s_isSyncing; }
        set { s_isSyncing = value; }
    }

    private string m_code;

    public string Code
    {
        get { return m_code; }
    }

    /// <summary>
    /// Balance is serverBal + localBal + syncBal, floored at 0; e.g. 100 + (-30) + (-20) shows 50,
    /// and 10 + (-30) + 0 shows 0.
    /// </summary>
    [SerializeField] private int serverBal; // the balance as read from the server
    [SerializeField] private int localBal;  // the balance that should have been subtracted since the game was loaded until the last sync operation
    [SerializeField] private int syncBal;   // the balance that should have been subtracted since last sync, and is awaiting resolution from the server
    /// <summary>
    /// Not serialized, so it is 0 after every load until SetSyncThreshold is called again.
    /// </summary>
    private int syncThreshold; // in case we need to auto-sync at some point

    /// <summary>
    /// Its fields are private strings with no setters, and nothing here adds to the list.
    /// </summary>
    public class Transaction {
        private string type;
        private string delta;
    }

    [SerializeField] private List<Transaction> m_transactions = new List<Transaction>();


    /// <summary>
    /// Private so that instances come only from Load, which always sets the code.
    /// </summary>
    private ServerCurrency(string code)
	{
        m_code = code;
    }

    public const string TRANSACTION_SOURCE_SESSION = "session";
    public const string TRANSACTION_SOURCE_PACHINKO = "pachinko";
    public const string TRANSACTION_SOURCE_PACHINKO_FEE = "pachinkoFee";
    public const string TRANSACTION_SOURCE_LUCKY_SLING = "luckySling";
    public const string TRANSACTION_SOURCE_GIFT = "gift";
    public const string TRANSACTION_SOURCE_PURCHASE = "purchase";
    public const string TRANSACTION_SOURCE_DAILY_STAR = "dailyStar";
    public const string TRANSACTION_SOURCE_DAILY_BONUS = "bonus";
    public const string TRANSACTION_SOURCE_MIGRATED = "migrated";

    /// <summary>
    /// Returns the immediate balance that the user can access from either the local cache, or previously server checked currency.
    /// </summary>
    internal int Balance { get { return (serverBal + localBal + syncBal).ClampToFloor(0); } }


    /// <summary>
    /// If the saved JSON is empty or fails to parse, the exception is swallowed and a fresh
    /// instance starts at initialAmount, dropping any unsynced amount that was saved.
    /// </summary>
    internal static ServerCurrency Load( string code, int initialAmount )
    {
        string savedBal = Game.Save.GetStringValue( code );

        if( savedBal.NotNullOrEmpty() )
        {
            try
            {
                ServerCurrency serverCurrency = JsonUtility.FromJson<ServerCurrency>( savedBal );
                // The code is not serialized because m_code has no SerializeField, so it has to be
                // restored after parsing.
                serverCurrency.m_code = code;
                return serverCurrency;
            }
            catch{}
        }

        ServerCurrency serverCurrencyNew = new ServerCurrency( code );
        serverCurrencyNew.SetInitialAmount( initialAmount );
        return serverCurrencyNew;
    }

    // initial saving of the first balance into an instance of this class
    private void SetInitialAmount( int initialAmount )
    {
        serverBal = initialAmount;
    }

    // in case we need to auto-sync at some point
    internal void SetSyncThreshold(int threshold)
    {
        syncThreshold = threshold;
    }

    private void TransferBalance( ref int source, ref int target)
    {
        target += source;
        source = 0;
    }

    /// <summary>
    /// To locally modify the current amount of this currency.
    ///
    /// The amount that will be reflected upon return (and retrievable via Balance)
    /// will be kept track of and sent to the server as a delta on the next sync.
    ///
    /// WARNING: skipping on saving after making the last modification to the value using
    /// this method may lose the transaction upon closing.
    /// </summary>
    internal void ModifyBalance( int delta, string source )
    {
         // The source is ignored, so every delta goes into one running total and nothing is kept
         // per transaction.
         localBal += delta;
    }

    internal void Save()
    {
        Game.Save.SetStringValue( m_code, JsonUtility.ToJson( this ) );
    }

    internal bool HasUnsynced()
    {
        return localBal != 0;
    }

    internal bool NeedsToSync()
    {
        // Any spend (a negative local balance) forces a sync; gains only do so once they exceed
        // the threshold, e.g. a threshold of 50 lets 50 wait and 51 sync.
        return localBal < 0 || localBal > syncThreshold;
    }

    internal int GetUnsynced()
    {
        return localBal;
    }

    /// <summary>
    /// Restores the values so that there is a single Server balance, 0 syncBal and 0 localBal
    /// </summary>
    internal void OnInitialSync( int currentServerBalance, bool clearUnsynced )
    {
        // With clearUnsynced, pending local and in-flight amounts are discarded and the server
        // value wins outright.
        if( clearUnsynced )
        {
            serverBal = currentServerBalance;
            localBal = 0;
            syncBal = 0;
        }
        else
        {
            // if we got the initial value from somewhere like the Wallet, then we have already sync'ed
            // at this moment if syncBal squares with the difference between the balances
            if( syncBal != 0 )
            {

                // (as currently storing an initial value resets the syncBal), at this point the difference between the previous local balance and the previous server balance becomes the local deltaBalance
                if( currentServerBalance - serverBal == syncBal )
                {
                    // balance already synchronized
                    Debug.LogError( $"ServerCurrency OnInitialSync, Had vestigial sync balance, but matches server balance." );
                    syncBal = 0;
                }
                else
                {
                    // sync has not occurred, so this deal must be performed locally
                    Debug.LogError( $"ServerCurrency OnInitialSync, Had vestigial sync balance, moving to local." );
                    // Otherwise the in-flight amount is treated as never applied and is queued
                    // again with the local changes.
                    TransferBalance( ref syncBal, ref localBal );
                }
            }

            // restore balances
            serverBal = currentServerBalance;
        }
    }

    /// <summary>
    /// This operation is to be called to sync the current local balance to the server
    /// (like what happens when the game is closed), but preserving the remote balance (serverBal)
    /// and keeping the amount so that it can be settled later ( syncBal ).
    /// </summary>
    internal int OnBalanceSyncRequest()
    {
        // Save this value in case the transaction fails.
        int deltaBalanceToBeSynced = localBal;

        // performed once, when  Sync is called on Singleton class
        TransferBalance( ref localBal, ref syncBal );

        return deltaBalanceToBeSynced;
    }

    /// <summary>
    /// Invoked from the BackendMagager (coroutine space), on a success
    /// and on a failure.
    /// </summary>
    /// <param name="res">If res is null, the request has failed</param>
    internal void OnBalanceSyncResponse( BackendManager.TransactionResult res )
    {
        // The balance was synchronized
        if( res.NotNull() ) // We have recieved a valid transaction result
        {
            // FINAL BALANCE, this should happen only once in this routine
            syncBal -= res.BalanceChange;
            serverBal = res.Balance;

            if( syncBal != 0 )
            {
                Debug.LogError($"ServerCurrency OnBalanceSync Balance Change {res.BalanceChange} does not match syncBal {syncBal}");
            }
        }
        else // The balance synchronisation with the server has failed
        {
            // restore the balance to be locally settled
            TransferBalance( ref syncBal, ref localBal );
        }
        // Any mismatch left after a success is thrown away, so the server balance becomes the only
        // truth; on failure this is already 0.
        syncBal = 0;

        // Saved right away so the settled state survives the app closing.
        Save();
    }
}
