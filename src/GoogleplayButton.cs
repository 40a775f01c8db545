/*
 * Keeps a Google Play sign-in button's label and extra UI button in step with the connection and
 * the current language. Start listens to connection updates only when the connection exists and is
 * enabled, always listens to localization updates, and then sets the label once. OnClick toggles
 * between logging out and connecting, and ShowUI forwards to the connection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland;

public class GoogleplayButton : UIBehaviour
{
    #region VARIABLES

    [SerializeField] private    Button                          button;
    [SerializeField] private    TMPro.TextMeshProUGUI           text;
    [SerializeField] private    Button                          buttonUI;

    private GoogleplayConnection                                connection;

    #endregion VARIABLES
    #region MONOBEHAVIOUR

    protected override void Start()
    {
		connection = SocialManager.GetConnection<GoogleplayConnection>();

		if (connection == null || !connection.isEnabled)
		{
			// Only the Button component is disabled; the label below still updates with the
			// language.
			button.enabled = false;
		}
		else
		{
			connection.OnUpdate.AddListener(OnUpdate);
        }

		Localization.OnUpdate.AddListener(OnUpdate);

		OnUpdate();
    }

    protected override void OnDestroy()
    {
		if (connection != null)
		{
			connection.OnUpdate.RemoveListener(OnUpdate);
		}

		connection = null;
		Localization.OnUpdate.RemoveListener(OnUpdate);
    }

    #endregion MONOBEHAVIOUR
    #region METHODS

    public void OnClick()
    {
        if (connection)
        {
            if (connection.IsLoggedIn)
            {
                connection.Logout();
            }
            else
            {
                connection.Connect();
            }
        }
    }

    /// <summary>
    /// The extra UI button is visible only when the connection is enabled, connected and logged in;
    /// every other state hides it.
    /// </summary>
    private void OnUpdate()
    {
		if (connection == null || !connection.isEnabled)
		{
            text.text = Localization.Get(114);
            buttonUI.gameObject.SetActive(false);
        }
		else if (!connection.IsConnected || !connection.IsLoggedIn)
		{
            text.text = Localization.Get(112);
            buttonUI.gameObject.SetActive(false);
        }
		else
		{
            text.text = Localization.Get(630);
            buttonUI.gameObject.SetActive(true);
        }
    }

    public void ShowUI()
    {
        if (connection != null)
        {
            connection.ShowUI();
        }
    }

    #endregion METHODS
}
