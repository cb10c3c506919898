/*
 * Sizes a chat bubble to fit its message. It measures the wrapped text, adds padding, and pins
 * both the background and the text to the top-left corner. It then sets the row's layout height so
 * the surrounding list spaces each row by its bubble height.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ChatBubbleUI : MonoBehaviour
{
    [Header("References")]
    public RectTransform bubbleBg;
    public RectTransform textRect;
    public TextMeshProUGUI messageText;
    public LayoutElement rowLayoutElement;

    [Header("Sizing")]
    public float maxBubbleWidth = 135f;
    public float minBubbleWidth = 34f;
    public float leftPadding = 12f;
    public float rightPadding = 12f;
    public float topPadding = 8f;
    public float bottomPadding = 8f;

    [Header("Spacing")]
    public float extraBottomGap = 10f;

    public void SetText(string message)
    {
        if (bubbleBg == null || textRect == null || messageText == null)
            return;

        messageText.text = message;

        messageText.textWrappingMode = TextWrappingModes.Normal;
        messageText.overflowMode = TextOverflowModes.Overflow;
        messageText.ForceMeshUpdate();

        // Example with the defaults: text wraps at 135 - 12 - 12 = 111. A measured 60 x 20 text
        // gives an 84 x 36 bubble and a 46-high row; a 5-wide text would give 29 and is widened to
        // the 34 minimum.
        float maxTextWidth = maxBubbleWidth - leftPadding - rightPadding;
        Vector2 preferred = messageText.GetPreferredValues(message, maxTextWidth, 1000f);

        float bubbleWidth = preferred.x + leftPadding + rightPadding;
        bubbleWidth = Mathf.Clamp(bubbleWidth, minBubbleWidth, maxBubbleWidth);

        float bubbleHeight = preferred.y + topPadding + bottomPadding;

        bubbleBg.anchorMin = new Vector2(0f, 1f);
        bubbleBg.anchorMax = new Vector2(0f, 1f);
        bubbleBg.pivot = new Vector2(0f, 1f);
        bubbleBg.anchoredPosition = Vector2.zero;
        bubbleBg.sizeDelta = new Vector2(bubbleWidth, bubbleHeight);

        textRect.anchorMin = new Vector2(0f, 1f);
        textRect.anchorMax = new Vector2(0f, 1f);
        textRect.pivot = new Vector2(0f, 1f);
        textRect.anchoredPosition = new Vector2(leftPadding, -topPadding);
        textRect.sizeDelta = new Vector2(bubbleWidth - leftPadding - rightPadding, preferred.y);

        if (rowLayoutElement != null)
        {
            rowLayoutElement.preferredHeight = bubbleHeight + extraBottomGap;
            rowLayoutElement.minHeight = bubbleHeight + extraBottomGap;
        }

        // The bubble is rebuilt before this row, so the row's rebuild sees the bubble's new size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(bubbleBg);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}
