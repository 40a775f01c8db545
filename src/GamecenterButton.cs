/*
 * A Game Center button that hides its own game object as soon as it starts. OnDestroy still
 * detaches localization and click listeners. The label logic picks one of three localized texts
 * depending on whether the connection is enabled, connected and logged in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland;

public class GamecenterButton : UIBehaviour
{
    #region VARIABLES

    [SerializeField] private    Button                      button;
    [SerializeField] private    TMPro.TextMeshProUGUI                      text;

    private GamecenterConnection                              connection;

    #endregion VARIABLES
    #region MONOBEHAVIOUR

    
    protected override void Start()
    {
        gameObject.SetActive(false);
     }

    protected override void OnDestroy()
    {
        connection = null;
        Localization.OnUpdate.RemoveListener(OnUpdate);
        button.onClick.RemoveAllListeners();
    }

    #endregion MONOBEHAVIOUR
    #region METHODS

    private void OnClick()
    {
        // When logged in, a click opens the platform achievements screen through Unity's Social
        // API; otherwise it starts a connect.
        if (connection)
        {
            if (connection.IsLoggedIn)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                connection.Connect();
            }
        }
    }

    private void OnUpdate()
    {
        if (connection == null || !connection.isEnabled)
        {
            text.text = Localization.Get(117);
        }
        else if (!connection.IsConnected || !connection.IsLoggedIn)
        {
            text.text = Localization.Get(115);
        }
        else
        {
            text.text = Localization.Get(116);
        }
    }

    #endregion METHODS
}
