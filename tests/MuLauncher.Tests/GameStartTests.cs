using MuLauncher.Client.Services;
using MuLauncher.Core.Utilities;
using Xunit;

namespace MuLauncher.Tests;

/// <summary>
/// GameService looks for the game in the launcher's folder, which for the tests is the test
/// host's folder; the fake games are shell scripts named *.exe placed there and removed after.
/// </summary>
public class GameStartTests
{
    [Fact]
    public void LaunchGame_StartsConfiguredExecutable_AndMainExeWhenNameIsEmpty()
    {
        string appDir = AppPaths.AppDirectory;
        string game = Path.Combine(appDir, "TestGame.exe");
        string main = Path.Combine(appDir, "Main.exe");
        // Relative marker files: they land in the folder only if the working directory is the game's.
        CreateFakeGame(game, "started_game.txt");
        CreateFakeGame(main, "started_main.txt");
        try
        {
            new GameService().LaunchGame("TestGame.exe");
            Assert.True(WaitForFile(Path.Combine(appDir, "started_game.txt")));

            new GameService().LaunchGame("");
            Assert.True(WaitForFile(Path.Combine(appDir, "started_main.txt")));
        }
        finally
        {
            foreach (string f in new[] { game, main, Path.Combine(appDir, "started_game.txt"), Path.Combine(appDir, "started_main.txt") })
            {
                File.Delete(f);
            }
        }
    }

    [Fact]
    public void LaunchGame_WithNoExecutableInFolder_ThrowsFileNotFound()
    {
        Assert.Empty(Directory.GetFiles(AppPaths.AppDirectory, "*.exe"));

        var ex = Assert.Throws<FileNotFoundException>(() => new GameService().LaunchGame("Juego.exe"));
        Assert.Equal("Juego.exe", ex.FileName);
    }

    private static void CreateFakeGame(string path, string marker)
    {
        File.WriteAllText(path, $"#!/bin/sh\necho started > {marker}\n");
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    private static bool WaitForFile(string path)
    {
        for (int i = 0; i < 100 && !File.Exists(path); i++)
        {
            Thread.Sleep(50);
        }
        return File.Exists(path);
    }
}
