using SixChambersDeep.Rendering;

namespace SixChambersDeep.Tests;

public class ViewportScalerTests
{
    [Fact]
    public void TheWindowGetsTheLargestWholeScaleCentred()
    {
        Assert.Equal(new Rectangle(0, 0, 1280, 720), ViewportScaler.ComputeDestination(1280, 720));
        // 1000x700 fits three times (960x540), with the rest split on both sides as letterbox.
        Assert.Equal(new Rectangle(20, 80, 960, 540), ViewportScaler.ComputeDestination(1000, 700));
    }

    [Fact]
    public void AWindowSmallerThanTheScreenStillDrawsItOnceOver()
    {
        Assert.Equal(new Rectangle(-110, -40, 320, 180), ViewportScaler.ComputeDestination(100, 100));
    }
}
