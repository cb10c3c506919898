/*
 * Plays a window rattle when this object's collider is clicked, unless the pointer is over an
 * event-system UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowInteraction : MonoBehaviour
{
    void OnMouseDown()
    {
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return;

        if (AudioManager.instance != null)
            AudioManager.instance.PlayWindowRattle();
    }
}
