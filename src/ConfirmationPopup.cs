/*
 * Fills a powerup confirmation popup with the header, body, icon and price for one powerup type,
 * then animates its background in or out. The confirm and close buttons pass this popup back to
 * the layout, which also supplies the tween duration.
 */
using System;
using DG.Tweening;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ConfirmationPopup : MonoBehaviour
{
    public Image background;
    public Button closeButton;
    public Button confirmButton;

    public LocalizedText header;
    public LocalizedText body;
    public LocalizedText coins;
    public Image icon;
    public PowerupType type;

    public GameplayLayout layout;

    public void OnConfirmButtonPressed()
    {
        layout.OnPopupConfirmPressed(this);
    }

    public void OnCloseButtonPressed()
    {
        layout.OnPopupCancelPressed(this);
    }

    public void ShowWithType(PowerupType type, float scale = 1, float delay = 0)
    {
        // The layout is fetched lazily because popupShowTime is read from it below, and both
        // button handlers also call into it.
        if (layout == null)
        {
            layout = GameplayManager.instance.gameplayLayout;
        }

        // Hint sets its price key directly, while the other types put a fixed amount into the
        // powerup_price_coins text, such as "25" for Skip.
        switch (type)
        {
            case PowerupType.Hint:
                header.text = "powerup_hint";
                body.text = "powerup_sure_use_hint";
                icon.sprite = GameplayManager.instance.powerupManager.HintIcon;
                coins.text = "powerup_price_hint";
                break;
            case PowerupType.Time:
                header.text = "powerup_add_time";
                body.text = "powerup_sure_add_time";
                icon.sprite = GameplayManager.instance.powerupManager.TimeIcon;
                coins.ReplaceAndLocalize("powerup_price_coins", "10");
                break;
            case PowerupType.Skip:
                header.text = "powerup_skip";
                body.text = "powerup_sure_skip_image";
                icon.sprite = GameplayManager.instance.powerupManager.SkipIcon;
                coins.ReplaceAndLocalize("powerup_price_coins", "25");
                break;
            case PowerupType.Remove:
                header.text = "powerup_trash";
                body.text = "powerup_sure_use_trash";
                icon.sprite = GameplayManager.instance.powerupManager.RemoveIcon;
                coins.ReplaceAndLocalize("powerup_price_coins", "60");
                break;
            default:
                // Any other type throws before the field is set or the tween starts, so the popup
                // keeps its previous type.
                throw new ArgumentOutOfRangeException();
        }

        // The parameter shadows the field, so this.type is needed to store it for the layout's
        // confirm and cancel handlers.
        this.type = type;
        // Scales from its current size up to the given scale with an overshooting ease; Hide below
        // shrinks it to zero with the matching ease.
        background.rectTransform.DOScale(Vector3.one * scale, layout.popupShowTime).SetEase(Ease.OutBack).SetDelay(delay);
    }

    public void Hide(float delay = 0)
    {
        background.rectTransform.DOScale(Vector3.zero, layout.popupShowTime).SetEase(Ease.InBack).SetDelay(delay);
    }
}
