/*
 * Hover tooltip: Init spawns a popup prefab under this object, pointer enter starts a delay timer
 * that raises the fade target, and pointer exit or disabling lowers it again. Update runs every
 * frame, fading the canvas group toward the target, copying Message into the text, resizing the
 * box and re-placing it at Position. Init must run before Update, since the elements it looks up
 * are used there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Utility;

namespace MeldaVik.UI
{
    public class UIPopup : UIBase, IPointerEnterHandler, IPointerExitHandler
    {
        private const float POPUP_FADE_RATE = 0.7f;
        private const float TEXT_SCALE = 24.4f;
        private const float POPUP_SCALE = 0.8f;
        /// <summary>
        /// Set from Position on pointer enter; a nonzero component shifts the popup by half the box
        /// size on that axis in Update.
        /// </summary>
        private Vector2 _anchorPos;

        /// <summary>
        /// 1 while shown and 0 while hidden; Update fades the alpha toward it.
        /// </summary>
        private float _alphaTarget;

        /// <summary>
        /// Vector2.zero keeps the automatic height worked out from the text's line count.
        /// </summary>
        [Tooltip("Override automatic size.")]
        public Vector2 size = Vector2.zero;
        [Multiline]
        public string Message;
        public Vector2 Position;
        public float Delay;

        // Elements
        private CanvasGroup _canvasGroup;
        private RectTransform _uiPanel;
        private TextMeshProUGUI _description;
        private GameObject _uiPopup;
        private Timer _delayTimer;
        private Canvas _canvas;

        private void OnEnable()
        {
            _canvasGroup.alpha = 0f;
            _alphaTarget = 0f;
        }

        public override void Init()
        {
            // The path includes the system language, so a different prefab is loaded per language.
            _uiPopup = AssetManager.Instance.GetInstance($"{StaticStrings.UIPrefab}{LocalizationManager.SystemLanguage}/" + StaticStrings.GetFilePath(FilePath.UI_Popup));
            _canvasGroup = _uiPopup.GetComponent<CanvasGroup>();
            _uiPanel = _uiPopup.gameObject.GetChildComponent<RectTransform>("Box");
            _description = _uiPopup.gameObject.GetChildComponent<TextMeshProUGUI>("Box/Description");
            _description.text = Message;
            _canvas = _uiPopup.GetComponent<Canvas>();
            _uiPopup.transform.SetParent(transform);
            _uiPopup.transform.localPosition = Position;
        }

        void Update()
        {
            _canvasGroup.alpha = Delta.Transition(_canvasGroup.alpha, _alphaTarget, POPUP_FADE_RATE);
            _description.text = Message;

            if (size == Vector2.zero)
            {
                // Height is three font-size rows plus one row per line beyond three; with more
                // than two lines one more row is added below. For example, fontSizeMax 20 and 5
                // lines gives 60 + 2·20 = 100, then 120.
                _uiPanel.sizeDelta = new Vector2(_uiPanel.rect.width, _description.fontSizeMax * 3 + Mathf.Max(_description.textInfo.lineCount - 3, 0) * _description.fontSizeMax);

                if (_description.textInfo.lineCount > 2)
                {
                    _uiPanel.sizeDelta = new Vector2(_uiPanel.rect.width, _uiPanel.rect.height + _description.fontSizeMax);
                }
            }
            else
            {
                _uiPanel.sizeDelta = size;
            }

            _uiPopup.transform.localPosition = Position;

            // Offsets use the scaled box size so they match the 0.8 scale set on pointer enter; x
            // follows the sign of the anchor, while y always moves down.
            if (_anchorPos.y != 0)
            {
                _uiPopup.transform.localPosition -= new Vector3(0, _uiPanel.sizeDelta.y / 2 * _uiPopup.transform.localScale.y);
            }
            if (_anchorPos.x != 0)
            {
                _uiPopup.transform.localPosition += new Vector3(_uiPanel.sizeDelta.x * Mathf.Sign(_anchorPos.x) / 2 * _uiPopup.transform.localScale.x, 0);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_uiPopup != null && Message != string.Empty)
            {
                _uiPopup.transform.localPosition = Position;
                _uiPopup.transform.localScale = Vector3.one * POPUP_SCALE;

                SetAnchor(Position);

                _delayTimer = TimeManager.Instance.RegisterTimer(Delay,
                () =>
                {
                    // Checked again because the popup or Message can change while the timer waits.
                    if (_uiPopup != null && Message != string.Empty)
                    {
                        ShowPopup();
                    }
                });
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HidePopup();
            // Cancelling keeps a pending show from firing after the pointer has left.
            if (_delayTimer != null)
            {
                _delayTimer.Cancel();
            }
        }

        public void OnDisable()
        {
            HidePopup();
        }

        public void ShowPopup()
        {
            _alphaTarget = 1;
        }

        public void HidePopup()
        {
            _alphaTarget = 0;
        }

        public void SetAnchor(Vector2 pos)
        {
            _anchorPos = pos;
        }
    }
}
