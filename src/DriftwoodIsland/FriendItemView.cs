/*
 * Shows a friend's location on the map as an explore tile carrying the friend's picture. Setting
 * Connection requests the image through SocialManager and refreshes the tile. The image handler
 * only accepts the current connection and unsubscribes after handling it. The tile hides itself
 * whenever no slot is found.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.EventSystems;


namespace DriftwoodIsland
{
    public class FriendItemView : ExploreView
    {
        [SerializeField]
        private RawImage rawImage;

        private FriendConnection connection;
        public FriendConnection Connection
        {
            set
            {
                // Setting a connection starts a load and refreshes at once. The texture arrives
                // later through OnImageUpdated.
                connection = value;
                UpdateImage();

                Refresh();
            }
            get { return connection; }
        }

        private MapSlot targetSlot;

        FriendExplore friendExplore;

        public RectTransform area;

        public override void OnModelChange()
        {
            base.OnModelChange();
            if(model == null)
            {
                return;
            }
            friendExplore = (model as FriendExplore);

            if (friendExplore != null)
            {
                // For friend explores the slot is resolved here, after the base has cleared it.
                this.Slot = friendExplore.GetSlotBySlotId();
            }
        }

        void UpdateImage()
        {
            if (SocialManager.instance != null)
            {
                SocialManager.instance.onImageLoad.AddListener(OnImageUpdated);
                SocialManager.instance.LoadImage(connection);
            }
        }

        void OnImageUpdated(FriendConnection fc)
        {
            // Callbacks for other connections are ignored, and the subscription stays in place.
            if (fc != connection)
                return;
            if (fc.image != null)
            {
                this.rawImage.texture = fc.image;
            }

            if (SocialManager.instance != null)
            {
                SocialManager.instance.onImageLoad.RemoveListener(OnImageUpdated);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Without a slot the whole tile is hidden. A later Refresh that finds a slot shows it
            // again.
            if (this.Slot == null)
            {
                this.gameObject.SetActive(false);
                return;
            }
            
            if (!this.gameObject.activeSelf)
                this.gameObject.SetActive(true);
        }

        public override void Clear()
        {
            if (SocialManager.instance != null)
            {
                SocialManager.instance.onImageLoad.RemoveListener(OnImageUpdated);
            }
            base.Clear();
        }
    }
}
