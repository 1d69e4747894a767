/*
 * Transform utilities and cvar checks shared by the avatar code: the largest scale axis,
 * activation that tolerates a null transform, a local reset and a recursive name search. The
 * checks read the vrm_index, vrm_fpv and vrm_truefpv cvars on an entity and count only an exact
 * value of 1 as on.
 */
using UnityEngine;

public static class Extensions
{
    public static float UniformedLossyScale(this Transform transform)
    {
        // Collapses a non-uniform scale to its largest axis, so a lossy scale of (1, 2, 0.5) gives
        // 2.
        return Mathf.Max(Mathf.Max(transform.lossyScale.x, transform.lossyScale.y), transform.lossyScale.z);
    }
    public static void SetActive(this Transform transform, bool active)
    {
        if (transform != null)
        {
            transform.gameObject.SetActive(active);
        }
    }
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }
    public static bool HasVRoid(this Entity player)
    {
        // A null player short-circuits to false before the cast to EntityAlive is reached.
        return player != null && ((EntityAlive)player).GetCVar("vrm_index") == 1;
    }
    public static bool VRoidFPV(this Entity player)
    {
        return player != null && ((EntityAlive)player).GetCVar("vrm_fpv") == 1;
    }
    public static bool TrueFPV(this Entity player)
    {
        return player != null && ((EntityAlive)player).GetCVar("vrm_truefpv") == 1;
    }

    public static void SetTrueFPV(this Entity player, bool fpv)
    {
        if (player != null)
        {
            ((EntityAlive)player).SetCVar("vrm_truefpv", fpv ? 1 : 0);
        }
    }
    /// <summary>
    /// Depth-first search that tests this transform's own name first and then each child in index
    /// order. It returns the first transform whose name contains the substring, or null if none
    /// does.
    /// </summary>
    public static Transform FindChildContains(this Transform transform, string name)
    {
        if (transform.name.Contains(name))
        {
            return transform;
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform result = FindChildContains(transform.GetChild(i), name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
    public static void ShowHoldingItem(this EntityPlayer entity, bool show)
    {
        // Only the model in the currently held slot is toggled, and a null model there is left
        // alone.
        if (entity.inventory.models[entity.inventory.holdingItemIdx] != null)
        {
            entity.inventory.models[entity.inventory.holdingItemIdx].gameObject.SetActive(show);
        }
    }
}
