// Stand-in for TextMeshPro: a text holder and an input field that, while focused, takes the frame's typed text and
// Backspace, and ends the edit on Return (firing onEndEdit).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string _Text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text { get => _Text; set => _Text = value ?? ""; }
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;
        public void ForceLabelUpdate() { }

        private void Update()
        {
            if (!isFocused) return;
            foreach (char c in Input.inputString)
                if (!char.IsControl(c)) text += c;
            if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                isFocused = false;
                onEndEdit.Invoke(text);
            }
            caretPosition = text.Length;
        }
    }
}
