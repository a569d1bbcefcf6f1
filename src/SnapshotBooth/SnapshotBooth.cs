using System;
using System.Collections;
using UnityEngine;

namespace SnapshotBooth
{
    /// <summary>
    /// Takes a picture of a snapshot layout for sharing.
    /// </summary>
    public class SnapshotBooth : MonoBehaviour
    {
        /// <summary>
        /// The layout (an instance of an inactive prefab) is shown under the booth, and its picture
        /// is read back at the end of the frame and handed to onSnapshot.
        /// </summary>
        public void SnapshotIt(ISnapshotable target, Action<Texture2D> onSnapshot)
        {
            var layout = (RectTransform)((Component)target).transform;
            layout.SetParent(transform);
            layout.gameObject.SetActive(true);
            StartCoroutine(TakeSnapshot(layout, onSnapshot));
        }

        private IEnumerator TakeSnapshot(RectTransform layout, Action<Texture2D> onSnapshot)
        {
            yield return new WaitForEndOfFrame();

            int width = (int)layout.rect.width;
            int height = (int)layout.rect.height;
            var target = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
            var previous = RenderTexture.active;
            RenderTexture.active = target;
            var snapshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
            snapshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            snapshot.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);

            onSnapshot(snapshot);
        }
    }
}
