/*
 * Swaps the font of every TextMeshPro input field under this object between a blurred font and the
 * default font, according to the current license type. Start loads both fonts once into static
 * fields that all instances share. It then subscribes to license changes and applies the current
 * license straight away. OnDestroy removes the subscription.
 */
using TMPro;
using UnityEngine;

public class BlurText : MonoBehaviour
{
    private static TMP_FontAsset blurFontAsset;
    private static TMP_FontAsset defaultFontAsset;

    void Start()
    {
        if (blurFontAsset == null)
        {
            blurFontAsset = Resources.Load("Fonts/Font_Blur", typeof(TMP_FontAsset)) as TMP_FontAsset;
        }

        if (defaultFontAsset == null)
        {
            defaultFontAsset = TMP_Settings.defaultFontAsset;
        }

        UiEvents.Instance.SubscriptionStatusChanged += onSubscriptionStatusChanged;
        Altom.AltTester.Server.LicenseType licenseType = SubscriptionController.GetCapabilities().LicenseType;
        onSubscriptionStatusChanged(licenseType);
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.SubscriptionStatusChanged -= onSubscriptionStatusChanged;
    }

    void onSubscriptionStatusChanged(Altom.AltTester.Server.LicenseType licenseType)
    {
        var components = gameObject.GetComponentsInChildren<TMP_InputField>();
        foreach (var component in components)
        {
            // COMMUNITY selects the blurred font, and every other license type restores the
            // default font.
            component.fontAsset = licenseType == Altom.AltTester.Server.LicenseType.COMMUNITY ? blurFontAsset : defaultFontAsset;
        }
    }
}
