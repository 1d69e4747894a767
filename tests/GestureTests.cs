using UnityEngine;
using Xunit;

public class GestureTests
{
    [Fact]
    public void RadialGesturePlaysForItsClipAndCanBeCancelled()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"));
        player.inventory.SetItem(0, new ItemClass("bandage", 1, "", new ItemAction()));
        XUiC_Radial radial = player.PlayerUI.xui.RadialWindow;
        radial.Open();
        // Without an avatar, the radial has seven entries and no Gestures item.
        Assert.Equal(7, radial.menuItem.Count);
        Assert.DoesNotContain(radial.menuItem, e => e.SelectionText == "Gestures");

        Host.Wear(player, "Sample");
        radial.Open();
        Assert.Equal(8, radial.menuItem.Count);
        Assert.Equal("Gestures", radial.menuItem[7].SelectionText);
        GameStats.Enabled.Add(EnumGameStats.IsCreativeMenuEnabled);
        radial.Open();
        // With Gestures added at 7, the creative entry moves to index 8.
        Assert.Equal("xuiWPcreative", radial.menuItem[8].SelectionText);
        radial.SelectEntry(2);
        Assert.True(player.PlayerUI.windowManager.IsWindowOpen("map"));

        radial.Open();
        radial.SelectEntry(7);
        Assert.Equal("Dance", radial.menuItem[1].SelectionText);
        radial.SelectEntry(1);
        Host.Frames(1);
        Animator body = Host.BodyAnimator(player);
        // vrm_gesture is 1 while a gesture plays, and the chosen clip's index is kept separately.
        Assert.Equal(new[] { 1f, 0f }, new[] { player.GetCVar("vrm_gesture"), player.GetCVar("vrm_gesture_index") });
        Assert.Equal("EmoteController", body.runtimeAnimatorController.name);
        // During a gesture the held item is hidden and using it has no effect.
        Assert.False(player.inventory.models[0].gameObject.activeSelf);
        player.inventory.Execute(0, false);
        Assert.False(body.GetBool("UseItem"));

        // After 50 frames the timer shows about one second left. 55 more frames end the clip and
        // restore the player controller and item.
        Host.Frames(50);
        Assert.True(player.PlayerUI.windowManager.IsWindowOpen("timer"));
        Assert.Equal(1f, player.PlayerUI.xui.GetChildByType<XUiC_Timer>().timeLeft, 1);
        Host.Frames(55);
        Assert.Equal(0f, player.GetCVar("vrm_gesture"));
        Assert.Same(EModelUMA.PlayerController, body.runtimeAnimatorController);
        Assert.True(player.inventory.models[0].gameObject.activeSelf);
        player.inventory.Execute(0, false);
        Assert.True(body.GetBool("UseItem"));

        radial.Open();
        radial.SelectEntry(7);
        // Tab cancels a running gesture and closes the timer. The timer must not reopen later.
        radial.SelectEntry(12);
        Host.Frames(30);
        Input.heldKeys.Add(KeyCode.Tab);
        Host.Frames(1);
        Input.heldKeys.Clear();
        Host.Frames(1);
        Assert.Equal(0f, player.GetCVar("vrm_gesture"));
        Assert.Same(EModelUMA.PlayerController, body.runtimeAnimatorController);
        Assert.False(player.PlayerUI.windowManager.IsWindowOpen("timer"));
        Host.Frames(100);
        Assert.False(player.PlayerUI.windowManager.IsWindowOpen("timer"));

        radial.Open();
        // A left click on the highlighted Gestures entry opens its submenu.
        radial.selectedIndex = 7;
        Host.Frames(1);
        Assert.Equal("Gestures", radial.menuItem[7].SelectionText);
        Input.heldButtons.Add(0);
        Host.Frames(1);
        Input.heldButtons.Clear();
        Assert.Equal("Dance", radial.menuItem[1].SelectionText);
    }
}
