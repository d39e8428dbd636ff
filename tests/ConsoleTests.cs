using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belvovan.RuntimeTerminal.Core;
using Belvovan.RuntimeTerminal.Misc;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.UI;
using Xunit;

public class ConsoleTests
{
    private const string ErrorColor = "<color=#FF8080>";

    public ConsoleTests()
    {
        Game.Boot();
        Cursor.lockState = CursorLockMode.Locked;
    }

    [Fact]
    public void BackquoteOpensTheConsoleWhereReturnSubmitsAndEscapeClearsThenCloses()
    {
        Assert.Null(Game.Output);
        Game.Press(KeyCode.BackQuote);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Game.Type("help");
        Game.Press(KeyCode.Return);
        Game.Frames(1);
        Assert.Contains("<color=#E6E6E6>> help</color>", Game.Output);
        Assert.Contains("<color=#999999>exec: Executes", Game.Output);

        Game.Type("typo");
        Game.Press(KeyCode.Escape);
        Assert.Equal("", Game.InputLine);
        Assert.NotNull(Game.Output);
        Game.Press(KeyCode.Escape);
        Assert.Null(Game.Output);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void TildeTogglesTheConsoleAndTheSubmitButtonSubmits()
    {
        Game.Press(KeyCode.Tilde);
        Game.Type("help exec");
        Game.Find<Button>("Submit").onClick.Invoke();
        Game.Frames(1);
        Assert.Contains("Usage: exec [path]", Game.Output);
        Assert.Equal("", Game.InputLine);
        Game.Press(KeyCode.Tilde);
        Assert.Null(Game.Output);
    }

    [Fact]
    public void UpAndDownArrowsWalkTheHistory()
    {
        Game.Press(KeyCode.BackQuote);
        foreach (var line in new[] { "first", "second" })
        {
            Game.Type(line);
            Game.Press(KeyCode.Return);
        }
        Game.Press(KeyCode.UpArrow);
        Assert.Equal("second", Game.InputLine);
        Game.Press(KeyCode.UpArrow);
        Assert.Equal("first", Game.InputLine);
        Game.Press(KeyCode.DownArrow);
        Assert.Equal("second", Game.InputLine);
    }

    [Fact]
    public void HelpListsEveryCommandOrOneWithItsUsage()
    {
        Terminal.RegisterCommand("noclip", args => { }, "Flies through walls", "noclip [on|off]");
        Game.Press(KeyCode.BackQuote);
        Game.Run("help");
        foreach (var name in new[] { "help:", "exec:", "noclip: Flies through walls" }) Assert.Contains(name, Game.Output);
        Assert.DoesNotContain("Usage", Game.Output);

        Game.Run("help NOCLIP");
        Assert.Contains("noclip: Flies through walls\nUsage: noclip [on|off]", Game.Output);
        Game.Run("help nothing");
        Assert.Contains(ErrorColor + "Unknown Command: nothing", Game.Output);
    }

    [Fact]
    public void ExecRunsEachNonEmptyLineOfAFileInTheGameFolder()
    {
        var ran = new List<string>();
        Terminal.RegisterCommand("mark", args => ran.Add(args[0]));
        var file = Path.Combine(Application.dataPath, "..", "exec-test.cfg");
        File.WriteAllText(file, "mark one\n\n  mark two  \n");
        try
        {
            Game.Run("exec exec-test.cfg");
            Game.Frames(1);
        }
        finally
        {
            File.Delete(file);
        }
        Assert.Equal(new[] { "one", "two" }, ran);
    }

    [Fact]
    public void ExecWithoutAPathOrAFileIsAnError()
    {
        Game.Press(KeyCode.BackQuote);
        Game.Run("exec");
        Assert.Contains(ErrorColor + "Exec requires a path", Game.Output);
        Game.Run("exec missing.cfg");
        Assert.Contains(ErrorColor + "No file found at", Game.Output);
    }

    [Fact]
    public void RegisteredCommandsGetTheirArgumentsWithQuotesKeptTogetherUntilUnregistered()
    {
        string[] received = null;
        Terminal.RegisterCommand("say", args => received = args);
        Game.Press(KeyCode.BackQuote);
        Game.Run("SAY \"hello  world\" loud");
        Assert.Equal(new[] { "hello  world", "loud" }, received);

        Terminal.UnregisterCommand("say");
        Game.Run("say again");
        Assert.Contains(ErrorColor + "Unknown command: say", Game.Output);
        Terminal.UnregisterCommand("say");
        Game.Frames(1);
        Assert.Contains(ErrorColor + "[Terminal.UnregisterCommand] Command say not registered", Game.Output);
    }

    [Fact]
    public void GameLogsShowInTheConsoleInTheirColours()
    {
        Game.Press(KeyCode.BackQuote);
        Debug.Log("plain");
        Debug.LogWarning("careful");
        Debug.LogError("broken");
        Game.Frames(1);
        Assert.Contains("<color=#999999>plain</color>", Game.Output);
        Assert.Contains("<color=#FFCC80>careful</color>", Game.Output);
        Assert.Contains(ErrorColor + "broken</color>", Game.Output);
    }

    [Fact]
    public void QuittingTakesTheTerminalOutOfThePlayerLoopAndKeepsTheGamesOwnSystems()
    {
        var loop = PlayerLoop.GetCurrentPlayerLoop();
        loop.subSystemList = loop.subSystemList.Append(new PlayerLoopSystem { type = typeof(ConsoleTests) }).ToArray();
        PlayerLoop.SetPlayerLoop(loop);
        Host.Quit();
        var systems = PlayerLoop.GetCurrentPlayerLoop().subSystemList;
        Assert.Contains(systems, s => s.type == typeof(ConsoleTests));
        Assert.DoesNotContain(systems.SelectMany(s => s.subSystemList ?? new PlayerLoopSystem[0]), s => s.type == typeof(Terminal));
    }

    [Theory]
    [InlineData("Yes", true, true)]
    [InlineData("0", true, false)]
    [InlineData("maybe", false, false)]
    public void ParseBooleanReadsCommandArguments(string arg, bool parsed, bool value)
    {
        Assert.Equal(parsed, arg.ParseBoolean(out var boolean));
        Assert.Equal(value, boolean);
    }
}
