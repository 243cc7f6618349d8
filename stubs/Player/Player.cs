// Stand-in of the Unity engine's player for this project: it plays the named MonoBehaviours of
// the game's assembly as the engine does (Awake, Update about 30 times a second, OnDestroy).
// Usage: Player [-seconds N] Name... ; arguments that name no script are left to the scripts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Player
{
    const BindingFlags kMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static int Main(string[] args)
    {
        Assembly game = Assembly.Load("Client");
        double seconds = double.MaxValue;
        List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-seconds" && i + 1 < args.Length)
            {
                seconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                continue;
            }
            Type type = game.GetTypes().FirstOrDefault(t => t.Name == args[i] && typeof(MonoBehaviour).IsAssignableFrom(t));
            if (type != null)
            {
                scripts.Add((MonoBehaviour)Activator.CreateInstance(type, true));
            }
        }
        if (scripts.Count == 0)
        {
            Console.Error.WriteLine("Usage: Player [-seconds N] Name...");
            return 2;
        }

        bool stopping = false;
        Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
            stopping = true;
        };

        Call(scripts, "Awake");
        Stopwatch clock = Stopwatch.StartNew();
        while (!stopping && clock.Elapsed.TotalSeconds < seconds)
        {
            Call(scripts, "Update");
            Thread.Sleep(33);
        }
        Call(scripts, "OnDestroy");
        return 0;
    }

    /// <summary>
    /// Calls the method on each script that has it; an exception goes to Debug.LogException.
    /// </summary>
    static void Call(List<MonoBehaviour> scripts, string name)
    {
        foreach (MonoBehaviour script in scripts)
        {
            MethodInfo method = script.GetType().GetMethod(name, kMethodFlags, null, Type.EmptyTypes, null);
            if (method == null)
            {
                continue;
            }
            try
            {
                method.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException);
            }
        }
    }
}
