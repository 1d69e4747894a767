/*
 * Drives avatar emotes. A radial menu lets the local player pick a gesture, which sets the
 * vrm_gesture and vrm_gesture_index cvars and starts a coroutine that shows a timer and clears the
 * flag when the clip ends. StartGestures swaps the avatar animator to an emote controller while
 * the flag is set and the original controller is still active. StopGestures restores the
 * controller and shows the held item again. HandleMenuCommand maps the main radial's slots to UI
 * windows, and slot 7 opens the gesture menu.
 */
using System.Collections;
using UnityEngine;

public class VRoidGestures : MonoBehaviour
{
    public static void StartGestures(Animator VRoidAnimator, RuntimeAnimatorController originalController, EntityPlayer player)
    {
        // Comparing against the original controller keeps the emote controller from being loaded
        // again on every call once a gesture is already playing.
        if (player.GetCVar("vrm_gesture") == 1 && VRoidAnimator.runtimeAnimatorController == originalController)
        {
            player.ShowHoldingItem(false);
            RuntimeAnimatorController emoteController = DataLoader.LoadAsset<RuntimeAnimatorController>("#@modfolder(Alter_VRoidPlugin):Resources/Emotes.unity3d?EmoteController"); 
            // Root motion is on only for the emote; StopGestures turns it off and resets the
            // animator transform's local position and rotation.
            VRoidAnimator.applyRootMotion = true;
            VRoidAnimator.runtimeAnimatorController = emoteController;
            VRoidAnimator.SetBool("isMale", player.IsMale);
            VRoidAnimator.SetInteger("index", (int)player.GetCVar("vrm_gesture_index"));

            // Update(0) evaluates the new controller and parameters at once without advancing
            // time.
            VRoidAnimator.Update(0);
        }
    }
    public static void StopGestures(Animator VRoidAnimator, RuntimeAnimatorController originalController, EntityPlayer player)
    {
        VRoidAnimator.runtimeAnimatorController = originalController;
        VRoidAnimator.applyRootMotion = false;
        VRoidAnimator.transform.Reset();
        player.ShowHoldingItem(true);
    }
    public static void HandleMenuCommand(XUiC_Radial _sender, int _commandIndex, XUiC_Radial.RadialContextAbs _context)
    {
        EntityPlayerLocal localplayer = _sender.xui.playerUI.entityPlayer;
        switch (_commandIndex)
        {
            case 0:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "crafting");
                break;
            case 1:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "character");
                break;
            case 2:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "map");
                break;
            case 3:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "skills");
                break;
            case 4:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "quests");
                break;
            case 5:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "journal");
                break;
            case 6:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "players");
                break;
            case 7:
                ShowGestureMenu(localplayer);
                break;
            case 8:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "creative");
                break;
            // Any index not listed falls back to the crafting window, the same as slot 0.
            default:
                XUiC_WindowSelector.OpenSelectorAndWindow(localplayer, "crafting");
                break;
        }
    }
    public static void ShowGestureMenu(EntityPlayerLocal player)
    {

        player.PlayerUI.xui.RadialWindow.Open();
        player.PlayerUI.xui.RadialWindow.ResetRadialEntries();
        // Entry 0 is Cancel, which handleGestureCommand ignores. Every other entry index is
        // shifted down by one to form the gesture index, so Dance becomes 0 and Backflip becomes
        // 12.
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(0, "ui_game_symbol_x", "UIAtlas", "", "Cancel", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(1, "dance", "UIAtlas", "", "Dance", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(2, "angry", "UIAtlas", "", "Angry", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(3, "cry", "UIAtlas", "", "Cry", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(4, "frustration", "UIAtlas", "", "Frustration", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(5, "happy", "UIAtlas", "", "Happy", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(6, "laugh", "UIAtlas", "", "Laugh", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(7, "greet", "UIAtlas", "", "Greet", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(8, "no", "UIAtlas", "", "No", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(9, "yes", "UIAtlas", "", "Yes", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(10, "point", "UIAtlas", "", "Point", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(11, "victory", "UIAtlas", "", "Victory", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(12, "wave", "UIAtlas", "", "Wave", false);
        player.PlayerUI.xui.RadialWindow.CreateRadialEntry(13, "backflip", "UIAtlas", "", "Backflip", false);

        player.PlayerUI.xui.RadialWindow.SetCommonData(GUI_2.UIUtils.ButtonIcon.X, handleGestureCommand, null, -1, false, null);

    }

    private static void handleGestureCommand(XUiC_Radial _sender, int _commandIndex, XUiC_Radial.RadialContextAbs _context)
    {
        if (_commandIndex > 0)
        {
            EntityPlayerLocal localPlayer = _sender.xui.playerUI.entityPlayer;
            // A new gesture is accepted only while none is running; StartGesture clears the flag
            // when the clip's time is up.
            if (localPlayer.GetCVar("vrm_gesture") == 0)
            {
                int index = _commandIndex - 1;

                localPlayer.SetCVar("vrm_gesture", 1);
                localPlayer.SetCVar("vrm_gesture_index", index);

                VRoidAvatarManager manager = Harmony.VRoidPlugin.LocalVRoidManager;

                // The coroutine runs on the player object and its handle is kept in
                // manager.EmoteCoroutine.
                manager.EmoteCoroutine = localPlayer.StartCoroutine(StartGesture(_sender.xui.playerUI, manager));
            }
        }
    }
    /// <summary>
    /// Waits 0.5 s before reading the length of the avatar animator's current state, then subtracts
    /// that same 0.5 s for the timer and for the second wait. A 3 s clip therefore shows a 2.5 s
    /// timer, and the flag clears 3 s after the start.
    /// </summary>
    public static IEnumerator StartGesture(LocalPlayerUI playerUI, VRoidAvatarManager manager)
    {
        yield return new WaitForSeconds(0.5f);

        float duration = manager.animatorVRoid.GetCurrentAnimatorStateInfo(0).length;

        playerUI.windowManager.Open("timer", true, false, true);
        XUiC_Timer timer = playerUI.xui.GetChildByType<XUiC_Timer>();

        timer.SetTimer(duration - 0.5f, new TimerEventData(), -1f, "");

        yield return new WaitForSeconds(duration - 0.5f);

        playerUI.entityPlayer.SetCVar("vrm_gesture", 0);
    }
}
