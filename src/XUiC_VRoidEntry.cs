/*
 * List entry that shows one avatar thumbnail and, when pressed, selects that avatar by rewriting
 * the player's cvars. Its button stays disabled from Init until Refresh, which XUiC_VRoidPreview
 * calls, supplies the material and attaches the press handler.
 */
using System;
using UnityEngine;

public class XUiC_VRoidEntry : XUiController
{
    public string file;
    public Material material;

    public override void Init()
    {
        base.Init();
        GetChildById("btn").ViewComponent.Enabled = false;
    }

    public void Refresh()
    {
        GetChildById("btn").OnPress += Btn_OnPressed;
        XUiV_Texture texture = (XUiV_Texture)GetChildById("itemIcon").ViewComponent;
        texture.Material = material;
        GetChildById("btn").ViewComponent.Enabled = true;
    }

    private void Btn_OnPressed(XUiController _sender, int _mouseButton)
    {
        EntityPlayer player = xui.playerUI.entityPlayer;
        player.SetCVar("vrm_index", 1);
        player.SetCVar("vrm_fpv", 0);
        // All earlier selections are cleared first, so only the cvar for this file stays at 1.
        foreach (string cvar in VRoidTools.GetCvarsContains(player, "vrmf_"))
        {
            player.SetCVar(cvar, 0);
        }
        foreach (string cvar in VRoidTools.GetCvarsContains(player, "vrmurl_"))
        {
            player.SetCVar(cvar, 0);
        }
        player.SetCVar("vrmf_" + file, 1);

        EntityPlayerLocal primaryPlayer = GameManager.Instance.World.GetPrimaryPlayer();
        VRoidAvatarList list = primaryPlayer.gameObject.GetComponent<VRoidAvatarList>();
        if (list != null)
        {
            if (list.AvatarURLList.TryGetValue(file, out string url))
            {
                // A known download URL is stored in a cvar name: its UTF-8 bytes, Base64-encoded,
                // follow the vrmurl_ prefix.
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(url);
                string url64 = Convert.ToBase64String(plainTextBytes);
                player.SetCVar("vrmurl_" + url64, 1);
            }
        }
    }
}
