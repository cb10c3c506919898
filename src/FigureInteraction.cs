/*
 * Lets the player hand over the revealed figure by clicking it. While GameManager allows it, a
 * click on this object's own collider plays the packing sound and hides the figure. It then clears
 * the permission, closes the phone and tells the chat controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FigureInteraction : MonoBehaviour
{
    public PhoneChatController chatController;
    public PhoneInteraction phoneInteraction;

    void Update()
    {
        if (!GameManager.instance.figureCanBeGivenAway)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            // Clicks on UI such as the pause menu must not reach the figure underneath.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

            Collider2D hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (hit != null && hit.gameObject == gameObject)
            {
                // Play figure packed Sound
                if (AudioManager.instance != null)
                AudioManager.instance.PlayFigurePacked();

                gameObject.SetActive(false);
                // Cleared before the chat is notified, so later Updates return early and the
                // figure cannot be given away twice.
                GameManager.instance.figureCanBeGivenAway = false;

                if (phoneInteraction != null)
                    phoneInteraction.ClosePhone();

                if (chatController != null)
                    chatController.OnFigureGivenAway();
            }
        }
    }
}
