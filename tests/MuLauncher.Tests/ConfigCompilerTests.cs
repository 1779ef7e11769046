/*
 * Round-trip tests for the config DLL. A LauncherConfig filled with non-default values is compiled
 * by ConfigCompilerService and read back with the client's ConfigLoader. Hand-written assemblies
 * show how the loader handles members that are missing, have the wrong type, or have no Settings
 * class. CompileSource compiles raw source straight to a temporary file, which gives layouts the
 * generator cannot produce.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using MuLauncher.Client.Services;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using Xunit;

namespace MuLauncher.Tests;

public class ConfigCompilerTests
{
    [Fact]
    public void CompiledConfig_LoadsBackThroughClientConfigLoader()
    {
        // Every scalar gets a value that differs from the loader's default.
        var config = new LauncherConfig();
        // n makes every string and int distinct, so two fields swapped in the DLL would fail the
        // comparison. Strings carry a quote, ñ, a backslash and a newline to test literal
        // escaping, ints are negative (-1, -2, ...) and bools are flipped.
        int n = 1;
        foreach (var p in typeof(LauncherConfig).GetProperties())
        {
            if (p.PropertyType == typeof(string)) p.SetValue(config, $"{p.Name} \"ñ\"\\\n{n++}");
            else if (p.PropertyType == typeof(int)) p.SetValue(config, -(n++));
            else if (p.PropertyType == typeof(bool)) p.SetValue(config, !(bool)p.GetValue(config)!);
        }
        // The theme is then set to a named value in place of the generated text.
        config.OptionsWindowTheme = "dark";
        // The admin embeds a background under 5 MB as base64 (about 7 million characters).
        config.LauncherBackgroundUrl = "base64:" + Convert.ToBase64String(new byte[5242879]);
        // The first button sets every listed property and the second only a few, so both explicit
        // and model-default item values must round-trip.
        config.CustomButtons.Add(new CustomButtonConfig { Text = "Tienda", Url = "https://example.test/shop", X = 10, Y = 20, Width = 120, Height = 40, CornerRadius = 6, BgColor = "#112233", FgColor = "#FFFFFF", StyleKey = "CyberNeon", IsBold = true, BgOpacity = 55, HideBorder = true, DisableHoverGlow = true, EnableTextZoom = true, HoverGlowColor = "#00FF00", FontSize = 18 });
        config.CustomButtons.Add(new CustomButtonConfig { Text = "Foro", X = 1, Y = 2, Width = 3, Height = 4 });
        config.CustomVideos.Add(new CustomVideoConfig { Url = "https://example.test/v.mp4", X = 5, Y = 6, Width = 320, Height = 180, StartMuted = false });

        // Each run uses its own temporary subdirectory, so outputs of separate runs do not
        // collide.
        var dll = Path.Combine(Directory.CreateTempSubdirectory("mulauncher-cfg").FullName, "Launcher.Config.dll");
        Assert.True(new ConfigCompilerService().CompileConfigDll(config, dll, out var error), error);

        var loaded = new ConfigLoader().LoadConfig(dll);

        foreach (var p in typeof(LauncherConfig).GetProperties())
        {
            // List properties are skipped here and compared item by item below.
            if (p.PropertyType.IsGenericType) continue;
            Assert.True(Equals(p.GetValue(config), p.GetValue(loaded)), p.Name);
        }
        Assert.Equal(2, loaded.CustomButtons.Count);
        foreach (var p in typeof(CustomButtonConfig).GetProperties())
        {
            Assert.Equal(p.GetValue(config.CustomButtons[0]), p.GetValue(loaded.CustomButtons[0]));
            Assert.Equal(p.GetValue(config.CustomButtons[1]), p.GetValue(loaded.CustomButtons[1]));
        }
        var video = Assert.Single(loaded.CustomVideos);
        foreach (var p in typeof(CustomVideoConfig).GetProperties())
            Assert.Equal(p.GetValue(config.CustomVideos[0]), p.GetValue(video));
    }

    [Fact]
    public void MissingOrMistypedField_GivesLoaderDefault()
    {
        // LauncherWidth is declared long and EnableServerStatus string; ServerStatusPort and the
        // other members are absent. So only ServerName should load, and the rest take the loader
        // defaults asserted below: 800, 55901, true, "white" and an empty list.
        var dll = CompileSource("namespace MuLauncher.Config { public static class Settings { public static string ServerName = \"Mu\"; public static long LauncherWidth = 1024; public static string EnableServerStatus = \"True\"; } }");

        var loaded = new ConfigLoader().LoadConfig(dll);

        Assert.Equal("Mu", loaded.ServerName);
        Assert.Equal(800, loaded.LauncherWidth);
        Assert.Equal(55901, loaded.ServerStatusPort);
        Assert.True(loaded.ShowNewsDefaultButton);
        Assert.True(loaded.EnableServerStatus);
        Assert.Equal("white", loaded.OptionsWindowTheme);
        Assert.Empty(loaded.CustomButtons);
    }

    [Fact]
    public void AssemblyWithoutSettingsClass_FailsWithLoaderError()
    {
        var dll = CompileSource("namespace MuLauncher.Config { public static class Other { public static string ServerName = \"Mu\"; } }");

        // A Settings class under another name must fail with this exact message, not with
        // defaults.
        var ex = Assert.Throws<Exception>(() => new ConfigLoader().LoadConfig(dll));

        Assert.Equal("Error al cargar la configuración: La configuración es inválida. No se encontró la clase MuLauncher.Config.Settings.", ex.Message);
    }

    /// <summary>
    /// References only the core library and emits directly to the file; a build failure fails the
    /// test.
    /// </summary>
    private static string CompileSource(string source)
    {
        var dll = Path.Combine(Directory.CreateTempSubdirectory("mulauncher-cfg").FullName, "Launcher.Config.dll");
        var compilation = CSharpCompilation.Create("Launcher.Config",
            new[] { CSharpSyntaxTree.ParseText(source) },
            new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var result = compilation.Emit(dll);
        Assert.True(result.Success);
        return dll;
    }
}
