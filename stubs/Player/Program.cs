// Stand-in for the Unity player running Hopper: it creates the player's scene, opens the world given on the
// command line as Hopper opens a world link, steps the frame loop in real time for the given seconds, prints the
// screen once the world has loaded, passes each line typed on standard input on as the user's action (PlayerInput),
// and quits as the engine quits an application. --mock-users N adds N MockUsers to the scene, set to the world's
// multi-user server.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            int mockUsers = 0;
            int option = arguments.IndexOf("--mock-users");
            if (option >= 0 && option + 1 < arguments.Count)
            {
                mockUsers = int.Parse(arguments[option + 1], CultureInfo.InvariantCulture);
                arguments.RemoveRange(option, 2);
            }
            if (arguments.Count < 1)
            {
                Console.WriteLine("usage: Player <world.vrml> [seconds] [--mock-users N]");
                return 1;
            }
            float seconds = arguments.Count > 1 ? float.Parse(arguments[1], CultureInfo.InvariantCulture) : 10f;

            var hopper = PlayerScene.Create();
            var typedLines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    typedLines.Enqueue(line);
            }) { IsBackground = true }.Start();

            hopper.ChangeLocation(arguments[0]);
            PlayerScene.AddMockUsers(mockUsers, hopper.MultiUserHost, hopper.MultiUserPort);
            var clock = Stopwatch.StartNew();
            Scripts.Processes.LoadLocationFromZipProcess shownWorld = null;
            for (int frame = 1; frame * FrameLoop.DeltaTime <= seconds; frame++)
            {
                FrameLoop.Step();
                if (hopper.LoadProcess != shownWorld && hopper.LoadProcess.IsFinished())
                {
                    shownWorld = hopper.LoadProcess;
                    PlayerScreen.Print();
                }
                while (typedLines.TryDequeue(out var line))
                    PlayerInput.Handle(hopper, line);
                int wait = (int)(frame * FrameLoop.DeltaTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
            FrameLoop.Quit();
            return 0;
        }
    }
}
