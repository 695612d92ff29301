// The start: the engine's part as host. It builds the scene, runs the frame loop on the stand-in
// engine and feeds the player's input from typed commands, one a line.
using System;
using System.Reflection;
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float Frame = 0.02f;

    /// <summary>
    /// What the engine's project settings would hold: portrait screen, fixed step, gravity.
    /// </summary>
    public static Scene Start()
    {
        Engine.Reset();
        Screen.SetResolution(1080, 1920, true);
        Time.fixedDeltaTime = Frame;
        Physics.gravity = new Vector3(0f, -50f, 0f);
        Log.enabled = true;
        return SceneBuilder.Build();
    }

    public static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "--prefs")
        {
            PlayerPrefs.path = args[1];
        }
        Scene scene = Start();
        Engine.Run(0.5f, Frame);
        Console.WriteLine(Status(scene));
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Execute(scene, line.Trim()));
            // Network answers (the coupon server) come in real time: a short pause between typed
            // lines lets them in, as a player's pace would.
            System.Threading.Thread.Sleep(200);
        }
        if (!Engine.quitRequested)
        {
            Application.Quit();
        }
        return 0;
    }

    /// <summary>
    /// Runs one typed command and the frames it takes, then answers with the status line.
    /// </summary>
    public static string Execute(Scene scene, string line)
    {
        string[] words = line.Split(new char[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "":
                break;
            case "press":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                break;
            case "tap":
                string[] xy = rest.Split(' ');
                Engine.Tap(float.Parse(xy[0]), float.Parse(xy[1]));
                break;
            case "type":
                scene.main.couponsPageInputField.text = rest;
                break;
            case "click":
                Button button = scene.FindButton(rest);
                if (button == null || !button.interactable || !button.isActiveAndEnabled)
                {
                    return "no button " + rest + " to click";
                }
                button.Click();
                break;
            case "wait":
                Engine.Run(float.Parse(rest), Frame);
                return Status(scene);
            default:
                scene.main.UiTrigger(words[0]);
                break;
        }
        Engine.Step(Frame);
        return Status(scene);
    }

    public static string Status(Scene scene)
    {
        Main main = scene.main;
        object machine = typeof(Main).GetField("machine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        object state = machine.GetType().GetProperty("currentState").GetValue(machine);
        string page = "none";
        foreach (Transform child in main.pageSwitcher.GetComponentsInChildren<Transform>())
        {
            if (child.parent == main.pageSwitcher.transform)
            {
                page = child.name;
            }
        }
        Player player = main.player;
        return "[status] state=" + (state == null ? "none" : state.GetType().Name) + " page=" + page
            + " score=" + player.score + " meters=" + Mathf.RoundToInt(player.meters) + " credits=" + main.credits
            + " highscore=" + main.highscore + " premium=" + main.settings.Get<bool>("love", false)
            + " position=" + player.transform.position + " direction=" + player.direction + " onGround=" + player.onGround;
    }
}
