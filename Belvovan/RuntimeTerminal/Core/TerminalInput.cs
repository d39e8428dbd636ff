/*
 * Holds one parsed command line between Terminal.EnqueueInput and its execution in Terminal's
 * Update.
 */
namespace Belvovan.RuntimeTerminal.Core
{
    /// <summary>
    /// Data container for a command to be processed.
    /// </summary>
    internal struct TerminalInput
    {
        private string _InternalCommand;
        public string Command
        {
            get => _InternalCommand;
            // Normalizes on set: " HELP " is stored as "help".
            set => _InternalCommand = value.Trim().ToLowerInvariant();
        }
        public string[] Arguments;

        public override string ToString()
        {
            return $"{Command} [{Arguments.Length}]: {string.Join(", ", Arguments)}";
        }
    }
}
