using UnityEngine;

public partial class VRoidAvatarManager : MonoBehaviour
{
    /// <summary>
    /// Puts the avatar on the body animator: the model instantiated under it, the body animator driving
    /// the model's avatar, and a Reference animator with the default avatar and controller over a copy of
    /// the body's skeleton inside the model, whose hands the IK puts the model's hands on. The joints go
    /// back to the body before an old model is destroyed, since Destroy also removes child objects.
    /// </summary>
    public void SetNewModel(GameObject vrm, Transform vrmTransform_old, Animator animator)
    {
        if (avatarDefault == null)
        {
            avatarDefault = animator.avatar;
            controllerDefault = animator.runtimeAnimatorController;
        }

        VRoidIKAdjust ik = animator.GetComponent<VRoidIKAdjust>();
        if (ik == null)
        {
            ik = animator.gameObject.AddComponent<VRoidIKAdjust>();
            ik.Gunjoint = animator.transform.FindChildContains("Gunjoint");
            ik.Propjoint = animator.transform.FindChildContains("Propjoint");
            gunjointDefault = ik.Gunjoint.parent;
            propjointDefault = ik.Propjoint.parent;
        }
        ik.Gunjoint.parent = gunjointDefault;
        ik.Propjoint.parent = propjointDefault;
        if (vrmTransform_old != null)
        {
            Destroy(vrmTransform_old.gameObject);
        }
        animator.avatar = avatarDefault;

        Transform model = Instantiate(vrm, animator.transform).transform;
        model.name = vrm.name + "_VRoidModel";

        Transform reference = new GameObject("Reference").transform;
        reference.SetParent(model, false);
        Transform hips = animator.GetBoneTransform(HumanBodyBones.Hips);
        Instantiate(hips, reference).name = hips.name;
        animatorReference = reference.gameObject.AddComponent<Animator>();
        animatorReference.avatar = avatarDefault;
        animatorReference.runtimeAnimatorController = controllerDefault;

        // The copied joints go, so that held items are not shown twice.
        Transform gunjointCopy = reference.FindChildContains("Gunjoint");
        Transform propjointCopy = reference.FindChildContains("Propjoint");
        ik.GunjointParent = gunjointCopy.parent;
        ik.PropjointParent = propjointCopy.parent;
        Destroy(gunjointCopy.gameObject);
        Destroy(propjointCopy.gameObject);

        animator.avatar = vrm.GetComponent<Animator>().avatar;
        animatorVRoid = animator;
        ik.animatorVRoid = animatorVRoid;
        ik.animatorReference = animatorReference;
        ik.player = player;

        VRoidTools.SetBoneDefinition(model);
        VRoidTools.ChangeShader(model);
        VRoidTools.FindArmorPieces(this, model);
        UpdateArmorPieces(player);

        headHeight = player.RootTransform.InverseTransformPoint(animator.GetBoneTransform(HumanBodyBones.Head).position).y;
        VRoidTransform = model;
        HideUMA(player);
    }

    /// <summary>
    /// Hides the UMA body's renderer, the first skinned mesh under the player, while the avatar is on.
    /// </summary>
    public void HideUMA(EntityPlayer player)
    {
        if (UMARenderer == null)
        {
            UMARenderer = player.RootTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        }
        UMARenderer.enabled = false;
    }

    public void OnEquipmentChanged()
    {
        UpdateArmorPieces(player);
    }
}
