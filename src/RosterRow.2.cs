using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ValheimMenu
{
    // Linha do dropdown (a ficha inteira é o botão de selecionar). Clique alterna; arrastar reordena
    // (com um placeholder que abre espaço); durante o arraste vira a opção selecionada na hora pra prévia de roupa.
    internal sealed class RosterRow : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        internal CampUi Owner;
        internal PlayerProfile Profile;
        internal RectTransform Visual;
        internal CanvasGroup VisualGroup;
        internal Image Glow, SelIcon, SeatIcon, Divider;
        internal Image[] Grip;
        internal TextMeshProUGUI Name;
        internal bool Hovered;
        internal float Offset, Flash, HoverT;

        /// <summary>
        /// Ignores the click that ends a drag and any non-left button, so dropping a row never
        /// toggles it.
        /// </summary>
        public void OnPointerClick(PointerEventData e) { if (e.button != PointerEventData.InputButton.Left || e.dragging) return; Owner.RowClicked(this); }
        public void OnPointerEnter(PointerEventData e) { Hovered = true; Owner.RowHover(this, true); }
        public void OnPointerExit(PointerEventData e) { Hovered = false; Owner.RowHover(this, false); }
        /// <summary>
        /// Drag events go to the owner so one place handles the placeholder and the final order.
        /// </summary>
        public void OnBeginDrag(PointerEventData e) => Owner.RowBeginDrag(this, e);
        public void OnDrag(PointerEventData e) => Owner.RowDrag(this, e);
        public void OnEndDrag(PointerEventData e) => Owner.RowEndDrag(this);
    }
}
