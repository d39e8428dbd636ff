/*
 * Implements an in-game command console as a single static instance that is created before the
 * first scene loads. Unity log output can arrive on any thread, so it is queued and later moved
 * into a fixed-size, newest-first message buffer on the main thread. Direct Log calls write to
 * that buffer at once, and each append raises the message event. Typed input is split into a
 * command and its arguments, echoed, stored in history and queued. A system inserted at the start
 * of the player loop's Update phase runs queued commands and drains the log queue each frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;
using Object = System.Object;

namespace Belvovan.RuntimeTerminal.Core
{
    /// <summary>
    /// One log entry, as stored in the message buffer and passed to the message event.
    /// </summary>
    public struct TerminalMessage
    {
        public string Message;
        public string Stacktrace;
        public LogType LogType;
    }

    public class Terminal
    {
        /// <summary>
        /// Handlers receive only the tokens after the command name; quoted groups arrive as single
        /// tokens.
        /// </summary>
        public delegate void CommandHandlerDelegate(string[] args);

        public delegate void MessageLoggedDelegate(TerminalMessage message);

        public event MessageLoggedDelegate EventMessageLogged;
        /// <summary>
        /// Subscriptions are forwarded to the active instance's event, so this can only be used
        /// after Init has created that instance.
        /// </summary>
        public static event MessageLoggedDelegate EventMessageLoggedStatic
        {
            add => ActiveTerminalInstance.EventMessageLogged += value;
            remove => ActiveTerminalInstance.EventMessageLogged -= value;
        }

        public static Terminal Instance => ActiveTerminalInstance;

        /// <summary>
        /// Echoed input starts with this prefix, and the UI draws any message that starts with it
        /// as user input.
        /// </summary>
        public const string InputPrefix = ">";

        /// <summary>
        /// Both arrays have fixed capacity; once full, each new entry pushes the oldest one out.
        /// </summary>
        public const int InputHistorySize = 128;
        public const int MessageBufferSize = 1024;

        /// <summary>
        /// Set once by Init; every static member dereferences it.
        /// </summary>
        private static Terminal ActiveTerminalInstance;

        private bool Active = false;

        private Dictionary<string, TerminalCommand> RegisteredCommands = null;

        private Queue<TerminalInput> CommandQueue = null;
        /// <summary>
        /// Unity's threaded log callback fills this from any thread, and only Update empties it, on
        /// the main thread.
        /// </summary>
        private ConcurrentQueue<TerminalMessage> ThreadedMessageQueue = null;

        /// <summary>
        /// Index 0 holds the newest message; slots never filled hold default entries with a null
        /// Message.
        /// </summary>
        private TerminalMessage[] MessageBuffer = null;
        private string[] InputHistory = null;

        private const string HelpCommandName = "help";
        private const string ExecuteCommandName = "exec";

        public static TerminalMessage[] MessageBufferStatic => ActiveTerminalInstance.MessageBuffer;
        public static string[] InputHistoryStatic => ActiveTerminalInstance.InputHistory;

        private Terminal()
        {
            MessageBuffer = new TerminalMessage[MessageBufferSize];
            InputHistory = new string[InputHistorySize];

            CommandQueue = new Queue<TerminalInput>();
            ThreadedMessageQueue = new ConcurrentQueue<TerminalMessage>();

            RegisteredCommands = new Dictionary<string, TerminalCommand>(StringComparer.OrdinalIgnoreCase);

            // The threaded callback also fires for logs raised off the main thread, which is why
            // messages pass through ThreadedMessageQueue.
            Application.logMessageReceivedThreaded += OnThreadedMessageReceived;

            Active = true;
        }

        /// <summary>
        /// Unhooks the log callback so Unity stops calling into this instance after quitting.
        /// </summary>
        private void Dispose()
        {
            Active = false;

            Application.logMessageReceivedThreaded -= OnThreadedMessageReceived;
        }

        private void Update()
        {
            // Count is checked again on each pass, so input queued by a running command runs in
            // this same frame; exec relies on this for each line it reads.
            while (CommandQueue.Count > 0)
            {
                var commandToExecute = CommandQueue.Dequeue();
                ExecuteCommand(commandToExecute);
            }

            // Debug logs raised by commands were queued during the loop above, so they reach the
            // buffer in the same frame.
            while (ThreadedMessageQueue.TryDequeue(out var message))
            {
                AppendMessageToBuffer(message);
            }
        }

        public static void RegisterCommand(string name, CommandHandlerDelegate handler, string description = null,
            string usage = null)
        {
            ActiveTerminalInstance.RegisterCommand(new TerminalCommand()
            {
                Name = name,
                Handler = handler,
                Description = description,
                Usage = usage,
            });
        }

        internal void RegisterCommand(TerminalCommand command)
        {
            // Dictionary.Add throws ArgumentException for a null name or for a name already
            // registered; the comparison ignores case.
            RegisteredCommands.Add(command.Name, command);
        }

        /// <summary>
        /// Removing an unknown name is reported through Unity's log rather than thrown, so the
        /// error reaches the terminal through the threaded queue.
        /// </summary>
        public static void UnregisterCommand(string name)
        {
            if (!ActiveTerminalInstance.RegisteredCommands.ContainsKey(name))
            {
                Debug.LogError($"[Terminal.UnregisterCommand] Command {name} not registered, cannot unregister");
                return;
            }

            ActiveTerminalInstance.RegisteredCommands.Remove(name);
        }

        private void ExecuteCommand(TerminalInput input)
        {
            // Names reaching here were already trimmed and lowercased by TerminalInput; an unknown
            // name prints an error line instead of throwing.
            if (!RegisteredCommands.ContainsKey(input.Command))
            {
                LogError($"Unknown command: {input.Command}");
                return;
            }

            RegisteredCommands[input.Command].Invoke(input.Arguments);
        }

        private void AppendMessageToBuffer(TerminalMessage message)
        {
            // Shifts every entry one slot toward the end and drops the last, freeing index 0 for
            // the newest; Array.Copy handles the overlapping ranges. Example: with 1024 slots, the
            // 1025th message evicts the first one logged.
            Array.Copy(MessageBuffer, 0, MessageBuffer, 1, MessageBuffer.Length - 1);
            MessageBuffer[0] = message;

            // Listeners run after the buffer has changed, so reading MessageBufferStatic inside a
            // handler already shows this message.
            EventMessageLogged?.Invoke(message);
        }

        /// <summary>
        /// Can run on any thread, so it only enqueues; the buffer and the event are touched later,
        /// in Update.
        /// </summary>
        private void OnThreadedMessageReceived(string condition, string stacktrace, LogType type)
        {
            ThreadedMessageQueue.Enqueue(new TerminalMessage()
            {
                Message = condition,
                Stacktrace = stacktrace,
                LogType = type,
            });
        }

        public static void EnqueueInput(string input, bool withLog = true, bool withHistory = true)
        {
            // Whitespace-only input is dropped here, so the parse below yields at least one token
            // for args[0].
            if (input.Trim().Length <= 0)
                return;

            // After splitting on double quotes, pieces at even indices are unquoted text and are
            // split again on spaces, while pieces at odd indices are quoted text kept whole.
            // Example: exec "my cfg.txt" now splits into "exec ", "my cfg.txt" and " now", giving
            // the args exec, my cfg.txt and now.
            var args = input.Split('"')
                .Select((element, index) => index % 2 == 0
                    ? element.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    : new string[] { element })
                .SelectMany(element => element)
                .ToArray();
            var cmd = new TerminalInput()
            {
                Command = args[0],
                Arguments = args.Skip(1).ToArray(),
            };

            // The echo enters the buffer at once, ahead of any output the command produces when it
            // runs.
            if (withLog)
                Log($"{InputPrefix} {input}");

            if (withHistory)
                ActiveTerminalInstance.AppendInputToHistory(input);

            // Nothing runs here; execution happens in Update's drain loop.
            ActiveTerminalInstance.CommandQueue.Enqueue(cmd);
        }

        private void AppendInputToHistory(string input)
        {
            Array.Copy(InputHistory, 0, InputHistory, 1, InputHistory.Length - 1);
            InputHistory[0] = input;
        }

        internal static void RegisterDefaultCommands()
        {
            RegisterCommand(HelpCommandName, CmdHelp,
                "Displays list of all available commands or the specified command only");
            RegisterCommand(ExecuteCommandName, CmdExec,
                "Executes commands from a file at provided path (relative to game's folder)",
                $"{ExecuteCommandName} [path]");
        }

        /// <summary>
        /// With no arguments, lists each command's name and description; with an argument, looks up
        /// that one name and also prints its usage.
        /// </summary>
        private static void CmdHelp(string[] args)
        {
            if (args.Length >= 1)
            {
                var arg = args[0].Trim().ToLowerInvariant();
                if (ActiveTerminalInstance.RegisteredCommands.ContainsKey(arg))
                {
                    Log(GetHelpStringForCommand(ActiveTerminalInstance.RegisteredCommands[arg], true));
                }
                else
                {
                    LogError($"Unknown Command: {arg}");
                }
            }
            else
            {
                foreach (var command in ActiveTerminalInstance.RegisteredCommands.Values)
                {
                    Log(GetHelpStringForCommand(command));
                }
            }
        }

        /// <summary>
        /// Example: with usage "exec [path]" and withUsage set, the result is the name and
        /// description, then a new line reading "Usage: exec [path]".
        /// </summary>
        private static string GetHelpStringForCommand(TerminalCommand command, bool withUsage = false)
        {
            return $"{command.Name}: {command.Description}" +
                   $"{(withUsage ? $"\nUsage: {command.Usage}" : "")}";
        }

        private static void CmdExec(string[] args)
        {
            if (args.Length < 1)
            {
                LogError("Exec requires a path relative to the game folder!");
                return;
            }

            // Application.dataPath is the Assets folder in the editor and the data folder in a
            // player, so ".." resolves to the project or game folder. Example: exec autoexec.cfg
            // reads autoexec.cfg from that folder.
            var localPath = Path.Combine(Application.dataPath, "..", args[0]);
            var fullPath = Path.GetFullPath(localPath);

            if (!File.Exists(localPath))
            {
                LogError($"No file found at {fullPath}");
                return;
            }

            Log($"Found a cfg file at {fullPath}, executing");
            // Each nonblank line is trimmed and queued with echo and history, like typed input;
            // because this runs inside Update's drain loop, the lines execute before that loop
            // ends.
            foreach (var line in File.ReadLines(fullPath))
            {
                if (line.Trim().Length <= 0) continue;

                EnqueueInput(line.Trim());
            }
        }

        #region Init and Tick

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads, so the instance and the loop
        /// hook exist before any Awake subscribes to the static event.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Init()
        {
            Application.quitting += Deinit;
            ActiveTerminalInstance = new Terminal();

            RegisterDefaultCommands();

            InsertTerminalLoop();
        }

        private static void Deinit()
        {
            Application.quitting -= Deinit;
            ActiveTerminalInstance?.Dispose();

            RemoveTerminalLoop();
        }

        private static void InsertTerminalLoop()
        {
            var playerLoop = PlayerLoop.GetCurrentPlayerLoop();

            var subSystemList = playerLoop.subSystemList;
            // Finds the Update phase by its marker type; PlayerLoopSystem is a struct, so the
            // edited copy must be written back into the array and the whole loop reapplied.
            var updateIndex = Array.FindIndex(subSystemList, x => x.type == typeof(UnityEngine.PlayerLoop.Update));
            var updateSystem = subSystemList[updateIndex];
            var updateList = new List<PlayerLoopSystem>(updateSystem.subSystemList);

            var terminalLoopUpdate = new PlayerLoopSystem()
            {
                type = typeof(Terminal),
                updateDelegate = () => ActiveTerminalInstance.Update()
            };

            // Index 0 places the terminal tick ahead of every other system in the Update phase.
            updateList.Insert(0, terminalLoopUpdate);

            updateSystem.subSystemList = updateList.ToArray();
            playerLoop.subSystemList[updateIndex] = updateSystem;

            PlayerLoop.SetPlayerLoop(playerLoop);
        }

        private static void RemoveTerminalLoop()
        {
            var playerLoop = PlayerLoop.GetCurrentPlayerLoop();

            var subSystemList = playerLoop.subSystemList;
            var updateIndex = Array.FindIndex(subSystemList, x => x.type == typeof(UnityEngine.PlayerLoop.Update));
            var updateSystem = subSystemList[updateIndex];
            var updateList = new List<PlayerLoopSystem>(updateSystem.subSystemList);

            // Matches the marker type set in InsertTerminalLoop, so every terminal entry is
            // removed.
            updateList.RemoveAll(x => x.type == typeof(Terminal));

            updateSystem.subSystemList = updateList.ToArray();
            playerLoop.subSystemList[updateIndex] = updateSystem;

            PlayerLoop.SetPlayerLoop(playerLoop);
        }

        #endregion

        #region Log

        /// <summary>
        /// These helpers write straight into the buffer on the calling thread, bypassing the
        /// threaded queue and Unity's own log.
        /// </summary>
        public static void Log(string log)
        {
            Log(LogType.Log, log, null);
        }

        public static void LogWarning(string log)
        {
            Log(LogType.Warning, log, null);
        }

        public static void LogError(string log)
        {
            Log(LogType.Error, log, null);
        }

        public static void Log(LogType logType, string log, string stacktrace = null)
        {
            Log(new TerminalMessage
            {
                Message = log,
                Stacktrace = stacktrace,
                LogType = logType,
            });
        }

        public static void Log(TerminalMessage message)
        {
            ActiveTerminalInstance.AppendMessageToBuffer(message);
        }

        #endregion
    }
}
