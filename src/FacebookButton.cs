/*
 * Keeps a sign-in button's label and disconnect control in step with the Facebook connection and
 * the current language. Start disables the button when the connection is missing or disabled;
 * otherwise it wires clicks and connection updates. In every case it listens for localization
 * changes and sets the label once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland;

public class FacebookButton : UIBehaviour
{
    #region VARIABLES
    
    [SerializeField] private    Button                      button;
    [SerializeField] private    TMPro.TextMeshProUGUI       text;
    [SerializeField] private    GameObject                  ButtonDisconnect;

    private FacebookConnection                              connection;

    #endregion VARIABLES
    #region MONOBEHAVIOUR

    
    protected override void Start()
    {
        connection = SocialManager.GetConnection<FacebookConnection>();

        // Localization updates are still observed below, so the label for the disabled state
        // follows the language.
        if (connection == null || !connection.isEnabled)
        {
            button.enabled = false;
        }
        else
        {
            button.onClick.AddListener(OnClick);
            connection.OnUpdate.AddListener(OnUpdate);
        }

        Localization.OnUpdate.AddListener(OnUpdate);

        OnUpdate();
    }

    /// <summary>
    /// Removes the listeners this button registered, including the connection's OnUpdate listener.
    /// </summary>
    protected override void OnDestroy()
    {
        if (connection)
        {
            connection.OnUpdate.RemoveListener(OnUpdate);
        }
        connection = null;
        Localization.OnUpdate.RemoveListener(OnUpdate);
        button.onClick.RemoveAllListeners();
    }

    #endregion MONOBEHAVIOUR
    #region METHODS

    public void OnDisconnectClick()
    {
        if (connection)
        {
            connection.Logout();
        }
    }

    private void OnClick()
    {
        if (!connection)
        {
            return;
        }

        // A logged-out player is sent to connect, and a logged-in player gets the friend invite
        // flow instead.
        if (!connection.IsLoggedIn)
        {
            connection.Connect();
        }
        else
        {
            connection.InviteFriends();
        }
    }

    private void OnUpdate()
    {
        // Hidden first, so only the branch that is both connected and logged in shows the
        // disconnect control.
        ButtonDisconnect.SetActive(false);

        if (connection == null || !connection.isEnabled)
        {
            text.text = Localization.Get(111);
        }
        else if (!connection.IsConnected || !connection.IsLoggedIn)
        {
            text.text = Localization.Get(109);
            ButtonDisconnect.SetActive(false);
        }
        else
        {
            text.text = Localization.Get(137);
            ButtonDisconnect.SetActive(true);
        }
    }

    #endregion METHODS
}
