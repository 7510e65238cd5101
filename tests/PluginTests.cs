/*
 * These tests write a config file where the stub loader looks for it, build the plug-in and run
 * its private Awake by reflection, then check either the file written back or the colours set on
 * an EnvSetup passed to EnvMan.InitializeEnvironment. Every test rewrites the same file before
 * loading, so no test depends on what an earlier one left there.
 */
using System;
using System.IO;
using System.Reflection;
using MelteVia;
using UnityEngine;
using Xunit;

// One class, so that the tests sharing the config file and the plug-in's static settings never run in parallel.
public class PluginTests
{
    /// <summary>
    /// The stub base class opens BepInEx/config/GUID.cfg under the base directory, so this path
    /// reaches the plug-in only while its GUID is MelteVia.fantasy_environment.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "MelteVia.fantasy_environment.cfg");

    // As the loader and Unity do: the config file is read when the plug-in is made, then Awake runs.
    private static void Load(string config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        // Overwriting the whole file drops every key written back by a previous load.
        File.WriteAllText(ConfigPath, config);
        var plugin = new fantasy_environment();
        typeof(fantasy_environment).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
    }

    private static EnvSetup Initialize(string name)
    {
        // Only two keys are given, so all other settings take their defaults; red 51 becomes 51 /
        // 255 = 0.2 in the colour checks.
        Load("[Sun Position]\nsunPosition = 45\n[Morning Colors]\np_morningSunColor_Red = 51\n");
        // The day colours get marked values so that a test can tell whether the plug-in left them
        // alone.
        var env = new EnvSetup { m_name = name, m_sunColorDay = new Color(0.1f, 0.2f, 0.3f, 0.4f), m_fogColorDay = new Color(0.5f, 0.6f, 0.7f, 0.8f) };
        // The stub method has an empty body, so any change to env comes from the plug-in loaded
        // above.
        new EnvMan().InitializeEnvironment(env);
        Assert.Equal(45, env.m_sunAngle);
        return env;
    }

    private static void AssertColor(Color expected, Color actual)
    {
        // Colours are compared with a tolerance because a byte divided by 255 is not exact in
        // float.
        Assert.Equal(expected.r, actual.r, 0.0001f);
        Assert.Equal(expected.g, actual.g, 0.0001f);
        Assert.Equal(expected.b, actual.b, 0.0001f);
        Assert.Equal(expected.a, actual.a, 0.0001f);
    }

    [Fact]
    public void AwakeClampsSettingsAndWritesThemBack()
    {
        // Each value lies outside its range: angle 95 above 90, alpha 2 above 1, blue 0 below 1.
        Load("[Sun Position]\nsunPosition = 95\n[Morning Colors]\np_morningSunColor_Alpha = 2\n[Night Colors]\np_nightFogColor_Blue = 0\n");

        var lines = File.ReadAllLines(ConfigPath);
        Assert.Contains("sunPosition = 90", lines);
        Assert.Contains("p_morningSunColor_Alpha = 1", lines);
        Assert.Contains("p_nightFogColor_Blue = 1", lines);
        // A key absent from the file is expected to be added with its default, 200.
        Assert.Contains("p_morningSunColor_Red = 200", lines);
    }

    [Fact]
    public void OrdinaryEnvironmentGetsConfiguredColoursAndKeepsItsDay()
    {
        var env = Initialize("Meadows");

        AssertColor(new Color(51 / 255f, 160 / 255f, 10 / 255f, 1), env.m_sunColorMorning);
        // Night fog keeps all default values, with alpha 0.8.
        AssertColor(new Color(50 / 255f, 10 / 255f, 90 / 255f, 0.8f), env.m_fogColorNight);
        AssertColor(new Color(0.1f, 0.2f, 0.3f, 0.4f), env.m_sunColorDay);
        AssertColor(new Color(0.5f, 0.6f, 0.7f, 0.8f), env.m_fogColorDay);
    }

    [Fact]
    public void CryptGetsFixedColoursAtEveryTime()
    {
        var env = Initialize("Crypt");

        // The crypt colours are expected whatever the config says.
        var dullYellow = new Color(165 / 255f, 145 / 255f, 10 / 255f, 1);
        var darkPurple = new Color(15 / 255f, 2 / 255f, 80 / 255f, 0.3f);
        foreach (var sun in new[] { env.m_sunColorMorning, env.m_sunColorDay, env.m_sunColorEvening, env.m_sunColorNight }) AssertColor(dullYellow, sun);
        foreach (var fog in new[] { env.m_fogColorMorning, env.m_fogColorDay, env.m_fogColorEvening, env.m_fogColorNight }) AssertColor(darkPurple, fog);
    }

    [Fact]
    public void MistyGetsConfiguredSunAndSwampFog()
    {
        var env = Initialize("Misty");

        AssertColor(new Color(51 / 255f, 160 / 255f, 10 / 255f, 1), env.m_sunColorMorning);
        AssertColor(new Color(0.1f, 0.2f, 0.3f, 0.4f), env.m_sunColorDay);
        // Misty takes the configured sun but fixed fog colours for each time of day.
        AssertColor(new Color(80 / 255f, 40 / 255f, 1 / 255f, 0.7f), env.m_fogColorMorning);
        AssertColor(new Color(100 / 255f, 100 / 255f, 100 / 255f, 0.7f), env.m_fogColorDay);
        AssertColor(new Color(2 / 255f, 2 / 255f, 80 / 255f, 0.65f), env.m_fogColorNight);
    }
}
