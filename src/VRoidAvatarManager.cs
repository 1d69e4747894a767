/*
 * Per-player component that replaces the UMA body with a VRoid model and keeps the two in step.
 * Refresh installs the model that VRoidTools.GetModelName expects. ResetUMA undoes it in this
 * order: restore the joints, rebuild UMA, destroy the VRoid child, then restore the default
 * avatar. Update picks the first-person arms or the VRoid body for the local player, and Update
 * and LateUpdate stop or start gestures from the vrm_gesture cvar.
 */
using UnityEngine;

public partial class VRoidAvatarManager : MonoBehaviour
{
    public Coroutine EmoteCoroutine;
    public Coroutine DownloadCoroutine;
    public EntityPlayerLocal playerLocal;
    public EntityPlayer player;
    public BodyAnimator fpsArms;
    public BodyAnimator characterBody;
    public Animator animatorVRoid;
    public Animator animatorReference;
    public Avatar avatarDefault;
    public RuntimeAnimatorController controllerDefault;
    public Transform VRoidTransform;
    public Transform gunjointDefault;
    public Transform propjointDefault;
    public SkinnedMeshRenderer UMARenderer;
    public bool isDownloading;
    public bool switchedFirstPerson;
    /// <summary>
    /// Optional transforms on the VRoid model that UpdateArmorPieces toggles; HairMesh is the only
    /// one null-checked here.
    /// </summary>
    public Transform HairMesh;
    public Transform ScrapHelmet;
    public Transform ScrapGloves;
    public Transform ScrapChest;
    public Transform ScrapLegs;
    public Transform ScrapBoots;
    public Transform PaddedHelmet;
    public Transform PaddedGloves;
    public Transform PaddedChest;
    public Transform PaddedLegs;
    public Transform PaddedBoots;
    public Transform IronHelmet;
    public Transform IronGloves;
    public Transform IronChest;
    public Transform IronLegs;
    public Transform IronBoots;

    public float aimLerp = 0;
    public float closeLerp = 0;
    public float crouchLerp = 0;
    public float headHeight = 1.52f;

    public void LateUpdate()
    {
        if (animatorVRoid != null && animatorReference != null)
        {
            // Gestures start only while the controller is still the default one, so the controller
            // itself shows whether they are already running; Update stops them once the cvar is 0
            // again.
            if (player.GetCVar("vrm_gesture") == 1)
            {
                if (animatorVRoid.runtimeAnimatorController == controllerDefault)
                {
                    VRoidGestures.StartGestures(animatorVRoid, controllerDefault, player);
                }
            }
        }
    }

    public void Update()
    {
        if (animatorVRoid == null || animatorReference == null)
        {
            return;
        }

        if (player.GetCVar("vrm_gesture") == 0 && animatorVRoid.runtimeAnimatorController != controllerDefault)
        {
            VRoidGestures.StopGestures(animatorVRoid, controllerDefault, player);
        }
        if (playerLocal == null || fpsArms == null)
        {
            return;
        }

        if (playerLocal.AttachedToEntity)
        {
            VRoidTransform.SetActive(true);
        }
        else if (!(playerLocal.HasVRoid() && !playerLocal.bFirstPersonView) || playerLocal.TrueFPV())
        {
            // Reached when there is no VRoid, bFirstPersonView is true or TrueFPV is on; the arms
            // are shown at full scale only in the last two cases, and the VRoid body is always
            // hidden.
            if (playerLocal.bFirstPersonView || playerLocal.TrueFPV())
            {
                fpsArms.State = BodyAnimator.EnumState.Show;
                fpsArms.Animator.gameObject.transform.localScale = Vector3.one;
            }
            VRoidTransform.SetActive(false);
        }
        else
        {
            // Here the player has a VRoid, bFirstPersonView is false and TrueFPV is off: camera
            // distance is forced to 0 and the VRoid body is shown.
            playerLocal.movementInput.cameraDistance = 0f;
            VRoidTransform.SetActive(true);

            // Dynamic melee items hide only the arm meshes; otherwise the arms stay in the Show
            // state but are scaled to zero so they are not seen.
            if (playerLocal.inventory.holdingItem.Actions.Length != 0 && playerLocal.inventory.holdingItem.Actions[0] is ItemActionDynamicMelee)
            {
                fpsArms.State = BodyAnimator.EnumState.HideArms;
                return;
            }
            fpsArms.State = BodyAnimator.EnumState.Show;
            fpsArms.Animator.gameObject.transform.localScale = Vector3.zero;
        }
    }


    public void Refresh(Animator animator)
    {
        // A child whose name contains _VRoidModel is the installed model; if it already has the
        // expected name, only the UMA body is hidden again.
        Transform vrmTransform = animator.transform.FindChildContains("_VRoidModel");
        if (vrmTransform && vrmTransform.name == VRoidTools.GetModelName(player))
        {
            HideUMA(player);
            return;
        }

        // Otherwise the existing child, which may be null, is passed to GetModel; a null result
        // leaves everything unchanged for this call.
        GameObject vrm = VRoidTools.GetModel(player, this, animator, vrmTransform);

        if (vrm != null)
        {
            SetNewModel(vrm, vrmTransform, animator);
        }
    }

    public void ResetUMA()
    {
        Animator animator;
        if (characterBody != null)
        {
            animator = characterBody.Animator;
        }
        else
        {
            animator = player.RootTransform.GetComponentInChildren<Animator>();
        }
        // Joints go back to their default parents before the VRoid child is destroyed below, so
        // they are not destroyed with it if they were moved under it.
        VRoidIKAdjust ik = animator.GetComponent<VRoidIKAdjust>();
        if (ik != null)
        {
            ik.Gunjoint.parent = gunjointDefault;
            ik.Propjoint.parent = propjointDefault;
        }

        EModelUMA emodelUMA = player.emodel as EModelUMA;
        if (emodelUMA != null)
        {
            // SkipUMARebuild blocks this call while the entity still reports HasVRoid.
            emodelUMA.BuildUMA();
        }

        Transform vrmTransform = animator.transform.FindChildContains("_VRoidModel");
        if (vrmTransform)
        {
            Destroy(vrmTransform.gameObject);
        }

        animator.avatar = avatarDefault;

        if (player is EntityPlayerLocal playerLocal && !playerLocal.bFirstPersonView)
        {
            player.SwitchFirstPersonView(false);
        }
    }

    public void UpdateArmorPieces(EntityPlayer player)
    {
        VRoidTools.UpdateArmorPiece(player, ScrapHelmet, "ScrapHelmet");
        VRoidTools.UpdateArmorPiece(player, ScrapGloves, "ScrapGloves");
        VRoidTools.UpdateArmorPiece(player, ScrapChest, "ScrapChest");
        VRoidTools.UpdateArmorPiece(player, ScrapLegs, "ScrapLegs");
        VRoidTools.UpdateArmorPiece(player, ScrapBoots, "ScrapBoots");
        VRoidTools.UpdateArmorPiece(player, PaddedHelmet, "PaddedHelmet");
        VRoidTools.UpdateArmorPiece(player, PaddedGloves, "PaddedGloves");
        VRoidTools.UpdateArmorPiece(player, PaddedChest, "PaddedChest");
        VRoidTools.UpdateArmorPiece(player, PaddedLegs, "PaddedLegs");
        VRoidTools.UpdateArmorPiece(player, PaddedBoots, "PaddedBoots");
        VRoidTools.UpdateArmorPiece(player, IronHelmet, "IronHelmet");
        VRoidTools.UpdateArmorPiece(player, IronGloves, "IronGloves");
        VRoidTools.UpdateArmorPiece(player, IronChest, "IronChest");
        VRoidTools.UpdateArmorPiece(player, IronLegs, "IronLegs");
        VRoidTools.UpdateArmorPiece(player, IronBoots, "IronBoots");
        if (HairMesh != null)
        {
            // Hair is hidden while any of the scrap, padded or iron helmets is worn.
            HairMesh.gameObject.SetActive(!(VRoidTools.WornItems(player, "ScrapHelmet") || VRoidTools.WornItems(player, "PaddedHelmet") || VRoidTools.WornItems(player, "IronHelmet")));
        }
    }
}
