using System.IO;
using Xunit;

public class DownloadTests
{
    [Fact]
    public void AvatarMissingLocallyIsDownloadedFromItsUrl()
    {
        Host.Start();
        string file = Path.Combine(Path.GetTempPath(), "Remote.unity3d");
        File.WriteAllText(file, Host.Bundle("Remote").Item2);
        EntityPlayer remote = GameManager.Instance.World.SpawnPlayer<EntityPlayer>("Remote");
        string gone = Path.Combine(Path.GetTempPath(), "Gone.unity3d");
        File.Delete(gone);
        EntityPlayer failed = GameManager.Instance.World.SpawnPlayer<EntityPlayer>("Failed");
        // The cvar name carries the file URL base64-encoded twice.
        remote.SetCVar("vrmurl_" + Host.Base64(Host.Base64("file://" + file)), 1);
        failed.SetCVar("vrmurl_" + Host.Base64(Host.Base64("file://" + gone)), 1);
        // Gone is worn before its file exists, so its load fails and the UMA body stays visible.
        Host.Wear(failed, "Gone");
        Host.Wear(remote, "Remote");
        Host.FramesUntil(() => Host.BodyAnimator(remote).transform.Find("Remote_VRoidModel") != null);

        Assert.NotNull(Host.BodyAnimator(remote).transform.Find("Remote_VRoidModel"));
        Assert.False(((EModelUMA)remote.emodel).umaRenderer.enabled);
        Assert.Null(Host.BodyAnimator(failed).transform.FindChildContains("_VRoidModel"));
        Assert.True(((EModelUMA)failed.emodel).umaRenderer.enabled);

        // Once the file exists, the failed avatar loads on a later frame, so a failed download is
        // tried again.
        File.WriteAllText(gone, Host.Bundle("Gone").Item2);
        Host.FramesUntil(() => Host.BodyAnimator(failed).transform.Find("Gone_VRoidModel") != null);
        Assert.NotNull(Host.BodyAnimator(failed).transform.Find("Gone_VRoidModel"));
    }
}
