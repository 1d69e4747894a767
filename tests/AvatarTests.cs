using UnityEngine;
using Xunit;

public class AvatarTests
{
    private const string HeadPath = "Root/J_Bip_C_Hips/J_Bip_C_Spine/J_Bip_C_Chest/J_Bip_C_UpperChest/J_Bip_C_Neck/J_Bip_C_Head";

    [Fact]
    public void AvatarTakesThePlaceOfTheUmaBodyUntilReset()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"), Host.Bundle("Other"));
        player.inventory.SetItem(0, new ItemClass("gunPistol", 1));
        Animator body = Host.BodyAnimator(player);
        Avatar umaAvatar = body.avatar;
        SkinnedMeshRenderer uma = ((EModelUMA)player.emodel).umaRenderer;
        Host.Wear(player, "Sample");

        Transform model = body.transform.Find("Sample_VRoidModel");
        Assert.False(uma.enabled);
        ((EModelUMA)player.emodel).BuildUMA();
        Assert.False(uma.enabled);
        Assert.Same(model.Find(HeadPath), body.GetBoneTransform(HumanBodyBones.Head));
        Assert.Equal(1.33f, player.GetComponent<VRoidAvatarManager>().headHeight, 3);
        Assert.Equal("Toon/Standard", model.Find("Body").GetComponent<Renderer>().materials[0].shader.name);
        Assert.True(model.Find("HairMesh").GetComponent<Renderer>().materials[0].IsKeywordEnabled("N_F_CO_ON"));
        Assert.False(model.Find("Body").GetComponent<Renderer>().materials[0].IsKeywordEnabled("N_F_CO_ON"));

        // The Reference animator keeps the UMA avatar and copies the body's parameters on the next
        // frame. The held item follows its right hand instead of the body's.
        Animator reference = model.Find("Reference").GetComponent<Animator>();
        body.SetFloat("Forward", 0.7f);
        Host.Frames(1);
        Assert.Equal(0.7f, reference.GetFloat("Forward"));
        Assert.Same(umaAvatar, reference.avatar);
        Assert.Equal(0f, Vector3.Distance(reference.GetBoneTransform(HumanBodyBones.LeftHand).position, body.GetBoneTransform(HumanBodyBones.LeftHand).position), 4);
        Assert.Same(reference.GetBoneTransform(HumanBodyBones.RightHand), player.inventory.models[0].parent.parent);

        // The current avatar's flag is cleared before another is worn, so the old model is
        // replaced.
        player.SetCVar("vrmf_Sample", 0);
        Host.Wear(player, "Other");
        Assert.Null(body.transform.Find("Sample_VRoidModel"));
        Assert.NotNull(body.transform.Find("Other_VRoidModel"));
        // With the Other avatar, the held item sits back under Gunjoint.
        Assert.Equal("Gunjoint", player.inventory.models[0].parent.name);

        EntityPlayer remote = GameManager.Instance.World.SpawnPlayer<EntityPlayer>("Remote");
        Host.Wear(remote, "Other");
        Assert.NotNull(Host.BodyAnimator(remote).transform.Find("Other_VRoidModel"));

        // An index of zero removes the avatar. Two frames let the reset restore the UMA renderer,
        // the avatar and the hand parent.
        player.SetCVar("vrm_index", 0);
        Host.Frames(2);
        Assert.Null(body.transform.FindChildContains("_VRoidModel"));
        Assert.True(uma.enabled);
        Assert.Same(umaAvatar, body.avatar);
        Assert.Same(body.GetBoneTransform(HumanBodyBones.RightHand), player.inventory.models[0].parent.parent);

        player.SetCVar("vrmf_Other", 0);
        // Wearing a bundle that does not exist resets vrm_index to zero and leaves no model
        // behind.
        Host.Wear(player, "Missing");
        Assert.Equal(0f, player.GetCVar("vrm_index"));
        Assert.Null(body.transform.FindChildContains("_VRoidModel"));
    }
}
