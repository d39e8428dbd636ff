/*
 * Shows the terminal as an overlay that the backquote or tilde key toggles, reading messages and
 * history directly from Terminal's static arrays. Every logged message triggers a full rebuild of
 * the output as TextMeshPro rich text, oldest first. Typed text goes to Terminal.EnqueueInput on
 * Return or the submit button. While the overlay is open, the input field is refocused each frame
 * and the up and down keys step through history. Opening unlocks the cursor, and closing restores
 * the lock state saved at the last open.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Belvovan.RuntimeTerminal.Core;
using Belvovan.RuntimeTerminal.Misc;

namespace Belvovan.RuntimeTerminal.UI
{
    public class TerminalUI : MonoBehaviour
    {
        /// <summary>
        /// Example: a cap of 2000 is clamped to 1024, while the default 256 shows only the newest
        /// 256 messages.
        /// </summary>
        private int UsedMessageCap => DisplayedMessageCap > Terminal.MessageBufferSize ? Terminal.MessageBufferSize : DisplayedMessageCap;

        [SerializeField] private int DisplayedMessageCap = 256;

        [Header("Colors")] [SerializeField] private Color UserInputColor = new Color(0.9f, 0.9f, 0.9f);
        [SerializeField] private Color LogColor = new Color(0.6f, 0.6f, 0.6f);
        [SerializeField] private Color WarningColor = new Color(1, 0.8f, 0.5f);
        [SerializeField] private Color ErrorColor = new Color(1, 0.5f, 0.5f);

        [SerializeField] private CanvasGroup TerminalGroup;
        [SerializeField] private ScrollRect TerminalViewportScrollRect;
        [SerializeField] private TMP_InputField TerminalInput;
        [SerializeField] private TextMeshProUGUI TerminalOutput;
        [SerializeField] private Button SubmitButton;

        /// <summary>
        /// 0 means not browsing history; a value n of 1 or more shows the nth most recent entry.
        /// </summary>
        private int HistoryOffset;
        private bool Open;

        private EventSystem ActiveEventSystem;
        private CursorLockMode CachedCursorLockMode;

        /// <summary>
        /// Relies on Terminal having been created before the scene loaded, since the static event
        /// routes to that instance; the first SetOpen applies the closed state to the group and the
        /// output.
        /// </summary>
        private void Awake()
        {
            TerminalInput.onEndEdit.AddListener(OnInputSubmit);
            Terminal.EventMessageLoggedStatic += OnTerminalMessageLoggedStatic;

            ActiveEventSystem = FindObjectOfType<EventSystem>();

            SetOpen(Open);
        }

        private void OnDestroy()
        {
            Terminal.EventMessageLoggedStatic -= OnTerminalMessageLoggedStatic;
        }

        private void EnsureSceneHasEventSystem()
        {
            // Unity's null check also treats a destroyed EventSystem as missing, so a replacement
            // is built.
            if (ActiveEventSystem != null) return;

            var go = new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            ActiveEventSystem = go.GetComponent<EventSystem>();
        }

        private void OnEnable()
        {
            if (SubmitButton != null)
                SubmitButton.onClick.AddListener(EnqueueCurrentInput);
            DisplayMessages();
        }

        private void OnDisable()
        {
            if (SubmitButton != null)
                SubmitButton.onClick.RemoveListener(EnqueueCurrentInput);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.Tilde))
            {
                SetOpen(!Open);
                TerminalInput.text = "";
            }

            // When there is text, Escape only clears it and ends this frame's handling; a second
            // Escape on the empty field closes the overlay.
            if (Input.GetKeyDown(KeyCode.Escape) && Open)
            {
                if (string.IsNullOrWhiteSpace(TerminalInput.text))
                {
                    SetOpen(false);
                }
                else
                {
                    TerminalInput.text = "";
                    TerminalInput.ForceLabelUpdate();
                    return;
                }
            }

            if (!Open) return;

            FocusOnInput();

            bool back = Input.GetKeyDown(KeyCode.UpArrow);
            bool forward = Input.GetKeyDown(KeyCode.DownArrow);
            if (back || forward)
            {
                // Example: from 0, Up gives 1 and shows entry 0 (newest); Up again gives 2 and
                // shows entry 1; Down from 1 gives 0, which still shows entry 0 because of the Max
                // below.
                HistoryOffset += back ? 1 : -1;

                // The modulo by 129 wraps an Up past the oldest slot (offset 129) back to 0, and a
                // Down below 0 is clamped to 0.
                HistoryOffset %= Terminal.InputHistorySize + 1;
                if (HistoryOffset < 0) HistoryOffset = 0;

                TerminalInput.text = Terminal.InputHistoryStatic[Mathf.Max(HistoryOffset - 1, 0)];
                TerminalInput.ForceLabelUpdate();
                TerminalInput.caretPosition = TerminalInput.text.Length;
            }
        }

        private void SetOpen(bool open)
        {
            Open = open;

            TerminalGroup.alpha = open ? 1 : 0;
            TerminalGroup.interactable = open;
            TerminalGroup.blocksRaycasts = open;
            TerminalOutput.gameObject.SetActive(open);

            if (open)
            {
                EnsureSceneHasEventSystem();

                // Before the first open, the cached value is the enum default, None, so Awake's
                // initial close sets the lock state to None.
                CachedCursorLockMode = Cursor.lockState;
                Cursor.lockState = CursorLockMode.None;

                FocusOnInput();
                TerminalUtils.ScrollToBottom(TerminalViewportScrollRect);
            }
            else
            {
                Cursor.lockState = CachedCursorLockMode;
            }
        }

        private void OnInputSubmit(string input)
        {
            // onEndEdit also fires when the field loses focus, so input is submitted only when
            // Return was pressed in this frame.
            if (!Input.GetKeyDown(KeyCode.Return))
                return;
            EnqueueCurrentInput();
        }

        private void EnqueueCurrentInput()
        {
            var input = TerminalInput.text;
            TerminalInput.text = "";
            // The field is cleared and history browsing reset before the empty check, so a blank
            // submit still clears.
            HistoryOffset = 0;
            FocusOnInput();

            if (input.Trim().Length <= 0)
                return;

            Terminal.EnqueueInput(input);
        }

        private void FocusOnInput()
        {
            if (!Application.isMobilePlatform)
                TerminalInput.ActivateInputField();
        }

        private void OnTerminalMessageLoggedStatic(TerminalMessage message)
        {
            DisplayMessages();
        }

        private void DisplayMessages()
        {
            var sb = new StringBuilder();

            // Index 0 is the newest message, so counting down lists the oldest at the top and the
            // newest at the bottom, matching the scroll to the bottom below; a cap of zero or less
            // produces empty text.
            for (int i = UsedMessageCap - 1; i >= 0; --i)
            {
                var message = Terminal.MessageBufferStatic[i];
                var messageText = message.Message;

                // Skips slots that were never filled, whose Message is null.
                if (string.IsNullOrWhiteSpace(messageText))
                    continue;

                var isCommand = messageText.StartsWith(Terminal.InputPrefix);

                var color = isCommand ? UserInputColor : GetMessageColor(message.LogType);

                // Input lines are drawn at full opacity; every other message gets a bullet, lower
                // opacity and a color chosen by its log type.
                sb.Append(isCommand ? "<alpha=#ff>" : "<alpha=#40>• ");
                sb.Append($"<color=#{ColorUtility.ToHtmlStringRGB(color)}>");

                sb.Append(messageText);
                sb.Append("</color>");
                sb.AppendLine();
            }

            TerminalOutput.text = sb.ToString();
            TerminalUtils.ScrollToBottom(TerminalViewportScrollRect);
        }

        private Color GetMessageColor(LogType logType)
        {
            // Assert and Exception share the error color; any other LogType value throws.
            return logType switch
            {
                LogType.Error => ErrorColor,
                LogType.Assert => ErrorColor,
                LogType.Warning => WarningColor,
                LogType.Log => LogColor,
                LogType.Exception => ErrorColor,
                _ => throw new ArgumentOutOfRangeException(nameof(logType), logType, null),
            };
        }
    }
}
