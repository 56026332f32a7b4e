// A stand-in for the Unity engine: the event system and the canvas's raycaster.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
        public static EventSystem current { get { return GameObject.All<EventSystem>().FirstOrDefault(); } }
    }

    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public int depth;
        public GameObject gameObject;
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : Component
    {
        // Each object at or below the raycaster's whose screen rectangle holds the pointer; its depth
        // is its place in the scene, as objects made later are drawn over those made before.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (GameObject candidate in GameObject.scene)
            {
                GameObject above = candidate;
                while (above != null && above != gameObject)
                {
                    above = above.transform.parent?.gameObject;
                }
                if (above != null && candidate.transform is RectTransform rectTransform &&
                    rectTransform.ScreenRect().Contains(eventData.position))
                {
                    resultAppendList.Add(new RaycastResult { depth = GameObject.scene.IndexOf(candidate), gameObject = candidate });
                }
            }
        }
    }
}
