/*
 * Checks the main camera's size and motion. In track-target mode, each frame moves the camera 5%
 * of the way toward the target minus a fixed offset. After a run starts at 1920x1080, the camera
 * follows the player with a smaller orthographic size.
 */
using UnityEngine;
using Xunit;

public class GameCameraTests : GameTest
{
    [Fact]
    public void CameraZoomsToTheScreenAndFollowsThePlayerOrTracksItsTarget()
    {
        Boot();
        Camera camera = Camera.main;
        // The scene's camera starts 20 units back and up from the player on both ground axes.
        Vector3 offset = new Vector3(20f, -20f, 20f);
        Assert.Equal(40f, camera.orthographicSize);

        main.mainCamera.cameraMode = MainCamera.Mode.TrackTarget;
        main.mainCamera.target = new Vector3(100f, 0f, 0f);
        Vector3 before = camera.transform.position;
        Engine.Step(0.02f);
        // For example, a goal 100 units away is closed by 5 units in one step.
        Assert.True(Vector3.Distance(Vector3.Lerp(before, main.mainCamera.target - offset, 0.05f), camera.transform.position) < 1e-3f);

        Screen.SetResolution(1920, 1080, true);
        Do("Play");
        Do("wait 2");
        Assert.Equal(24f, camera.orthographicSize);
        Assert.Equal(MainCamera.Mode.FollowPlayer, main.mainCamera.cameraMode);
        Vector3 expected = main.player.transform.position - offset;
        Assert.Equal(expected.x, camera.transform.position.x, 3);
        Assert.Equal(expected.z, camera.transform.position.z, 3);
    }
}
