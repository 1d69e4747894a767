using System.Linq;
using UnityEngine;
using VRM;
using Xunit;

public class PickerTests
{
    private const string Url64 = "aHR0cDovL2hvc3QvVXJsZWQudW5pdHkzZA==";

    [Fact]
    public void EntryPutsTheAvatarInThePreviewAndButtonsFollowIt()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"), Host.Bundle("Urled", ",\"url.txt\":\"" + Url64 + "\""));
        // Leftover flag, URL and fpv cvars must be cleared when a new entry is picked.
        player.SetCVar("vrmf_Old", 1);
        player.SetCVar("vrmurl_T2xk", 1);
        player.SetCVar("vrm_fpv", 1);
        XUiC_CharacterFrameWindow window = Host.OpenCharacterWindow(player);
        // Until an avatar loads, the preview shows the default model.
        Assert.Equal("Model(Clone)", window.renderTextureSystem.TargetGO.name);
        Host.Frames(1);

        XUiC_VRoidEntry[] entries = window.GetChildrenByType<XUiC_VRoidEntry>();
        Assert.Equal(8, entries.Length);
        // There are eight slots but only two bundles, so exactly two buttons are enabled.
        Assert.Equal(new[] { false, false, false, false, false, false, true, true }, entries.Select(e => e.GetChildById("btn").ViewComponent.Enabled).OrderBy(b => b));
        XUiC_VRoidEntry urled = entries.Single(e => e.file == "Urled");
        Assert.Equal("Urled.png", ((XUiV_Texture)urled.GetChildById("itemIcon").ViewComponent).Material.mainTexture.name);

        urled.GetChildById("btn").Press();
        // Picking sets vrm_index to 1, clears the old flag, URL and fpv, and sets the flag for
        // Urled. It also sets a URL cvar whose name holds url.txt encoded once more.
        Assert.Equal(new[] { 1f, 0f, 0f, 0f, 1f, 1f }, new[] { "vrm_index", "vrm_fpv", "vrmf_Old", "vrmurl_T2xk", "vrmf_Urled", "vrmurl_" + Host.Base64(Url64) }.Select(player.GetCVar));
        Host.Frames(2);

        XUiC_VRoidPreview preview = window.GetChildByType<XUiC_VRoidPreview>();
        GameObject shown = window.renderTextureSystem.TargetGO;
        Assert.Equal("Urled_VRoidModel", shown.name);
        Assert.Same(preview.vRoidModel.gameObject, shown);
        Assert.Equal(new Vector3(-0.005f, -2.575f, 10f), shown.transform.localPosition);
        Assert.Equal("idleController", shown.GetComponent<Animator>().runtimeAnimatorController.name);
        Assert.NotEmpty(shown.GetComponentsInChildren<VRMSpringBone>());
        Assert.All(shown.GetComponentsInChildren<Renderer>(), r => Assert.True(r.materials[0].IsKeywordEnabled("_ALPHATEST_ON")));

        float yaw = shown.transform.localEulerAngles.y;
        // Holding left for ten frames turns the preview 18 degrees in all. It turns no further
        // after release.
        preview.GetChildById("btnLeft").Hold(XUiController.EHoldType.Holding);
        Host.Frames(10);
        preview.GetChildById("btnLeft").Hold(XUiController.EHoldType.HoldEnd);
        Host.Frames(10);
        Assert.Equal(yaw + 18f, shown.transform.localEulerAngles.y, 2);

        preview.GetChildById("btnFPV").Press();
        Assert.Equal(1f, player.GetCVar("vrm_truefpv"));
        // Reset clears the index, true FPV and this avatar's cvars, and closes the character
        // window.
        preview.GetChildById("btnReset").Press();
        Assert.Equal(new[] { 0f, 0f, 0f, 0f }, new[] { "vrm_index", "vrm_truefpv", "vrmf_Urled", "vrmurl_" + Host.Base64(Url64) }.Select(player.GetCVar));
        Assert.False(player.PlayerUI.windowManager.IsWindowOpen("character"));
        preview.GetChildById("btnFPV").Press();
        Assert.Equal(0f, player.GetCVar("vrm_truefpv"));

        Host.Wear(player, "Sample");
        // Reopening the window shows no target until a frame has passed.
        Assert.Null(Host.OpenCharacterWindow(player).renderTextureSystem.TargetGO);
        Host.Frames(1);
        Assert.Equal("Sample_VRoidModel", window.renderTextureSystem.TargetGO.name);
    }
}
