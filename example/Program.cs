// The example host: boots the game with its level as Unity would, then runs frames at 60 a second from standard input,
// one step a line: "[N] TOKEN...". A KeyCode name is held for the step, mouse:DX,DY moves the mouse each frame,
// "TEXT" types TEXT, click:NAME clicks the Button on NAME. After each step it prints a status line, the clips that
// started and, while the console's output shows, its new lines. End of input quits the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belvovan.RuntimeTerminal.Core;
using GARTADOR.Interactables;
using GARTADOR.Pickupables;
using GARTADOR.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Host.Boot(typeof(Terminal).Assembly, Path.Combine(AppContext.BaseDirectory, "Level.prefab"));
// A caller of the game's hit interface, as a weapon or a trap would be: "hit DAMAGE" in the console.
Terminal.RegisterCommand("hit", args => Object.FindObjectsOfType<MonoBehaviour>().OfType<IHitReceiver>().First()
    .TriggerHit(null, new HitData { damage = float.Parse(args[0], CultureInfo.InvariantCulture) }), "Hits the player", "hit [damage]");
var shownOutput = "";
var startedClips = new List<string>();
AudioSource.PlayStarted += source => startedClips.Add(source.clip.name);
string line;
while ((line = Console.ReadLine()) != null)
{
    var tokens = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value).ToList();
    int frames = tokens.Count > 0 && int.TryParse(tokens[0], out var n) ? n : 1;
    if (tokens.Count > 0 && tokens[0] == frames.ToString()) tokens.RemoveAt(0);

    var keys = new List<KeyCode>();
    var clicks = new List<string>();
    foreach (var token in tokens)
    {
        if (token.StartsWith("\"")) Input.Type(token.Trim('"'));
        else if (token.StartsWith("click:")) clicks.Add(token.Substring(6));
        else if (token.StartsWith("mouse:"))
        {
            var d = token.Substring(6).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Input.SetMouse(new Vector2(d[0], d[1]));
        }
        else if (Enum.TryParse<KeyCode>(token, out var key)) keys.Add(key);
        else Console.WriteLine($"unknown token: {token}");
    }

    keys.ForEach(k => Input.SetKey(k, true));
    foreach (var name in clicks)
    {
        var button = GameObject.Find(name)?.GetComponent<Button>();
        if (button != null && button.isActiveAndEnabled) button.onClick.Invoke();
        else Console.WriteLine($"no button to click: {name}");
    }
    for (int i = 0; i < frames; i++) Host.Frame();
    keys.ForEach(k => Input.SetKey(k, false));
    Input.SetMouse(Vector2.zero);

    Console.WriteLine(Status());
    if (startedClips.Count > 0) Console.WriteLine($"  sound: {string.Join(", ", startedClips)}");
    startedClips.Clear();
    var output = GameObject.Find("Output")?.GetComponent<TextMeshProUGUI>();
    if (output != null && output.text != shownOutput)
    {
        var fresh = output.text.StartsWith(shownOutput) ? output.text.Substring(shownOutput.Length) : output.text;
        foreach (var l in fresh.Split('\n', StringSplitOptions.RemoveEmptyEntries)) Console.WriteLine($"  console: {l.TrimEnd()}");
        shownOutput = output.text;
    }
}
Host.Quit();

static string Status()
{
    var parts = new List<string> { $"t={Time.time:F2}", $"cursor={Cursor.lockState}" };
    var player = Object.FindObjectOfType<PlayerController>();
    if (player != null)
    {
        var character = player.CharacterController;
        parts.Add($"pos={player.RootTransform.position} walk={character.WalkState} capsule={character.Motor.Capsule.height:F1} grounded={character.Motor.GroundingStatus.IsStableOnGround} health={player.Health:F0}{(player.IsAlive ? "" : " DEAD")}");
        parts.Add($"focus={Name(player.CurrentlyFocusedInteractable?.gameObject)}");
        foreach (var pickup in Object.FindObjectsOfType<Pickupable>())
            parts.Add($"{pickup.name}={pickup.transform.position}{(pickup.HoldingPlayer != null ? " held" : "")}");
    }
    var thrower = Object.FindObjectOfType<PlayerLightballThrower>();
    var ball = Object.FindObjectOfType<PlayerLight>();
    if (thrower != null) parts.Add($"ball={thrower.State} {thrower.ChargeAmount:F2} {(ball != null ? ball.transform.position.ToString() : "hidden")}");
    var pedestal = Object.FindObjectOfType<PedestalInteractable>();
    var text = GameObject.Find("PedestalText")?.GetComponent<CanvasGroup>();
    if (pedestal != null) parts.Add($"pedestal={pedestal.ChargeProgress:F2} text={text?.alpha:F2}");
    var output = GameObject.Find("Output");
    if (output != null) parts.Add($"console input=\"{GameObject.Find("Input").GetComponent<TMP_InputField>().text}\"");
    var head = GameObject.Find("Sphere");
    if (head != null) parts.Add($"head={head.transform.position}");
    var crosshair = GameObject.Find("Crosshair");
    if (crosshair != null) parts.Add($"crosshair={crosshair.GetComponent<CanvasGroup>().alpha:F2} {crosshair.GetComponent<Image>().color}");
    return string.Join(" ", parts);
}

static string Name(GameObject go) => go == null ? "-" : go.name;
