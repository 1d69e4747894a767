using UnityEngine;
using Xunit;

public class AttachTests
{
    private const string Spine1 = "Hips/LowerBack/Spine/Spine1";

    [Fact]
    public void BodyBonePrefabLandsOnTheAvatarBone()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"));
        Host.Wear(player, "Sample");
        Animator body = Host.BodyAnimator(player);
        MinEventActionAttachPrefabToEntity action = new MinEventActionAttachPrefabToEntity { prefab = "Lamp", parent_transform_path = Spine1 + "/Neck/Head", local_rotation = new Vector3(10f, 0f, 0f) };

        action.Execute(new MinEventParams { Self = player });
        // The Head path must resolve to the avatar's Head bone.
        Assert.Same(body.GetBoneTransform(HumanBodyBones.Head), body.transform.FindChildContains("Lamp").parent);
        Assert.Equal(10f, body.transform.FindChildContains("Lamp").localEulerAngles.x, 3);
        // The action's path and rotation must not be rewritten by Execute.
        Assert.Equal(Spine1 + "/Neck/Head", action.parent_transform_path);

        action.prefab = "Pack";
        action.parent_transform_path = Spine1;
        action.Execute(new MinEventParams { Self = player });
        // The Spine1 path must land on the UpperChest bone, with z at 270 degrees.
        Assert.Same(body.GetBoneTransform(HumanBodyBones.UpperChest), body.transform.FindChildContains("Pack").parent);
        Assert.Equal(270f, body.transform.FindChildContains("Pack").localEulerAngles.z, 3);
        Assert.Equal(new Vector3(10f, 0f, 0f), action.local_rotation);

        action.prefab = "Shield";
        action.parent_transform_path = Spine1 + "/LeftShoulder/LeftArm/LeftForeArm/LeftHand";
        action.Execute(new MinEventParams { Self = player });
        // For a hand path, the expected parent is the transform found at that path under the model
        // transform, not a looked-up avatar bone.
        Assert.Same(player.emodel.modelTransform.Find(action.parent_transform_path), body.transform.FindChildContains("Shield").parent);
    }
}
