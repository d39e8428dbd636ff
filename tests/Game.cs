using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Belvovan.RuntimeTerminal.Core;
using GARTADOR.Player;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The terminal, the SFX manager and the engine stand-in are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game as the example does and drives its frames.</summary>
public static class Game
{
    public static void Boot(bool withLevel = false) =>
        Host.Boot(typeof(Terminal).Assembly, withLevel ? Path.Combine(AppContext.BaseDirectory, "Level.prefab") : null);

    public static void Frames(int count, params KeyCode[] keys)
    {
        foreach (var key in keys) Input.SetKey(key, true);
        for (int i = 0; i < count; i++) Host.Frame();
        foreach (var key in keys) Input.SetKey(key, false);
    }

    public static void Press(params KeyCode[] keys) => Frames(1, keys);

    public static void Type(string text)
    {
        Input.Type(text);
        Host.Frame();
    }

    /// <summary>Runs a console line and the frame that executes it.</summary>
    public static void Run(string line)
    {
        Terminal.EnqueueInput(line);
        Host.Frame();
    }

    /// <summary>Sets a serialized field, as the inspector would.</summary>
    public static T Set<T>(this T target, string field, object value)
    {
        Field(target, field).SetValue(target, value);
        return target;
    }

    public static T Get<T>(this object target, string field) => (T)Field(target, field).GetValue(target);

    private static FieldInfo Field(object target, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo field = null;
        for (var type = target.GetType(); field == null; type = type.BaseType)
            field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
        return field;
    }

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>The console's output text, or null while it is hidden.</summary>
    public static string Output => GameObject.Find("Output")?.GetComponent<TextMeshProUGUI>().text;
    public static string InputLine => Find<TMP_InputField>("Input").text;
}

/// <summary>A test on the example's level, with the clips that start (the radio's aside).</summary>
public abstract class LevelTest : IDisposable
{
    protected readonly List<string> Sounds = new List<string>();
    protected readonly PlayerController Player;

    protected LevelTest()
    {
        Game.Boot(withLevel: true);
        AudioSource.PlayStarted += OnPlayStarted;
        Player = Object.FindObjectOfType<PlayerController>();
        Game.Frames(10);
        Sounds.Clear();
    }

    public void Dispose() => AudioSource.PlayStarted -= OnPlayStarted;

    private void OnPlayStarted(AudioSource source)
    {
        if (!source.clip.name.StartsWith("radio")) Sounds.Add(source.clip.name);
    }
}
