/*
 * Preview panel that fills the avatar entry list once and renders a rotating copy of the player's
 * current VRoid model into a render texture. Each Update asks VRoidTools.GetModel for the model.
 * When the model's name changes, a new instance gets an idle animator, alpha-test materials and
 * armor lookups, and is handed to the render texture; only then is the old instance destroyed.
 * Held arrow buttons turn the copy, and the reset and FPV buttons write player cvars.
 */
using System;
using UnityEngine;
using VRM;

public class XUiC_VRoidPreview : XUiController
{
    public bool loaded = false;
    /// <summary>
    /// Set to +1 while the left button is held, -1 for the right button and 0 otherwise; it scales
    /// the 90 degrees per second turn in Update.
    /// </summary>
    public int direction = 0;
    public Transform vRoidModel;
    /// <summary>
    /// Previous preview instance, destroyed only after the new one has been set as the render
    /// target.
    /// </summary>
    public Transform vRoidModel_old;
    public RenderTextureSystem renderTextureSystem;

    protected XUiController[] itemControllers;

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

    public override void Init()
    {
        base.Init();
        IsDirty = true;
        viewComponent.IsVisible = true;
        GetChildById("btnReset").OnPress += BtnReset_OnPressed;
        GetChildById("btnFPV").OnPress += BtnFPV_OnPressed;
        GetChildById("btnLeft").OnHold += (_sender, _event, _duration, _timedEvent) =>
        {
            // Any hold event other than Holding, such as a release, sets direction back to 0 and
            // stops the turn.
            direction = _event == XUiController.EHoldType.Holding ? 1 : 0;
        };
        GetChildById("btnRight").OnHold += (_sender, _event, _duration, _timedEvent) =>
        {
            direction = _event == XUiController.EHoldType.Holding ? -1 : 0;
        };
    }

    public override void Update(float _dt)
    {
        base.Update(_dt);

        EntityPlayerLocal player = xui.playerUI.entityPlayer;

        if (!player.IsAlive())
        {
            viewComponent.IsVisible = false;
            return;
        }

        // Nothing is built while the parent window is hidden.
        if (!parent.ViewComponent.IsVisible)
        {
            return;
        }

        VRoidAvatarManager manager = player.gameObject.GetComponent<VRoidAvatarManager>();
        if (manager == null)
        {
            return;
        }

        if (!loaded)
        {
            // Entries are filled only once. The number filled is the smaller of the avatar list
            // size and the entry controller count, so extra entries keep the disabled button they
            // got in Init.
            loaded = true;
            itemControllers = this.GetChildrenByType<XUiC_VRoidEntry>(null);
            int index = 0;
            VRoidAvatarList list = player.gameObject.GetComponent<VRoidAvatarList>();
            if (list != null)
            {
                while (list.AvatarList.Count > index && itemControllers.Length > index)
                {
                    string path = list.AvatarList[index];
                    XUiC_VRoidEntry entry = (XUiC_VRoidEntry)itemControllers[index];

                    // Each entry gets its own material, textured with the image at the path plus
                    // .png.
                    Material material = new Material(Shader.Find("Unlit/Premultiplied Colored"));
                    material.mainTexture = DataLoader.LoadAsset<Texture>(path + ".png");
                    entry.material = material;
                    // The entry file is the text after the last '?', or the whole path when there
                    // is none, because LastIndexOf then gives -1; for example a?b?name gives name.
                    entry.file = path.Substring(path.LastIndexOf("?") + 1);
                    entry.Refresh();
                    index++;
                }
            }
        }

        if (player.HasVRoid() && renderTextureSystem != null)
        {
            GameObject vrm = VRoidTools.GetModel(player, manager, null, null);

            if (vrm != null)
            {
                if (vRoidModel != null)
                {
                    // The turn is _dt × 90 × direction degrees; for example, 0.02 s with the left
                    // button held turns 1.8 degrees.
                    vRoidModel.Rotate(Vector3.up * _dt * 90 * direction);
                    // If the same model is already shown, only armor visibility and bindings are
                    // refreshed.
                    if (vRoidModel.name == (vrm.name + "_VRoidModel"))
                    {
                        UpdateArmorPieces(player);
                        RefreshBindings(true);
                        return;
                    }
                    vRoidModel_old = vRoidModel;
                }

                RuntimeAnimatorController idleController = DataLoader.LoadAsset<RuntimeAnimatorController>("#@modfolder(Alter_VRoidPlugin):Resources/PreviewAnimation.unity3d?idleController");

                vRoidModel = GameObject.Instantiate(vrm).transform;
                vRoidModel.GetComponent<Animator>().runtimeAnimatorController = idleController;
                vRoidModel.localEulerAngles = new Vector3(0f, 180f, 0f);
                // This suffix is what the name check above compares against.
                vRoidModel.name = vrm.name + "_VRoidModel";
                VRoidTools.SetBoneDefinition(vRoidModel);
                ChangeShader(vRoidModel);
                VRoidTools.FindArmorPieces(this, vRoidModel);

                renderTextureSystem.SetTargetNoCopy(vRoidModel.gameObject, new Vector3(-0.005f, -2.575f, 10f), true, 1.000001f);

                if (vRoidModel_old != null)
                {
                    GameObject.Destroy(vRoidModel_old.gameObject);
                }
            }
        }

        RefreshBindings(true);
    }

    /// <summary>
    /// Switches every material under root to alpha-tested opaque drawing: blend One/Zero, depth
    /// writes on, alpha-to-coverage on, and of the three alpha keywords only the alpha-test one
    /// left enabled.
    /// </summary>
    public void ChangeShader(Transform root)
    {
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetInt("_SrcBlend", 1);
                materials[i].SetInt("_DstBlend", 0);
                materials[i].SetInt("_ZWrite", 1);
                materials[i].SetInt("_AlphaToMask", 1);
                materials[i].EnableKeyword("_ALPHATEST_ON");
                materials[i].DisableKeyword("_ALPHABLEND_ON");
                materials[i].DisableKeyword("_ALPHAPREMULTIPLY_ON");
            }
            // The materials getter returns a new array, so the edited array has to be assigned
            // back.
            renderer.materials = materials;
        }
    }

    /// <summary>
    /// Uses the same armor and hair rules as VRoidAvatarManager.UpdateArmorPieces, applied to the
    /// preview copy's pieces found by VRoidTools.FindArmorPieces.
    /// </summary>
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
            HairMesh.gameObject.SetActive(!(VRoidTools.WornItems(player, "ScrapHelmet") || VRoidTools.WornItems(player, "PaddedHelmet") || VRoidTools.WornItems(player, "IronHelmet")));
        }
    }

    /// <summary>
    /// Clears the avatar index, both first-person cvars and every vrmf_ and vrmurl_ selection, then
    /// closes all open windows.
    /// </summary>
    private void BtnReset_OnPressed(XUiController _sender, int _mouseButton)
    {
        EntityPlayer player = xui.playerUI.entityPlayer;
        if (player != null)
        {
            player.SetCVar("vrm_index", 0);
            player.SetCVar("vrm_fpv", 0);
            player.SetCVar("vrm_truefpv", 0);
            foreach (string cvar in VRoidTools.GetCvarsContains(player, "vrmf_"))
            {
                player.SetCVar(cvar, 0);
            }
            foreach (string cvar in VRoidTools.GetCvarsContains(player, "vrmurl_"))
            {
                player.SetCVar(cvar, 0);
            }
            xui.playerUI.windowManager.CloseAllOpenWindows();
        }
    }

    private void BtnFPV_OnPressed (XUiController _sender, int _mouseButton)
    {
        EntityPlayer player = xui.playerUI.entityPlayer;
        // TrueFPV is toggled only while the player has a VRoid model.
        if (player != null && player.HasVRoid())
        {
            player.SetTrueFPV(!player.TrueFPV());
        }
    }
}
