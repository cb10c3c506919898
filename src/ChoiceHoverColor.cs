/*
 * Tints a choice's text while the pointer is over it and restores the normal colour on exit, and
 * also on enable and disable, so a choice hidden while hovered does not come back tinted.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ChoiceHoverColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI text;
    public Color normalColor = Color.white;
    public Color hoverColor = new Color(1f, 0.9f, 1f); // pale pink

    void Awake()
    {
        ApplyNormal();
    }

    void OnEnable()
    {
        ApplyNormal();
    }

    void OnDisable()
    {
        ApplyNormal();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (text == null) return;
        text.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ApplyNormal();
    }

    private void ApplyNormal()
    {
        if (text == null) return;
        text.color = normalColor;
    }
}
