/*
 * Static helpers behind avatar loading and display. A vrmf_ cvar set to 1 names the avatar, which
 * is looked up among the bundles that the primary player's VRoidAvatarList found. If it is not
 * there, a vrmurl_ cvar can start a download coroutine that hands the loaded model to
 * VRoidAvatarManager.SetNewModel. ChangeShader maps VRM MToon material settings onto a toon
 * material's shader, and SetBoneDefinition builds spring bones and collider groups from a text
 * preset inside the avatar bundle. The remaining helpers toggle armor pieces by worn-item tags,
 * map bone names to HumanBodyBones and build transform paths.
 */
using System.Collections;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using VRM;

public class VRoidTools : MonoBehaviour
{
    /// <summary>
    /// Returns the first cvar key that contains str and has a value of exactly 1, or an empty
    /// string when none matches. With several matches, the result depends on the dictionary's
    /// enumeration order.
    /// </summary>
    public static string GetCvarContains(EntityAlive entity, string str)
    {

        List<string> stringList = new List<string>(entity.Buffs.CVars.Keys);
        foreach (string s in stringList)
        {
            if (s.Contains(str))
            {
                if (entity.Buffs.CVars[s] == 1)
                {
                    return s;
                }
            }
        }
        return "";
    }
    /// <summary>
    /// Same filter as GetCvarContains, but it collects every matching key; an empty list means no
    /// such cvar is set to 1.
    /// </summary>
    public static List<string> GetCvarsContains(EntityAlive entity, string str)
    {

        List<string> stringList = new List<string>(entity.Buffs.CVars.Keys);
        List<string> resultList = new List<string>();
        foreach (string s in stringList)
        {
            if (s.Contains(str))
            {
                if (entity.Buffs.CVars[s] == 1)
                {
                    resultList.Add(s);
                }
            }
        }
        return resultList;
    }
    public static void RefreshCamera(EntityPlayerLocal playerLocal)
    {

        // Leaves first-person view and then toggles camera attachment twice, which returns
        // attachment to the state it started in.
        playerLocal.SwitchFirstPersonView(false);
        playerLocal.SetCameraAttachedToPlayer(!playerLocal.IsCameraAttachedToPlayerOrScope());
        playerLocal.SetCameraAttachedToPlayer(!playerLocal.IsCameraAttachedToPlayerOrScope());
    }
    /// <summary>
    /// Loads the toon material once. For every material of every renderer under root, it reads the
    /// blend, culling, colour, emission and normal settings from the VRM shader, swaps in the toon
    /// shader's shader and writes the matching toon properties.
    /// </summary>
    public static void ChangeShader(Transform root)
    {
        Material toonMaterial = DataLoader.LoadAsset<Material>("#@modfolder(Alter_VRoidPlugin):Resources/ToonShader.unity3d?ToonMaterial");

        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
        {
            // Renderer.materials hands back an array, so the edited array is assigned back to the
            // renderer after the inner loop.
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {

                string name = materials[i].shader.name;

                // Both values stay 0 for any shader other than the two VRM MToon names, so such
                // materials get no cutout and no culling change.
                float blendMode = 0;
                float doublesided = 0;
                if (name == "VRM10/MToon10")
                {
                    blendMode = materials[i].GetFloat("_AlphaMode");
                }
                else if (name == "VRM/MToon")
                {
                    blendMode = materials[i].GetFloat("_BlendMode");
                }
                if (name == "VRM10/MToon10")
                {
                    doublesided = materials[i].GetFloat("_DoubleSided");
                }
                else if (name == "VRM/MToon")
                {
                    doublesided = materials[i].GetFloat("_CullMode");
                }

                // These are read before the shader swap, so they come from the original shader's
                // properties.
                Color mainColor = materials[i].GetColor("_Color");

                Texture emissionMap = materials[i].GetTexture("_EmissionMap");
                Color emissionColor = materials[i].GetColor("_EmissionColor");

                Texture normalMap = materials[i].GetTexture("_BumpMap");
                float normalScale = materials[i].GetFloat("_BumpScale");

                materials[i].shader = toonMaterial.shader;
                materials[i].SetColor("_MainColor", mainColor);
                materials[i].SetFloat("_EnableTextureTransparent", 1);

                materials[i].SetFloat("_OutlineWidth", 0);

                // Emission is enabled when an emission map exists or the emission colour is
                // anything other than pure black.
                if (emissionMap != null || emissionColor != Color.black)
                {
                    materials[i].EnableKeyword("N_F_SL_ON");
                    materials[i].SetFloat("_N_F_SL", 1);
                    materials[i].SetFloat("_SelfLitIntensity", 1);
                    materials[i].SetFloat("_SelfLitHighContrast", 0);
                    materials[i].SetFloat("_SelfLitPower", 20);
                    materials[i].SetTexture("_MaskSelfLit", emissionMap);
                    materials[i].SetColor("_SelfLitColor", emissionColor);
                }
                if (normalMap != null)
                {
                    materials[i].EnableKeyword("N_F_NM_ON");
                    materials[i].SetFloat("_N_F_NM", 1);
                    materials[i].SetTexture("_NormalMap", normalMap);
                    materials[i].SetFloat("_NormalMapIntensity", normalScale);
                }

                // A blend mode of exactly 1 turns on cutout with a fixed 0.4 threshold; any other
                // value leaves cutout off.
                if (blendMode == 1)
                {
                    materials[i].EnableKeyword("N_F_CO_ON");
                    materials[i].SetFloat("_N_F_CO", 1);
                    materials[i].SetFloat("_Cutout", 0.4f);
                }

                // The two VRM variants encode culling differently. For MToon10, a _DoubleSided of
                // 1 gives _Culling 0 and a 0 gives 2. For MToon, a _CullMode of 1 or 2 gives
                // _DoubleSided 2 and a 0 gives 0. Any other value is left unchanged.
                if (name == "VRM10/MToon10")
                {
                    if (doublesided == 1)
                    {
                        materials[i].SetFloat("_Culling", 0);
                    }
                    else if (doublesided == 0)
                    {
                        materials[i].SetFloat("_Culling", 2);
                    }
                }
                else if (name == "VRM/MToon")
                {
                    if (doublesided == 2 || doublesided == 1)
                    {
                        materials[i].SetFloat("_DoubleSided", 2);
                    }
                    else if (doublesided == 0)
                    {
                        materials[i].SetFloat("_DoubleSided", 0);
                    }
                }
                materials[i].SetFloat("_SelfShadowHardness", 0.5f);
                materials[i].SetFloat("_ReduceShadowSpotDirectionalLight", 0.7f);
                materials[i].SetFloat("_SelfShadowRealtimeShadowIntensity", 0.7f);
            }
            renderer.materials = materials;
        }
    }
    /// <summary>
    /// Builds the model's object name from the active vrmf_ cvar, so vrmf_Foo becomes
    /// Foo_VRoidModel; it returns an empty string when no such cvar is set.
    /// </summary>
    public static string GetModelName(EntityPlayer player)
    {

        string cvarName = GetCvarContains(player, "vrmf_");

        if (cvarName != "")
        {
            return cvarName.Replace("vrmf_", "") + "_VRoidModel";
        }

        return "";
    }
    /// <summary>
    /// Resolves the model in steps. A bundle whose asset name equals the vrmf_ suffix is loaded and
    /// returned directly. Otherwise the local player's vrm_index is cleared, and if an animator and
    /// manager were given and no download is running, a vrmurl_ cvar starts a download. Every path
    /// except a local bundle match returns null, so a downloaded model arrives only later, through
    /// SetNewModel.
    /// </summary>
    public static GameObject GetModel(EntityPlayer player, VRoidAvatarManager manager, Animator animator = null, Transform vRoidModel_old = null)
    {

        string modelCVar = GetCvarContains(player, "vrmf_").Replace("vrmf_", "");

        // The avatar list is read from the primary player's object, whichever player is being
        // resolved.
        EntityPlayerLocal primaryPlayer = GameManager.Instance.World.GetPrimaryPlayer();
        if (primaryPlayer == null)
        {
            return null;
        }

        VRoidAvatarList avatarList = primaryPlayer.gameObject.GetComponent<VRoidAvatarList>();
        if (avatarList == null)
        {
            return null;
        }

        foreach (string avatarPath in avatarList.AvatarList)
        {
            // Takes the text after the last '?', which is the asset name that VRoidAvatarList
            // appended.
            string avatarName = avatarPath.Substring(avatarPath.LastIndexOf("?") + 1);

            if (avatarName == modelCVar)
            {
                return DataLoader.LoadAsset<GameObject>(avatarPath);
            }
        }

        if (player is EntityPlayerLocal)
        {
            player.SetCVar("vrm_index", 0);
        }

        if (animator == null || manager == null)
        {
            return null;
        }

        string modelUrlCVar = GetCvarContains(player, "vrmurl_");

        if (modelUrlCVar != "" && !manager.isDownloading)
        {
            // Any exception raised while stopping the previous download coroutine is swallowed.
            try
            {
                manager.StopCoroutine(manager.DownloadCoroutine);
            }
            catch
            {}
            // The part of the cvar key after vrmurl_ is passed through Utils.FromBase64 twice to
            // obtain the URL.
            string url = Utils.FromBase64(Utils.FromBase64(modelUrlCVar.Replace("vrmurl_", "")));
            // isDownloading is set before the coroutine starts and cleared by Start on both
            // failure and success; while it is set, later calls do not begin another download.
            manager.isDownloading = true;
            manager.DownloadCoroutine = manager.StartCoroutine(Start(manager, animator, vRoidModel_old, url, modelCVar));
        }
        
        return null;
    }   
    /// <summary>
    /// Fetches an asset bundle from url and asynchronously loads the GameObject named by name. If
    /// that object exists, it is passed with the old model and animator to SetNewModel. The using
    /// block disposes the web request.
    /// </summary>
    public static IEnumerator Start(VRoidAvatarManager manager, Animator animator, Transform vRoidModel_old, string url, string name)
    {
        using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(url))
        {
            yield return uwr.SendWebRequest();
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                manager.isDownloading = false;
            }
            else
            {
                AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(uwr);
                AssetBundleRequest request = bundle.LoadAssetAsync(name, typeof(GameObject));
                yield return request;

                GameObject goToInstantiate = request.asset as GameObject;

                if (goToInstantiate != null)
                {
                    manager.SetNewModel(goToInstantiate, vRoidModel_old, animator);
                }

                manager.isDownloading = false;
                // Unload(false) releases the bundle but keeps the assets already loaded from it,
                // so the object handed to SetNewModel stays usable.
                bundle.Unload(false);
            }
        }
    }
    /// <summary>
    /// Reads a preset text asset named after the model from the model's bundle and splits it on
    /// '|'. Each piece is one JSON spring-bone entry that becomes a VRMSpringBoneHelper plus a
    /// VRMSpringBone on a new SpringManager child of root. Nothing is added when the preset is
    /// missing.
    /// </summary>
    public static void SetBoneDefinition(Transform root)
    {
        // For a root named Foo_VRoidModel, the preset is loaded from Avatars/Foo.unity3d?Foo.txt.
        string modelName = root.name.Replace("_VRoidModel", "");

        TextAsset preset = DataLoader.LoadAsset<TextAsset>("#@modfolder(Alter_VRoidPlugin):Avatars/" + modelName + ".unity3d?" + modelName + ".txt");

        if (preset != null)
        {
            Transform bonesList = new GameObject().transform;
            bonesList.parent = root;
            bonesList.name = "SpringManager";
            bonesList.localPosition = Vector3.zero;

            string[] jsons = preset.text.Split('|');
            for (int i = 0; i < jsons.Length; i++)
            {
                // The helper component stays on the SpringManager object after its values are
                // copied onto the spring bone.
                VRMSpringBoneHelper helper = bonesList.gameObject.AddComponent<VRMSpringBoneHelper>();

                JsonUtility.FromJsonOverwrite(jsons[i], helper);

                VRMSpringBone springBone = bonesList.gameObject.AddComponent<VRMSpringBone>();

                springBone.m_stiffnessForce = helper.m_stiffnessForce;
                springBone.m_gravityPower = helper.m_gravityPower;
                springBone.m_gravityDir = helper.m_gravityDir;
                springBone.m_dragForce = helper.m_dragForce;
                springBone.m_hitRadius = helper.m_hitRadius;

                // A center name that root.Find cannot resolve leaves the spring bone's m_center
                // unchanged.
                Transform m_center = root.Find(helper.m_center);

                if (m_center != null)
                {
                    springBone.m_center = m_center;
                }

                foreach (string bone in helper.RootBones)
                {
                    springBone.RootBones.Add(root.Find(bone));
                }

                for (int j = 0; j < helper.ColliderGroups.Count; j++)
                {

                    VRMSpringBoneColliderGroup colliderGroup = GenerateColliderGroup(helper.ColliderGroups[j], root);
                    if (colliderGroup != null)
                    {
                        springBone.ColliderGroups.Add(colliderGroup);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Parses one collider group string of the form bone=offset;radius~offset;radius. The text
    /// before '=' is a path under root, and each '~'-separated item becomes one sphere collider in
    /// a group component added to that bone. Returns null when the bone is not found.
    /// </summary>
    public static VRMSpringBoneColliderGroup GenerateColliderGroup(string str, Transform root)
    {
        string[] splitter = str.Split('=');

        string bone_string = splitter[0];
        Transform anchor_bone = root.Find(bone_string);

        if (anchor_bone != null)
        {
            VRMSpringBoneColliderGroup colliderGroup = anchor_bone.gameObject.AddComponent<VRMSpringBoneColliderGroup>();

            string[] colliders = splitter[1].Split('~');

            for (int i = 0; i < colliders.Length; i++)
            {
                VRMSpringBoneColliderGroup.SphereCollider sphereCollider = new VRMSpringBoneColliderGroup.SphereCollider();
                sphereCollider.Offset = StringParsers.ParseVector3(colliders[i].Split(';')[0], 0, -1);
                sphereCollider.Radius = StringParsers.ParseFloat(colliders[i].Split(';')[1], 0, -1, NumberStyles.Any);
                colliderGroup.Colliders.Add(sphereCollider);
            }
            return colliderGroup;
        }
        else
            return null;
    }
    public static void UpdateArmorPiece(EntityPlayer player, Transform transform, string tag)
    {
        // The piece is shown only while some equipped item carries one of the tags; a null
        // transform is ignored.
        if (transform != null)
        {
            transform.gameObject.SetActive(WornItems(player, tag));
        }
    }
    public static bool WornItems(EntityPlayer player, string tag)
    {
        ItemValue[] items = player.equipment.GetItems();
        FastTags fastTags = FastTags.Parse(tag);
        for (int i = 0; i < items.Length; i++)
        {
            // Empty slots are skipped before their ItemClass is read, and the first item sharing
            // any parsed tag returns true.
            if (!items[i].IsEmpty())
            {
                if (items[i].ItemClass.HasAnyTags(fastTags))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Maps a source bone name to a HumanBodyBones value through the ref parameter. Unknown names
    /// return false and leave both refs untouched. Only Spine1 also writes a rotation of (0, 0,
    /// -90). The names shift by one level: LowerBack maps to Spine, and Spine maps to Chest.
    /// </summary>
    public static bool BoneEquivalent(ref HumanBodyBones bone, ref Vector3 rotation, string name)
    {
        switch (name)
        {
            case "Head":
                bone = HumanBodyBones.Head;
                break;
            case "LowerBack":
                bone = HumanBodyBones.Spine;
                break;
            case "Spine":
                bone = HumanBodyBones.Chest;
                break;
            case "Spine1":
                bone = HumanBodyBones.UpperChest;
                rotation = new Vector3(0, 0, -90);
                break;
            case "RightShoulder":
                bone = HumanBodyBones.RightShoulder;
                break;
            case "LeftShoulder":
                bone = HumanBodyBones.LeftShoulder;
                break;
            case "LeftArm":
                bone = HumanBodyBones.LeftUpperArm;
                break;
            case "RightArm":
                bone = HumanBodyBones.RightUpperArm;
                break;
            case "LeftForeArm":
                bone = HumanBodyBones.LeftLowerArm;
                break;
            case "RightForeArm":
                bone = HumanBodyBones.RightLowerArm;
                break;
            case "LeftUpLeg":
                bone = HumanBodyBones.LeftUpperLeg;
                break;
            case "RightUpLeg":
                bone = HumanBodyBones.RightUpperLeg;
                break;
            case "LeftLeg":
                bone = HumanBodyBones.LeftLowerLeg;
                break;
            case "RightLeg":
                bone = HumanBodyBones.RightLowerLeg;
                break;
            case "LeftFoot":
                bone = HumanBodyBones.LeftFoot;
                break;
            case "RightFoot":
                bone = HumanBodyBones.RightFoot;
                break;
            default:
                return false;
        }
        return true;
    }
    /// <summary>
    /// Walks up the parents, prepending each name, until it reaches an object whose name contains
    /// _VRoidModel, giving a path such as Foo_VRoidModel/Armature/Hips. If the starting transform
    /// is itself that object, the result is just its own name.
    /// </summary>
    public static string GetGameObjectRelativePath(Transform transform)
    {
        if (transform == null)
        {
            return "";
        }


        string path = transform.name;
        while (!transform.name.Contains("_VRoidModel"))
        {
            transform = transform.parent;
            path = transform.name + '/' + path;
        }
        return path;
    }

    /// <summary>
    /// Names used by FindArmorPieces; the owner object must declare a public field for each of
    /// them.
    /// </summary>
    public static readonly string[] ArmorPieces = { "HairMesh", "ScrapHelmet", "ScrapGloves", "ScrapChest", "ScrapLegs", "ScrapBoots", "PaddedHelmet", "PaddedGloves", "PaddedChest", "PaddedLegs", "PaddedBoots", "IronHelmet", "IronGloves", "IronChest", "IronLegs", "IronBoots" };

    /// <summary>
    /// Sets the owner's hair and armor-piece fields to the model's objects of the same names.
    /// </summary>
    public static void FindArmorPieces(object owner, Transform model)
    {
        foreach (string piece in ArmorPieces)
        {
            // Each name is looked up as a public field through reflection, and a piece the model
            // lacks sets its field to null.
            owner.GetType().GetField(piece).SetValue(owner, model.FindChildContains(piece));
        }
    }
}
