namespace Belvovan.RuntimeTerminal.Core
{
    /// <summary>
    /// Data container for command
    /// </summary>
    internal class TerminalCommand
    {
        public string Name;

        /// <summary>
        /// Description, <see cref="Terminal.CmdHelp"/> will be used, <?> passed as default
        /// </summary>
        public string Description = "?";

        /// <summary>
        /// Usage displayed for [command] help, ">" passed as default
        /// </summary>
        public string Usage = ">";

        public Terminal.CommandHandlerDelegate Handler;

        public void Invoke(params string[] args)
        {
            // A command without a Handler does nothing when invoked, so a missing handler fails
            // silently.
            Handler?.Invoke(args);
        }
    }
}
