/*
 * Shows the progress of one AsyncOperation by stretching a RectTransform's width. Animate
 * registers the operation and enables the camera. Update then scales the width each frame and
 * turns the camera off once the operation is done.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class Progress : MonoBehaviour
    {
        [SerializeField]
        protected Camera targetCamera;

        [SerializeField]
        protected Canvas targetCanvas;

        [SerializeField]
        protected RectTransform targetProgress;

        /// <summary>
        /// Full-size bar captured in Awake, before any scaling.
        /// </summary>
        private Vector2 sizeDelta;

        private AsyncOperation asyncOperation;

        private static Progress instance;

        void Awake()
        {
            instance = this;
            sizeDelta = targetProgress.sizeDelta;
        }

        /// <summary>
        /// Depends on Awake having set instance, and sets the bar width immediately from the
        /// current progress.
        /// </summary>
        public static void Animate(AsyncOperation operation)
        {
            instance.asyncOperation = operation;
            instance.targetCamera.enabled = true;
            instance.targetProgress.sizeDelta = new Vector2(operation.progress * instance.sizeDelta.x, instance.sizeDelta.y);
        }

        protected void Update()
        {
            // The width is the full width times progress, so a 200-unit bar at 0.45 becomes 90.
            if (asyncOperation != null && asyncOperation.progress < 1f)
            {
                targetProgress.sizeDelta = new Vector2(sizeDelta.x * asyncOperation.progress, sizeDelta.y);
            }
            else if (asyncOperation != null && asyncOperation.isDone)
            {
                asyncOperation = null;
                targetCamera.enabled = false;
            }
        }
    }
}
