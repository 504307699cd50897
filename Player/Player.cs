using System;
using System.Collections.Concurrent;
using System.Threading;
using Content.Scritps;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: does Unity's part. It makes the main scene's root objects, adds Main last, and runs
/// the player loop, with standard input's lines going to the console screen, one between two frames, until
/// input ends.
/// </summary>
public static class Player
{
    public static void Main()
    {
        CreateMainScene();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Host.Run(() =>
        {
            if (lines.TryTake(out var line))
            {
                var output = ConsoleScreen.Execute(line);
                if (output.Length > 0)
                {
                    Console.Out.WriteLine(output.TrimEnd('\n'));
                }
            }
            return !lines.IsCompleted;
        });
        if (!Host.quitRequested)
        {
            Host.Quit();
        }
    }

    /// <summary>
    /// The main scene's root objects that the scripts look up, then Main.
    /// </summary>
    public static void CreateMainScene()
    {
        Host.Attach();
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraInterController), typeof(AudioListener),
            typeof(UnityVMDReader.UnityVMDCameraPlayer), typeof(RuntimeGizmos.TransformGizmo));
        camera.tag = "MainCamera";
        camera.transform.SetPositionAndRotation(new Vector3(0f, 1.3f, 2.5f), Quaternion.Euler(0f, 180f, 0f));
        new GameObject("AvatarRoot");
        new GameObject("SceneRoot");
        new GameObject("PoolRoot");
        var stage = new GameObject("StageRoot").AddComponent<StageRootPart>();
        stage.roots = new Transform[4];
        for (var i = 0; i < stage.roots.Length; i++)
        {
            stage.roots[i] = new GameObject("Slot" + i).transform;
            stage.roots[i].SetParent(stage.transform, false);
            stage.roots[i].localPosition = new Vector3((i - 1.5f) * 1.2f, 0f, 0f);
        }
        new GameObject("Music", typeof(AudioSource));
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Main", typeof(global::Main));
    }
}
