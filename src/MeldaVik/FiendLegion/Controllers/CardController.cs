/*
 * Sets up how a card unit looks on the board and which highlight effects it shows. SetUnit picks
 * the card's own mesh and material when it has one. Otherwise it uses the tier's default mesh and
 * material with the card's sprite placed by its unit offset. HighlightOn registers the unit with
 * BoardManager and records the type on the CardUnit.
 */
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using MeldaVik.FiendLegion.Managers;

namespace MeldaVik.FiendLegion.Controllers
{
    public class CardController : UnitController
    {
        public Sprite attackIcon = null;
        public Sprite healIcon = null;
        public Sprite attackActionIcon = null;
        public Sprite healActionIcon = null;
        public Sprite buffActionIcon = null;
        public Sprite debuffActionIcon = null;
        /// <summary>
        /// Holds the unit from SetUnit cast to CardUnit, so SetUnit must run before either
        /// highlight method is used.
        /// </summary>
        CardUnit _cardUnit = null;

        public override void SetUnit(UnitBase unit)
        {
            base.SetUnit(unit);
            _cardUnit = unit as CardUnit;

            if (unit.Card.unitMesh == null)
            {
                meshFilter.mesh = unit.Card.tier.defaultUnitMesh;
                meshRenderer.sharedMaterial = unit.Card.tier.defaultUnitMaterial;
                artwork.sprite = _cardUnit.Card.UnitTexture;
                artwork.transform.localPosition = _cardUnit.Card.Offset.UnitPos;
                artwork.transform.localScale = Vector3.one * _cardUnit.Card.Offset.UnitScale;
                artwork.gameObject.SetActive(true);
            }
            else
            {
                meshFilter.mesh = unit.Card.unitMesh;
                meshRenderer.sharedMaterial = unit.Card.unitMaterial;
                artwork.gameObject.SetActive(false);
            }
        }
        public override void HighlightOff()
        {
            efxOperability.gameObject.SetActive(false);
            efxUnderAttack.gameObject.SetActive(false);
            efxSelection.gameObject.SetActive(false);

            _cardUnit.CurHighlightType = HighlightType.None;
        }
        public override void HighlightOn(HighlightType type)
        {
            BoardManager.Instance.AddToHighlighted(_cardUnit);
            // Chosen, FriendTargeted and OppoTargeted first clear other effects so only one shows.
            // Operatable is added on top of whatever is already showing.
            switch (type)
            {
                case HighlightType.Chosen:
                    HighlightOff();
                    efxSelection.gameObject.SetActive(true);
                    break;
                case HighlightType.FriendTargeted:
                    HighlightOff();
                    efxSelection.gameObject.SetActive(true);
                    break;
                case HighlightType.OppoTargeted:
                    HighlightOff();
                    efxUnderAttack.gameObject.SetActive(true);
                    break;
                case HighlightType.Operatable:
                    efxOperability.gameObject.SetActive(true);
                    break;
            }
            // The type is set after the switch, because HighlightOff inside the cases resets it to
            // None.
            _cardUnit.CurHighlightType = type;

        }

    }
}
