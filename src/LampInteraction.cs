using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Toggles the room between lit-with-shadows and dark on click; the lamp starts lit and each click
/// flips it.
/// </summary>
public class LampInteraction : MonoBehaviour
{
    [Header("Background Layers")]
    public GameObject bgLightsOff;      // Sprite 2: بدون سایه‌ها
    public GameObject bgLightsShadows;  // Sprite: با سایه‌ها

    [Header("Desk Figure Shadows")]
    public GameObject[] figureShadows;  // سایه‌های فیگور روی میز

    private bool lampIsOn = true;

    private void Start()
    {
        // موقع بازی: لامپ روشن
        SetLampState(true, false);
    }

    /// <summary>
    /// Requires a collider on this object for OnMouseDown to fire.
    /// </summary>
    private void OnMouseDown()
    {
        // اگر روی UI (دکمه‌ها و ...) کلیک شده، لامپ رو خاموش/روشن نکن
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        // تغییر وضعیت لامپ
        SetLampState(!lampIsOn, true);
    }

    /// <summary>
    /// The two backgrounds are always set opposite, so exactly one shows when both are assigned;
    /// null entries are skipped.
    /// </summary>
    private void SetLampState(bool turnOn, bool playSound)
    {
        lampIsOn = turnOn;

        // بک‌گراند: خاموش / روشن با سایه
        if (bgLightsOff != null)
            bgLightsOff.SetActive(!lampIsOn);

        if (bgLightsShadows != null)
            bgLightsShadows.SetActive(lampIsOn);

        // سایه‌های روی فیگور
        if (figureShadows != null)
        {
            foreach (var shadow in figureShadows)
            {
                if (shadow != null)
                    shadow.SetActive(lampIsOn);
            }
        }

        // صدا
        if (playSound && AudioManager.instance != null)
        {
            if (lampIsOn)
                AudioManager.instance.PlayLampOn();
            else
                AudioManager.instance.PlayLampOff();
        }
    }
}
