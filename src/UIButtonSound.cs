/*
 * Plays the shared AudioManager's hover and press sounds when the pointer enters or clicks this UI
 * element, and does nothing when no AudioManager exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonSound : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (AudioManager.instance != null)
            AudioManager.instance.PlayButtonHover();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (AudioManager.instance != null)
            AudioManager.instance.PlayButtonPress();
    }
}
