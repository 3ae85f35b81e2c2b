// The host: the engine's part of running the game. It loads the scene, runs the frame loop at a
// fixed step, turns typed commands into the player's clicks, keys and axes, and shows the screen
// as text after each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Fifty frames per second of game time. Wait turns seconds into a frame count with this step,
    /// so "wait 1" runs 50 frames.
    /// </summary>
    public const float FrameStep = 1f / 50f;
    public const string Help = "Commands: play, ok, credits, music, sound, next, prev, guess, back, close, walk X Y S, wait S, e, room N, quit";

    /// <summary>
    /// The scene is built before the constructor body runs, so it is loaded and Awake has run
    /// before the first frame.
    /// </summary>
    public readonly GameScene scene = new GameScene();

    public Host()
    {
        // One frame runs every Start and the first Update, so the first Render shows the panels as
        // the game has set them.
        Wait(FrameStep);
    }

    public void Execute(string line)
    {
        // Blank input leaves no words and an empty command, which no branch accepts, so it gets
        // the help line.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";

        // Button keys are lower case, so a button word matches in any letter case. A button word
        // followed by extra words falls through to the error.
        if (words.Length == 1 && scene.buttons.TryGetValue(command, out Button button))
            Click(button, command);
        else if (command == "wait" && words.Length == 2 && TryNumber(words[1], 0f, 3600f, out float seconds))
            Wait(seconds);
        else if (command == "walk" && words.Length == 4 && TryNumber(words[1], -1f, 1f, out float x)
                 && TryNumber(words[2], -1f, 1f, out float y) && TryNumber(words[3], 0f, 3600f, out float walkSeconds))
            Walk(x, y, walkSeconds);
        else if (command == "e" && words.Length == 1)
        {
            // The key counts as down only during the one frame that follows, because EngineLoop
            // clears pressed keys at the end of every frame.
            Input.PressKey(KeyCode.E);
            Wait(FrameStep);
        }
        else if (command == "room" && words.Length == 2 && int.TryParse(words[1], out int number))
            ClickRoom(number);
        else
            Console.WriteLine($"Unknown or malformed command: '{line.Trim()}'. {Help}");
    }

    public void Wait(float seconds)
    {
        // Rounds to the nearest frame count: "wait 1" gives 50 frames, while "wait 0.005" gives
        // 0.25 frames, which rounds to 0, so no frame runs.
        for (int frame = 0; frame < (int)MathF.Round(seconds / FrameStep); frame++)
            EngineLoop.Frame(FrameStep);
    }

    public string Render()
    {
        var screen = new StringBuilder();
        if (scene.mainMenu.activeInHierarchy)
            screen.AppendLine($"Menu: {scene.highScoreText.text} | {scene.musicLabel.text} | {scene.soundLabel.text}");
        if (scene.message.activeInHierarchy)
            screen.AppendLine("Message: " + scene.messageText.text.Replace("\n", " / "));
        if (scene.hud.activeInHierarchy)
            screen.AppendLine("HUD: " + scene.levelText.text);
        if (scene.timerHud.activeInHierarchy)
            screen.AppendLine("Timer: " + scene.timerText.text);
        if (scene.prompt.activeInHierarchy)
            screen.AppendLine("Prompt: " + scene.promptText.text);
        if (scene.cameraWindow.activeInHierarchy)
        {
            // The holder's first child is taken as the scenario being shown, and that scenario's
            // first child as its thief.
            Transform scenario = scene.scenarioHolder.childCount > 0 ? scene.scenarioHolder.GetChild(0) : null;
            screen.AppendLine($"Camera: {scene.cameraNameText.text} | scenario: {scenario?.name ?? "none"} | doors: {Doors(scene.cameraDoors)}"
                + $" | thief {(scenario != null && scenario.GetChild(0).gameObject.activeSelf ? "IN SIGHT" : "not in sight")}");
        }
        if (scene.guessPanel.activeInHierarchy)
        {
            List<Transform> rooms = MapRooms();
            for (int i = 0; i < rooms.Count; i++)
            {
                var rect = (RectTransform)rooms[i];
                // A door overlay belongs to a room when it sits at exactly the same anchored
                // position. If no overlay matches, the doors read "none".
                Transform overlay = Children(scene.mapContent).FirstOrDefault(child =>
                    child.GetComponent<MapDoorsView>() != null && ((RectTransform)child).anchoredPosition == rect.anchoredPosition);
                screen.AppendLine($"Map room {i + 1}: {rect.GetChild(0).GetComponent<TMP_Text>().text}{(rect.GetChild(1).gameObject.activeSelf ? " (locked)" : "")}"
                    + $" at ({rect.anchoredPosition.x}, {rect.anchoredPosition.y}) | doors drawn: {Doors(overlay?.GetComponent<MapDoorsView>())}");
            }
        }
        Vector3 position = scene.player.transform.position;
        screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "Player: ({0:0.00}, {1:0.00}) {2}{3}", position.x, position.y,
            scene.player.GetComponent<Animator>().playingState, scene.player.GetComponent<SpriteRenderer>().flipX ? " (flipped)" : ""));
        // Lists only buttons that can be clicked right now. Map rooms are not in the dictionary
        // and are shown by number instead.
        screen.AppendLine("Buttons: " + string.Join(", ", scene.buttons.Where(pair => Clickable(pair.Value)).Select(pair => pair.Key)));
        return screen.ToString();
    }

    private void Click(Button button, string what)
    {
        // A hidden or disabled button is refused, since a player could not press it. After a
        // click, one frame runs so Update can react.
        if (!Clickable(button))
        {
            Console.WriteLine($"'{what}' is not on screen or not clickable.");
            return;
        }

        button.onClick.Invoke();
        Wait(FrameStep);
    }

    private void Walk(float x, float y, float seconds)
    {
        // The axes are held for the whole wait and set back to zero afterwards, so the player
        // stops when the walk ends.
        Input.SetAxis("Horizontal", x);
        Input.SetAxis("Vertical", y);
        Wait(seconds);
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
    }

    private void ClickRoom(int number)
    {
        List<Transform> rooms = MapRooms();
        // Room numbers are 1-based, in the order the rooms appear among mapContent's children.
        if (!scene.guessPanel.activeInHierarchy || number < 1 || number > rooms.Count)
            Console.WriteLine($"No map room {number} on screen.");
        else
            Click(rooms[number - 1].GetComponent<Button>(), "room " + number);
    }

    private List<Transform> MapRooms()
    {
        return Children(scene.mapContent).Where(child => child.GetComponent<MapRoomView>() != null).ToList();
    }

    private static IEnumerable<Transform> Children(Transform parent)
    {
        return Enumerable.Range(0, parent.childCount).Select(parent.GetChild);
    }

    private static string Doors(MapDoorsView doors)
    {
        // Returns the names of the active door children separated by spaces, or "none" when there
        // is no view or no door is shown.
        string shown = doors == null ? "" : string.Join(" ", Children(doors.transform).Where(door => door.gameObject.activeSelf).Select(door => door.name));
        return shown.Length > 0 ? shown : "none";
    }

    private static bool Clickable(Button button)
    {
        return button.gameObject.activeInHierarchy && button.interactable;
    }

    private static bool TryNumber(string text, float min, float max, out float value)
    {
        // Invariant culture makes "0.5" parse the same in every locale. Both bounds are inclusive,
        // so a walk axis of exactly 1 is accepted.
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= min && value <= max;
    }
}

public static class Program
{
    public static void Main()
    {
        Console.WriteLine(Host.Help);
        var host = new Host();
        Console.Write(host.Render());

        string line;
        // The loop ends at end of input or at a line that reads "quit" after trimming.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            host.Execute(line);
            Console.Write(host.Render());
        }
    }
}
