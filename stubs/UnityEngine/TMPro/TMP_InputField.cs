// Stands in for TextMesh Pro: the input field and the dropdown; they keep their state and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        /// <summary>
        /// Nothing in this stub invokes onEndEdit, unlike TextMesh Pro, where it fires when editing
        /// of the field ends.
        /// </summary>
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        // A change fires onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (value == m_Text)
                {
                    return;
                }
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    // A click opens the list: "DropdownList" with one "Item<i>" button per option; choosing one sets the value and closes it.
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        [SerializeField]
        private int m_Value;

        // Clamped to the options; a change fires onValueChanged.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable() || transform.Find("DropdownList") != null)
            {
                return;
            }
            GameObject list = new GameObject("DropdownList");
            list.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                GameObject item = new GameObject("Item" + i);
                item.transform.SetParent(list.transform, false);
                item.AddComponent<TextMeshProUGUI>().text = options[i].text;
                // Each item here is a new Button with a TextMeshProUGUI, whereas TextMesh Pro
                // builds the list from the dropdown's template, whose items carry a Toggle.
                item.AddComponent<Button>().onClick.AddListener(() =>
                {
                    value = index;
                    UnityEngine.Object.Destroy(list);
                });
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
        }
    }
}
