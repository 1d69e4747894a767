using UnityEngine;
using Xunit;

public class LightTests
{
    [Fact]
    public void SunAndMoonStayAtLeastHalf()
    {
        Host.Start();
        SkyManager sky = new GameObject("Sky").AddComponent<SkyManager>();
        // At midnight both lights are held at 0.5. At noon only the sun rises, to 1.
        sky.dayTime = 0f;
        Host.Frames(1);
        Assert.Equal(new[] { 0.5f, 0.5f }, new[] { sky.sunLight.intensity, sky.moonLight.intensity });

        sky.dayTime = 12f;
        Host.Frames(1);
        Assert.Equal(new[] { 1f, 0.5f }, new[] { sky.sunLight.intensity, sky.moonLight.intensity });
    }
}
