/*
 * Drives the scene with text commands such as play, ok, walk, e, next and guess, then checks the
 * rendered screen text and the console output that SceneTest captures. Each test starts from a
 * fresh host and cleared PlayerPrefs, so the helpers build each state in order: menu, start
 * message, level, desk, camera screen, map. Sounds and music are checked by counting their names
 * in the output, so a count of one means that clip played exactly once since the test began.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job of the game, played through the example's scene.</summary>
public class JobTests : SceneTest
{
    [Fact]
    public void MainMenuAtStart()
    {
        // The first line of the rendered screen is the menu, and its high score is 0 because
        // SceneTest cleared PlayerPrefs.
        Assert.Equal("Menu: HIGH SCORE: 0 | MÚSICA: ON | SOM: ON", Screen.Split('\n')[0].Trim());
        Assert.DoesNotContain("Message:", Screen);
        Assert.DoesNotContain("HUD:", Screen);
        Assert.DoesNotContain("Timer:", Screen);
        Assert.DoesNotContain("Camera:", Screen);
        Assert.Contains("Speaker Music: menuMusic (loop)", output.ToString());

        // Walking from the menu leaves the player at the origin, so movement is ignored until a
        // level starts.
        Do("walk 1 0 1");
        Assert.Equal(default(Vector3), PlayerPosition);
    }

    [Fact]
    public void PlayThenOkStartsLevelOne()
    {
        Do("play");
        Assert.StartsWith("Message: Você tem 15 segundos", Screen);

        Do("ok");
        Assert.Contains("HUD: Nivel 1", Screen);
        Assert.Contains("Timer: Tempo: 15", Screen);
        Assert.Equal(5, Scene.map.ObservableRoomNames.Count);
        Assert.Contains("Speaker Music: gameplayMusic (loop)", output.ToString());

        // The desk only opens if the player could walk to it.
        OpenDesk();
        Do("guess");
        // The control room is map room 1 and the five observed rooms are 2 to 6, so a seventh
        // entry would mean an extra room.
        Assert.Contains("Map room 1: Sala de Controle (locked)", Screen);
        Assert.Contains("Map room 6:", Screen);
        Assert.DoesNotContain("Map room 7:", Screen);
    }

    [Fact]
    public void WalkFollowsAxesAndFacing()
    {
        StartLevel();
        Do("walk 0 -1 1");
        float straight = -PlayerPosition.y;
        // The first frame only reads the axes; the body moves from the next fixed step on.
        Assert.Equal(49 * 5f / 50f, straight, 3);
        Assert.Contains("Walk_Front", Screen);

        Do("wait 0.1");
        Assert.Contains("Idle_Front", Screen);

        // Walking left shows the side animation flipped, and walking right clears the flip.
        Do("walk -1 0 0.2");
        Assert.Contains("Walk_Side (flipped)", Screen);
        Do("walk 1 0 0.2");
        Assert.DoesNotContain("(flipped)", Screen);

        Do("wait 0.1");
        Vector3 before = PlayerPosition;
        Do("walk 1 1 1");
        Vector2 diagonal = (Vector2)PlayerPosition - (Vector2)before;
        // The diagonal walk must cover the same 4.9 units as the straight one, not the roughly
        // 6.93 that an unscaled (1, 1) input would give.
        Assert.Equal(straight, diagonal.magnitude, 2);
        Assert.Contains("Walk_Back", Screen);
    }

    [Fact]
    public void TimeRunsOnlyInLevelAndTimeOutLoses()
    {
        // Waiting 5 seconds on the start message leaves the timer at 15, so the clock only runs
        // once ok starts the level.
        Do("play", "wait 5", "ok");
        Assert.Contains("Tempo: 15", Screen);

        Do("wait 5");
        Assert.Contains("Tempo: 10", Screen);

        // Ten more seconds take the clock to zero: the loss message shows, wrongClip plays once
        // and the player is back at the origin.
        Do("wait 10");
        Assert.StartsWith("Message: O ladrão fugiu!", Screen);
        Assert.Equal(1, Count("wrongClip"));
        Assert.Equal(default(Vector3), PlayerPosition);

        Do("ok");
        Assert.StartsWith("Menu:", Screen);
        Assert.Equal(1, Scene.flow.currentLevel);
    }

    [Fact]
    public void DeskOpensOnlyNearDeskDuringLevel()
    {
        // Putting the player on the desk before any level shows that e does nothing from the menu.
        Scene.player.transform.position = GameScene.DeskPosition;
        Do("e");
        Assert.DoesNotContain("Camera:", Screen);

        StartLevel();
        // At the start point the player is too far from the desk, so there is no prompt and e
        // opens nothing.
        Do("e");
        Assert.DoesNotContain("Prompt:", Screen);
        Assert.DoesNotContain("Camera:", Screen);

        // Walking right for 0.6 seconds reaches the desk and shows the prompt, and OpenDesk relies
        // on this same walk.
        Do("walk 1 0 0.6");
        Assert.Contains("Prompt:", Screen);
        Do("e");
        Assert.Contains($"Camera: {Scene.map.ObservableRoomNames[0]} |", Screen);
        Assert.DoesNotContain("Prompt:", Screen);
        Assert.Equal(1, Count("openComputerClip"));

        Vector3 atDesk = PlayerPosition;
        // The player cannot move while the camera screen is open.
        Do("walk -1 0 0.5");
        Assert.Equal(atDesk, PlayerPosition);

        Do("close", "walk -1 0 0.5");
        Assert.DoesNotContain("Camera:", Screen);
        Assert.True(PlayerPosition.x < atDesk.x - 2f);
    }

    [Fact]
    public void CamerasStepInOrderAndWrapRound()
    {
        StartLevel();
        OpenDesk();
        var names = Scene.map.ObservableRoomNames;
        int thiefSightings = 0;

        // The loop runs one step past the last camera, so the final check sees the first name
        // again, which shows that next wraps to index 0.
        for (int step = 0; step <= names.Count; step++)
        {
            string name = names[step % names.Count];
            // The scenario label is the room name up to its last space.
            Assert.Contains($"Camera: {name} | scenario: {name.Substring(0, name.LastIndexOf(' '))} |", Screen);
            // The wrapped step is skipped so the thief's camera is not counted twice, and exactly
            // one camera may show the thief.
            if (step < names.Count && Screen.Contains("thief IN SIGHT"))
                thiefSightings++;
            Do("next");
        }

        Assert.Equal(1, thiefSightings);
        Assert.Equal(names.Count + 1, Count("cameraSwitchClip"));

        // After the loop the screen is on index 1, so two prev presses go to 0 and then wrap to
        // the last camera.
        Do("prev", "prev");
        Assert.Contains($"Camera: {names[names.Count - 1]} |", Screen);
    }

    [Fact]
    public void GuessOpensMapAndWrongRoomLoses()
    {
        StartLevel();
        OpenDesk();
        int thief = FindThief();
        Do("guess");
        Assert.DoesNotContain("Camera:", Screen);

        string[] labels = Scene.map.ObservableRoomNames.Select(name => name.Substring(0, name.LastIndexOf(' '))).ToArray();
        // Observed room i is map room i + 2, because map room 1 is the control room.
        for (int i = 0; i < labels.Length; i++)
            Assert.Contains($"Map room {i + 2}: {labels[i]} at", Screen);

        // The locked control room can't be clicked, so the map stays open.
        Do("room 1");
        Assert.Contains("'room 1' is not on screen or not clickable.", output.ToString());
        Assert.Contains("Map room 1:", Screen);

        Do("back");
        Assert.Contains("Camera:", Screen);

        // This picks a room that is not the thief's: map room 3 (index 1) when the thief is at
        // index 0, and map room 2 (index 0) otherwise.
        Do("guess", "room " + (thief == 0 ? 3 : 2));
        Assert.StartsWith("Message: Ladrão fugiu!", Screen);
        Assert.Contains("Resultado: ERRO", output.ToString());
    }

    [Fact]
    public void WinStartsBiggerNextLevel()
    {
        StartLevel();
        WinRound();
        Assert.StartsWith("Message: Parabéns, você acertou! / Acertos: 1 / Agora você tem 15 segundos", Screen);
        Assert.Equal(1, Count("correctClip"));

        Do("ok");
        Assert.Contains("HUD: Nivel 2", Screen);
        Assert.Contains("Timer: Tempo: 15", Screen);
        // Level 2 observes six rooms, one more than level 1.
        Assert.Equal(6, Scene.map.ObservableRoomNames.Count);
    }

    [Fact]
    public void HighScoreIsSavedAndSurvivesRestart()
    {
        StartLevel();
        WinRound();

        // A new Host made without clearing PlayerPrefs reads the high score of 1 that the win
        // saved.
        var restarted = new Host();
        Assert.StartsWith("Menu: HIGH SCORE: 1 |", restarted.Render());
    }

    [Fact]
    public void CreditsShowOverMenuAndOkCloses()
    {
        // The credits message shows over the menu instead of replacing it.
        Do("credits");
        Assert.StartsWith("Menu:", Screen);
        Assert.Contains("Message: Criado Por", Screen);

        Do("ok");
        Assert.StartsWith("Menu:", Screen);
        Assert.DoesNotContain("Message:", Screen);
    }

    [Fact]
    public void MusicTogglesAndResumesCurrentTrack()
    {
        Do("music");
        Assert.Contains("MÚSICA: OFF", Screen);
        Assert.EndsWith("Speaker Music: stop", output.ToString().Trim());

        Do("music");
        Assert.Contains("MÚSICA: ON", Screen);
        // Music plays once at start and once when it is turned back on, which makes two.
        Assert.Equal(2, Count("menuMusic"));

        StartLevel();
        Scene.flow.ToggleMusic();
        Scene.flow.ToggleMusic();
        // Two toggles during a level resume the gameplay track, not the menu track.
        Assert.EndsWith("Speaker Music: gameplayMusic (loop)", output.ToString().Trim());
    }

    [Fact]
    public void SoundOffSilencesEffects()
    {
        Do("sound");
        Assert.Contains("SOM: OFF", Screen);

        StartLevel();
        OpenDesk();
        Do("next");
        Assert.Contains("Camera:", Screen);
        // With sound off, opening the desk and switching cameras print no SoundEffects line.
        Assert.Equal(0, Count("Speaker SoundEffects"));
    }
}
