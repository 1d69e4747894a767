using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class CameraTests
{
    [Fact]
    public void ViewAndCameraAreFittedToTheAvatar()
    {
        // Chestless drops the UpperChest mapping, so the spine tilt is also checked without that
        // bone.
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"), ("Chestless", Host.Bundle("Chestless").Item2.Replace("\"UpperChest\":\"J_Bip_C_UpperChest\",", "")));
        player.inventory.SetItem(0, new ItemClass("gunPistol", 1, "", new ItemActionRanged()));
        Transform arms = player.GetComponent<AvatarLocalPlayerController>().fpsArms.Animator.transform;
        ChangeCamera(player);
        Assert.True(player.bFirstPersonView);
        ChangeCamera(player);

        Host.Wear(player, "Sample");
        VRoidAvatarManager manager = player.GetComponent<VRoidAvatarManager>();
        Transform camera = player.vp_FPCamera.transform;
        Assert.True(manager.VRoidTransform.gameObject.activeSelf);
        // Zero scale hides the first-person arms while the avatar is shown.
        Assert.Equal(Vector3.zero, arms.localScale);
        // Camera height moves by the avatar's head height against 1.52. For example, a 1.33 head
        // gives 1.8 - 0.19 = 1.61.
        Assert.Equal(1.8f - (1.52f - manager.headHeight), camera.localPosition.y, 4);
        Assert.Equal(2f, player.GetCVar(".cameraDistance"), 4);

        // With the origin shifted, the look ray starts at eye height until a third-person offset
        // is set. After that it starts at the camera position plus the origin.
        Origin.position = new Vector3(100f, 0f, 0f);
        Assert.Equal(new Vector3(100f, EntityPlayerLocal.EyeHeight, 0f), player.GetLookRay().origin);
        player.vp_FPCamera.Offset3rdPerson = new Vector3(0f, 1.8f, -0.1f);
        Host.Frames(1);
        Assert.Equal(camera.position + Origin.position, player.GetLookRay().origin);
        Origin.position = Vector3.zero;

        ChangeCamera(player);
        Assert.False(player.bFirstPersonView);
        Assert.Equal(1f, player.GetCVar("vrm_fpv"));
        // In this view the head is shrunk to 0.0001 rather than zero, and the avatar's renderers
        // cast no shadows.
        Assert.Equal(0.0001f, Host.BodyAnimator(player).GetBoneTransform(HumanBodyBones.Head).localScale.x, 6);
        Assert.All(manager.VRoidTransform.GetComponentsInChildren<Renderer>(), r => Assert.Equal(ShadowCastingMode.Off, r.shadowCastingMode));
        Assert.True(manager.switchedFirstPerson);
        player.inventory.setHeldItemByIndex(0);
        Assert.False(manager.switchedFirstPerson);
        // A camera change while primary is held leaves vrm_fpv set.
        player.playerInput.Primary.IsPressed = true;
        ChangeCamera(player);
        Assert.Equal(1f, player.GetCVar("vrm_fpv"));
        player.playerInput.Primary.IsPressed = false;
        ChangeCamera(player);
        Assert.Equal(0f, player.GetCVar("vrm_fpv"));
        Assert.Equal(1f, Host.BodyAnimator(player).GetBoneTransform(HumanBodyBones.Head).localScale.x);

        Transform spine = Host.BodyAnimator(player).GetBoneTransform(HumanBodyBones.Spine);
        player.inventory.SetItem(1, new ItemClass("meleeToolFlashlight02", 1));
        player.vp_FPCamera.Angle = new Vector2(30f, 0f);
        Host.Frames(1);
        Quaternion before = spine.localRotation;
        Host.Frames(1);
        // Looking up 30 degrees with a flashlight adds 10 degrees of spine pitch over one frame.
        // This must hold with or without UpperChest.
        Assert.Equal(10f, (Quaternion.Inverse(before) * spine.localRotation).eulerAngles.x, 3);
        player.SetCVar("vrmf_Sample", 0);
        Host.Wear(player, "Chestless");
        spine = Host.BodyAnimator(player).GetBoneTransform(HumanBodyBones.Spine);
        before = spine.localRotation;
        Host.Frames(1);
        Assert.Equal(10f, (Quaternion.Inverse(before) * spine.localRotation).eulerAngles.x, 3);

        // Detaching from a mount must clear the layer 2 reload state and leave first-person view
        // off.
        Host.BodyAnimator(player).Play("Reload", 2);
        player.AttachedToEntity = GameManager.Instance.World.SpawnPlayer<EntityPlayer>("Horse");
        player.SwitchFirstPersonView(true);
        player.Detach();
        Assert.Equal(0, Host.BodyAnimator(player).GetCurrentAnimatorStateInfo(2).shortNameHash);
        Assert.False(player.bFirstPersonView);

        // A dynamic melee item hides the first-person arms. True FPV then hides the avatar and
        // restores full arm scale.
        player.inventory.SetItem(2, new ItemClass("meleeClub", 0, "", new ItemActionDynamicMelee()));
        Host.Frames(1);
        Assert.Equal(BodyAnimator.EnumState.HideArms, player.GetComponent<AvatarLocalPlayerController>().fpsArms.State);
        player.SetTrueFPV(true);
        Host.Frames(1);
        Assert.False(manager.VRoidTransform.gameObject.activeSelf);
        Assert.Equal(Vector3.one, arms.localScale);
    }

    /// <summary>
    /// Sets the release for one frame, then clears it, so it counts as a single switch.
    /// </summary>
    private static void ChangeCamera(EntityPlayerLocal player)
    {
        player.playerInput.CameraChange.WasReleased = true;
        Host.Frames(1);
        player.playerInput.CameraChange.WasReleased = false;
        Host.Frames(1);
    }
}
