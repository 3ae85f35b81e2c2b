/*
 * Checks the rules under the jobs by calling scene members such as WinLevel, LoseGame,
 * GenerateNewMap and SubmitGuess directly, and by setting fields like currentLevel and
 * gameRunning, to reach states that commands alone would reach slowly or not at all. Results are
 * read from the rendered screen, the map's room names and counted console lines. The map test
 * turns the room positions on screen back into grid cells, then checks the doors and the
 * connectivity against them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void LevelTimeGrowsByFiveEveryFiveLevels()
    {
        StartLevel();
        Scene.flow.currentLevel = 4;
        // From level 4, a win leads to level 5, which still has 15 seconds, and the next win
        // reaches level 6 with 20 seconds.
        Scene.flow.WinLevel();
        Assert.Contains("Agora você tem 15 segundos", Screen);

        Do("ok");
        Scene.flow.WinLevel();
        Assert.Contains("Agora você tem 20 segundos", Screen);

        Do("ok");
        Assert.Contains("HUD: Nivel 6", Screen);
        Assert.Contains("Timer: Tempo: 20", Screen);
    }

    [Fact]
    public void CameraCountFollowsDefaultTiers()
    {
        // These are sample points in the tiers: level 1 has 5 cameras, level 20 has 24, level 30
        // has 26 and level 45 has 28.
        foreach ((int level, int cameras) in new[] { (1, 5), (20, 24), (30, 26), (45, 28) })
        {
            Scene.map.GenerateNewMap(level);
            Assert.Equal(cameras, Scene.map.ObservableRoomNames.Count);
        }
    }

    [Fact]
    public void EveryMapRepeatsARoomType()
    {
        for (int round = 0; round < 30; round++)
        {
            Scene.map.GenerateNewMap(1);
            // Across 30 maps, the five observed rooms always have fewer than five distinct labels,
            // so each map repeats at least one type.
            Assert.True(Scene.map.ObservableRoomNames.Select(name => name.Substring(0, name.LastIndexOf(' '))).Distinct().Count() < 5);
        }
    }

    [Fact]
    public void MapIsConnectedWithRealDoorsOnCamerasAndBottomRightOnMap()
    {
        StartLevel();
        Scene.map.GenerateNewMap(20);
        OpenDesk();
        Do("guess");

        MatchCollection rooms = Regex.Matches(Screen, @"Map room \d+: .* at \((-?\d+), (-?\d+)\) \| doors drawn: (.*)");
        // This turns a position into a grid cell, with columns 260 units wide, rows 150 high, both
        // offset by 150 and y flipped; for example (670, -450) gives cell (2, 2).
        var cells = rooms.Select(room => ((int.Parse(room.Groups[1].Value) - 150) / 260, (-int.Parse(room.Groups[2].Value) - 150) / 150)).ToList();
        // The 24 cameras at level 20 plus the control room make 25 cells.
        Assert.Equal(25, cells.Count);

        // Doors are listed in top, bottom, left, right order, and the map draws only bottom and
        // right so that each shared wall appears once.
        string Doors(int index, bool drawnOnMap)
        {
            (int column, int row) = cells[index];
            var sides = new List<string>();
            if (!drawnOnMap && cells.Contains((column, row - 1))) sides.Add("top");
            if (cells.Contains((column, row + 1))) sides.Add("bottom");
            if (!drawnOnMap && cells.Contains((column - 1, row))) sides.Add("left");
            if (cells.Contains((column + 1, row))) sides.Add("right");
            return sides.Count > 0 ? string.Join(" ", sides) : "none";
        }

        for (int i = 0; i < cells.Count; i++)
            Assert.Equal(Doors(i, true), rooms[i].Groups[3].Value.Trim());

        // A breadth-first search from the first cell across shared sides must reach every cell,
        // which shows the map is connected.
        var reached = new HashSet<(int, int)> { cells[0] };
        var frontier = new Queue<(int column, int row)>(reached);
        while (frontier.Count > 0)
        {
            (int column, int row) = frontier.Dequeue();
            foreach ((int, int) next in new[] { (column, row - 1), (column, row + 1), (column - 1, row), (column + 1, row) })
            {
                if (cells.Contains(next) && reached.Add(next))
                    frontier.Enqueue(next);
            }
        }
        Assert.Equal(cells.Count, reached.Count);

        Do("back");
        // Cell k is map room k + 1, which is observed room k - 1, so the loop starts at 1 while
        // the screen shows camera 0.
        for (int camera = 1; camera < cells.Count; camera++)
        {
            Assert.Contains($"| doors: {Doors(camera, false)} |", Screen);
            Do("next");
        }
    }

    [Fact]
    public void OnlyOneGuessPerRoundCounts()
    {
        Scene.flow.gameRunning = true;
        Scene.map.SubmitGuess(1);
        Scene.flow.gameRunning = false;

        StartLevel();
        // Index 0 is the control room, and like the guess made before any level, it prints no
        // result.
        Scene.map.SubmitGuess(0);
        Assert.Equal(0, Count("Resultado"));

        OpenDesk();
        int thief = FindThief();
        Do("guess", "room " + (thief == 0 ? 3 : 2));
        Assert.Equal(1, Count("Resultado: ERRO"));

        Scene.flow.gameRunning = true;
        // After the wrong guess has counted, even the thief's room with gameRunning forced on adds
        // no second result.
        Scene.map.SubmitGuess(thief + 1);
        Assert.Equal(1, Count("Resultado"));
    }

    [Fact]
    public void LoseGameActsOnce()
    {
        StartLevel();
        Scene.flow.LoseGame("Ladrão fugiu!");
        Scene.flow.LoseGame("Ladrão fugiu!");
        // The second loss plays no second wrongClip.
        Assert.Equal(1, Count("wrongClip"));
    }

    [Fact]
    public void DeskIgnoredOutsideLevelAndGuessIgnoredWithDeskClosed()
    {
        // Before a level, both calls leave the camera screen and the guess panel closed.
        Scene.flow.OpenCameraScreen();
        Scene.flow.OpenGuessPanel();
        Assert.False(Scene.flow.IsCameraScreenOpen);
        Assert.False(Scene.guessPanel.activeSelf);

        StartLevel();
        // In a level but away from the desk, the guess panel stays shut and no opening sound
        // plays.
        Scene.flow.OpenGuessPanel();
        Assert.False(Scene.guessPanel.activeSelf);
        Assert.Equal(0, Count("openComputerClip"));
    }

    [Fact]
    public void CatalogWithoutValidEntryBuildsNoMap()
    {
        var prefab = new GameObject("Cenario").AddComponent<CameraScenarioView>();
        // Neither entry is complete: one has a blank name and a prefab, and the other has a name
        // but no prefab.
        GameScene.Set(Scene.catalog, "entries", new List<CameraScenarioCatalog.Entry>
        {
            new CameraScenarioCatalog.Entry { baseRoomName = "  ", scenarioPrefab = prefab },
            new CameraScenarioCatalog.Entry { baseRoomName = "Cozinha" }
        });

        StartLevel();
        // The level still starts, but it logs a catalog error and builds no rooms and no map
        // children.
        Assert.Contains("Error: CameraScenarioCatalog", output.ToString());
        Assert.Empty(Scene.map.ObservableRoomNames);
        Assert.Equal(0, Scene.mapContent.childCount);
        Assert.Contains("HUD: Nivel 1", Screen);
    }
}
