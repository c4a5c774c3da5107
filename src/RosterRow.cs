/*
 * Sits on each roster row and forwards its pointer events to the owning CampUi. This lets clicks,
 * hover and drags act per row without rebuilding the grid. The fields hold the row's visual parts
 * and animation state for the owner to drive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimMenu
{
    // Pointer handlers por LINHA (não pela grade): make-ativo e drag sem reconstruir a grade.
    internal sealed class RosterRow : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler,
                                      IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Must be assigned before any pointer event arrives, since every handler calls through it.
        /// </summary>
        internal CampUi Owner;
        internal PlayerProfile Profile;
        internal RectTransform Visual;
        internal CanvasGroup VisualGroup;
        internal Image Glow, SelIcon, SeatIcon, Divider;
        internal Image[] Grip;
        internal TextMeshProUGUI Name;
        internal bool Hovered;
        internal float Offset, Flash, HoverT; // efeitos visuais (animados em Update do CampUi)

        public void OnPointerClick(PointerEventData e)
        {
            // A left button release that ends a drag is ignored, so dropping a row does not also
            // count as a click.
            if (e.button != PointerEventData.InputButton.Left || e.dragging) return;
            Owner.RowClicked(this);
        }

        public void OnPointerEnter(PointerEventData e)
        {
            Hovered = true;
            Owner.RowHover(this, true);
        }

        public void OnPointerExit(PointerEventData e)
        {
            Hovered = false;
            Owner.RowHover(this, false);
        }

        /// <summary>
        /// Only the begin and move events pass the event data on; the end call passes just the row.
        /// </summary>
        public void OnBeginDrag(PointerEventData e) { Owner.RowBeginDrag(this, e); }
        public void OnDrag(PointerEventData e) { Owner.RowDrag(this, e); }
        public void OnEndDrag(PointerEventData e) { Owner.RowEndDrag(this); }
    }
}
