/*
 * Switches a 2D phone between closed, notification and open close-up views on mouse clicks, and
 * copies its open flag onto an optional sibling instance. Update reads left clicks: while closed,
 * a click on this object's own collider opens the phone; while open, any click that misses the
 * close-up's collider closes it. OpenPhone and ClosePhone swap the visible objects, play sounds
 * and tell the chat controller, while ShowClosedState and ShowNotificationState set views
 * silently. SyncOther stamps the sibling with the current frame, so a sibling whose Update runs
 * later in that frame ignores the same click.
 */
using UnityEngine;

public class PhoneInteraction : MonoBehaviour
{
    public GameObject phoneClosed;
    public GameObject phoneNotification;
    public GameObject phoneOpenCloseup;
    public PhoneChatController chatController;

    [Header("Optional sibling phone script")]
    public PhoneInteraction otherPhoneInteraction;

    [Header("State")]
    public bool canOpenPhone = false;
    private bool isPhoneOpen = false;
    // The frame in which the sibling last set this script's state.
    private int syncedFrame = -1;

    public bool IsPhoneOpen => isPhoneOpen;

    void Update()
    {
        // Only the frame in which the left button goes down counts.
        if (!Input.GetMouseButtonDown(0))
            return;

        if (!canOpenPhone)
            return;

        // The sibling already acted on this frame's click, so it is not taken a second time.
        if (Time.frameCount == syncedFrame)
            return;

        // Converts the cursor to world space and takes one 2D collider at that point, or null when
        // there is none.
        Collider2D hitCollider = Physics2D.OverlapPoint(
            Camera.main.ScreenToWorldPoint(Input.mousePosition)
        );

        // Closed phone click
        if (!isPhoneOpen)
        {
            // While closed, the click must land on this object's own collider; clicks elsewhere
            // are ignored.
            if (hitCollider != null && hitCollider.gameObject == gameObject)
            {
                OpenPhone();
            }
            return;
        }

        // Open phone click
        if (phoneOpenCloseup != null)
        {
            Collider2D openPhoneCollider = phoneOpenCloseup.GetComponent<Collider2D>();
            // A click on the open close-up keeps the phone open; any other click, or any click at
            // all when the close-up has no collider, closes it.
            if (openPhoneCollider != null && hitCollider == openPhoneCollider)
            {
                return;
            }
        }

        ClosePhone();
    }

    /// <summary>
    /// Copies the open flag and canOpenPhone onto the sibling so both scripts agree on which click
    /// comes next, and the sibling skips the click that caused it. The sibling's visuals and sounds
    /// are not touched.
    /// </summary>
    private void SyncOther(bool openState)
    {
        if (otherPhoneInteraction != null)
        {
            otherPhoneInteraction.isPhoneOpen = openState;
            otherPhoneInteraction.syncedFrame = Time.frameCount;
            otherPhoneInteraction.canOpenPhone = canOpenPhone;
        }
    }

    /// <summary>
    /// Sets the flag on both scripts but leaves the sibling's syncedFrame alone, so the sibling
    /// still takes this frame's click.
    /// </summary>
    public void EnablePhoneInteraction()
    {
        canOpenPhone = true;

        if (otherPhoneInteraction != null)
        {
            otherPhoneInteraction.canOpenPhone = true;
        }
    }

    public void OpenPhone()
    {
        // Before EnablePhoneInteraction or ShowNotificationState runs, opening does nothing,
        // whereas ClosePhone has no such check.
        if (!canOpenPhone) return;

        isPhoneOpen = true;
        SyncOther(true);

        if (phoneClosed != null) phoneClosed.SetActive(false);
        if (phoneNotification != null) phoneNotification.SetActive(false);
        if (phoneOpenCloseup != null) phoneOpenCloseup.SetActive(true);

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneOpen();

        if (chatController != null)
            chatController.HandlePhoneOpened();
    }

    public void ClosePhone()
    {
        isPhoneOpen = false;
        SyncOther(false);

        if (phoneClosed != null) phoneClosed.SetActive(true);
        if (phoneNotification != null) phoneNotification.SetActive(false);
        if (phoneOpenCloseup != null) phoneOpenCloseup.SetActive(false);

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneClose();

        if (chatController != null)
            chatController.HandlePhoneClosed();
    }

    /// <summary>
    /// Sets the same views as ClosePhone but plays no close sound.
    /// </summary>
    public void ShowClosedState()
    {
        isPhoneOpen = false;
        SyncOther(false);

        if (phoneClosed != null) phoneClosed.SetActive(true);
        if (phoneNotification != null) phoneNotification.SetActive(false);
        if (phoneOpenCloseup != null) phoneOpenCloseup.SetActive(false);

        if (chatController != null)
            chatController.HandlePhoneClosed();
    }

    public void ShowNotificationState()
    {
        isPhoneOpen = false;
        // EnablePhoneInteraction runs before SyncOther, so the canOpenPhone value copied onto the
        // sibling is already true.
        EnablePhoneInteraction();
        SyncOther(false);

        if (phoneClosed != null) phoneClosed.SetActive(false);
        if (phoneNotification != null) phoneNotification.SetActive(true);
        if (phoneOpenCloseup != null) phoneOpenCloseup.SetActive(false);

        if (chatController != null)
            chatController.HandlePhoneClosed();
    }
}
