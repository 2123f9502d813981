/*
 * Plain data describing one dialog: its kind, its text, up to three button labels, two kinds of
 * image, flags for its variety, and the callback. It holds no logic. UIDialog reads these fields.
 */
using System;
using UnityEngine;

/// <summary>
/// One dialog request as UIDialog queues it.
/// </summary>
public class UIDialogSetup
{
    public enum DialogID
    {
        /// <summary>
        /// An ordinary dialog.
        /// </summary>
        NONE = 0,
        STARFISHPROMO,
        GDPR_AGECONSENT,
        GDPR_FEATURECONSENT,
        GDPR_ADVERTISINGCONSENT
    }

    public DialogID dialogID = DialogID.NONE;
    public string title;
    public string body;
    public string button0;
    public string button1;
    public string button2;
    public Texture2D bodyImage;
    public Sprite image;
    public bool isReminder;
    public bool isEvent;
    public bool isEventAnnouncement;
    public bool isMoreInfo;
    /// <summary>
    /// The default asks UIDialog to localise everything, using its ALL flag.
    /// </summary>
    public UIDialog.LocaliseFlags m_localiseFlags = UIDialog.LocaliseFlags.ALL;
    /// <summary>
    /// Receives which of the dialog's buttons was pressed.
    /// </summary>
    public Action<UIDialog.ButtonPressed> action;
}
