/*
 * Popup whose title and body text come from the optional "titleText" and "bodyText" properties;
 * any text that is absent keeps the prefab's own label text. A press is routed through the veil
 * click handler, so it closes the popup the same way tapping the veil does.
 */
using UnityEngine;
using Core;
using Kitty.UI.Popup;

public class BonusTaskStartPopup : BasePopup {
    [SerializeField]
    private TMPro.TextMeshPro titleLabel;

    [SerializeField]
    private TMPro.TextMeshPro bodyLabel;

    public override void Init(PopupDef popupDef, System.Action<BasePopup> ctaCallback, System.Action<BasePopup> cancelCallback, PropertyContainer properties)
    {
        base.Init(popupDef, ctaCallback, cancelCallback, properties);

        // One out variable is reused for both lookups; each label is set only when its own key is
        // found.
        string text;

        if(properties.TryGet<string>("titleText", out text))
        {
            titleLabel.text = text;
        }

        if (properties.TryGet<string>("bodyText", out text))
        {
            bodyLabel.text = text;
        }
    }

    public void OnPressed()
    {
        // A press is handled exactly as a veil click is.
        OnVeilClicked();
    }
}
