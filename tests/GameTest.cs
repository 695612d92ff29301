using UnityEngine;

/// <summary>
/// The game's scene as the start builds it; Boot runs it to the title page.
/// </summary>
public abstract class GameTest : EngineTest
{
    protected Scene scene;
    protected Main main;

    protected void Boot()
    {
        scene = Program.Start();
        main = scene.main;
        Engine.Run(0.5f);
    }

    /// <summary>
    /// One typed command of the start, with the frame it takes; returns the status line.
    /// </summary>
    protected string Do(string line)
    {
        return Program.Execute(scene, line);
    }
}
