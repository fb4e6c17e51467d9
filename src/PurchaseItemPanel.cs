/*
 * Plain holder, not a MonoBehaviour, for the title, boost, sprite and billing-state widgets of one
 * purchase item.
 */
using UnityEngine;

public class PurchaseItemPanel
{
    public UILocalize titleLabel;
    public UILabel titleLabelContent;
    public UILocalize boostLabel;
    public UILabel boostLabelContent;
    public UISprite boostSprite;
    public UILabel billStateLabel;
}
