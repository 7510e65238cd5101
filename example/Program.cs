// The start: does the host's part that BepInEx, Unity and the game would do, and no more.
using System;
using System.Reflection;
using MelteVia;
using UnityEngine;

// As BepInEx and Unity do: create the plug-in and run its private Awake.
var plugin = new fantasy_environment();
typeof(fantasy_environment).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);
Console.WriteLine($"config file: {plugin.Config.ConfigFilePath}");

// As the game does: initialise each environment named on the command line.
var envMan = new EnvMan();
foreach (var name in args)
{
    var env = new EnvSetup { m_name = name };
    envMan.InitializeEnvironment(env);
    Console.WriteLine($"{env.m_name}: sun angle {env.m_sunAngle}");
    Console.WriteLine($"  sun  morning {Show(env.m_sunColorMorning)}  day {Show(env.m_sunColorDay)}  evening {Show(env.m_sunColorEvening)}  night {Show(env.m_sunColorNight)}");
    Console.WriteLine($"  fog  morning {Show(env.m_fogColorMorning)}  day {Show(env.m_fogColorDay)}  evening {Show(env.m_fogColorEvening)}  night {Show(env.m_fogColorNight)}");
}

static string Show(Color c) => $"({c.r:0.000}, {c.g:0.000}, {c.b:0.000}, {c.a:0.00})";
