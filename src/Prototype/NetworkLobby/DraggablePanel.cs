/*
 * Moves the panel by the pointer's drag delta on each drag event, so the panel follows the
 * pointer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Prototype.NetworkLobby {
    public class DraggablePanel : MonoBehaviour, IDragHandler
    {
        public void OnDrag(PointerEventData eventData)
        {
            this.transform.Translate(eventData.delta);
        }
    }
}
