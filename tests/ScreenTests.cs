/*
 * Drives the example scene through scripted frames and checks what the screen shows: the speed
 * label's text and color, the sensitivity field, slider and saved preference, and the image
 * fader's alpha over time.
 */
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ScreenTests : SceneTest
{
    /// <summary>
    /// Fails unless exactly one label was drawn, then returns it.
    /// </summary>
    private (string text, Color color) Hud => Assert.Single(GUI.Labels);

    [Theory, InlineData(false), InlineData(true)]
    public void TheSpeedometerShowsSpeedAndState(bool legacy)
    {
        Load(legacy);
        // Green with [AIR] while falling, then white once landed.
        Assert.Equal(("Speed: 0.0 m/s (0 u/s) [AIR]", Color.green), Hud);
        Land();
        Assert.Equal(("Speed: 0.0 m/s (0 u/s)", Color.white), Hud);

        Face(270f);
        // After turning to yaw 270, ninety frames of W reach 6.5 m/s, shown as 250 u/s.
        Run("90 w");
        Assert.Equal(("Speed: 6.5 m/s (250 u/s)", Color.white), Hud);
        // Both readouts keep the same ratio, so 13.7 m/s shows as 527 u/s.
        Run("60 w shift", "1 w shift ctrl", "12 w shift ctrl");
        Assert.Equal(("Speed: 13.7 m/s (527 u/s) [SLIDE]", Color.yellow), Hud);
    }

    [Fact]
    public void TypedSensitivityIsClampedSavedAndTurnsTheLegacyView()
    {
        Load(legacy: true);
        Land();
        // Ten frames of 10 units at the default 0.1 turn 10 degrees.
        Run("10 look=10,0");
        Assert.Equal(10f, Scene.Yaw, 3);

        Run("1 sens=0.5");
        Assert.Equal("0.500", Scene.Field.text);
        Assert.Equal(0.5f, Scene.Slider.value);
        Assert.Contains("MouseSensitivity=0.5", File.ReadAllText("PlayerPrefs.txt"));
        Run("10 look=10,0");
        // At 0.5 the same input adds 50 degrees: 10 + 50 = 60.
        Assert.Equal(60f, Scene.Yaw, 3);

        // Values above 1 are clamped to 1.000.
        Run("1 sens=2");
        Assert.Equal("1.000", Scene.Field.text);
        Assert.Equal(1f, Scene.Slider.value);
        // A comma decimal is accepted, and "abc" is ignored, so 0.3 adds 30 for 90.
        Run("1 sens=0,3");
        Assert.Equal("0.300", Scene.Field.text);
        Run("1 sens=abc", "10 look=10,0");
        Assert.Equal("0.300", Scene.Field.text);
        Assert.Equal(0.3f, Scene.Slider.value);
        Assert.Equal(90f, Scene.Yaw, 3);

        Run("1 slider=0.25");
        Assert.Equal("0.250", Scene.Field.text);
        Assert.Contains("MouseSensitivity=0.25", File.ReadAllText("PlayerPrefs.txt"));
    }

    [Fact]
    public void ASavedSensitivityIsReadAtTheNextStartByBothRigs()
    {
        Load(legacy: true);
        Run("1 sens=0.5");

        foreach (bool legacy in new[] { true, false })
        {
            // The prefs file is only deleted when the test is created, so each reload reads 0.5,
            // and 10 × 10 × 0.5 = 50.
            Load(legacy);
            Assert.Equal("0.500", Scene.Field.text);
            Run("10 look=10,0");
            Assert.Equal(50f, Scene.Yaw, 3);
        }
    }

    [Fact]
    public void ColorChangerFadesTheImageToClearAndBackOnceOrLooped()
    {
        Load(beforeStart: s => s.FaderImage.color = Color.red);
        var image = Scene.FaderImage;

        GameScene.Set(Scene.Fader, "isStarted", true);
        Run("150");
        // Red fades to half alpha by 150 frames and to clear by 300.
        Assert.InRange(image.color.a, 0.45f, 0.55f);
        Run("150");
        Assert.InRange(image.color.a, 0f, 0.01f);
        Run("320");
        Assert.Equal(Color.red, image.color);
        Run("300");
        Assert.Equal(Color.red, image.color);

        // Looped, it goes on fading; a toggle while it runs does not restart it.
        GameScene.Set(Scene.Fader, "isLooped", true);
        GameScene.Set(Scene.Fader, "isStarted", true);
        Run("150");
        GameScene.Set(Scene.Fader, "isStarted", true);
        Run("150");
        Assert.InRange(image.color.a, 0f, 0.01f);
        Run("450");
        Assert.InRange(image.color.a, 0.45f, 0.55f);

        // With no fade time the loop still hands each frame back.
        GameScene.Set(Scene.Fader, "TimeForChange", 0f);
        // Wait returns false after 5 seconds if the two frames never finish.
        Assert.True(Task.Run(() => Run("2")).Wait(5000));
    }
}
