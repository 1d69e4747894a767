/*
 * Two avatar bundles are worn, one on the local player and an edited copy on a spawned remote
 * player, and their hair is left to settle. Both players are then shifted sideways to check that
 * the local hair tip stays outside a head-space sphere, lags and settles back, while the remote
 * tip keeps its offset.
 */
using UnityEngine;
using Xunit;

public class SpringBoneTests
{
    private const string HairTip = "J_Sec_Hair1/J_Sec_Hair2/J_Sec_Hair3";

    [Fact]
    public void HairLagsBehindAMoveSettlesAndStaysOutOfTheCollider()
    {
        // Sets the empty m_center to Root and prepends the root bone path Root/Missing inside the
        // escaped JSON.
        string centered = Host.Bundle("Centered").Item2.Replace("m_center\\\":\\\"\\\"", "m_center\\\":\\\"Root\\\"").Replace("RootBones\\\":[", "RootBones\\\":[\\\"Root/Missing\\\",");
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"), ("Centered", centered));
        EntityPlayer remote = GameManager.Instance.World.SpawnPlayer<EntityPlayer>("Remote");
        Host.Wear(player, "Sample");
        Host.Wear(remote, "Centered");
        Transform head = Host.BodyAnimator(player).GetBoneTransform(HumanBodyBones.Head);
        Transform remoteHead = Host.BodyAnimator(remote).GetBoneTransform(HumanBodyBones.Head);
        Host.Frames(300);
        Vector3 rest = head.InverseTransformPoint(head.Find(HairTip).position);
        Vector3 remoteRest = remoteHead.InverseTransformPoint(remoteHead.Find(HairTip).position);

        Vector3 sphere = head.TransformPoint(new Vector3(0f, -0.1f, -0.13f));
        Assert.True(Vector3.Distance(head.Find(HairTip).position, sphere) >= 0.079f);
        Assert.True(Vector3.Distance(head.TransformPoint(new Vector3(0f, -0.1f, -0.08f)), sphere) < 0.08f);

        player.transform.position += Vector3.right * 0.5f;
        remote.transform.position += Vector3.right * 0.5f;
        Host.Frames(1);
        // One frame after the 0.5 move to the right, the tip must trail at least 0.02 left of its
        // rest offset.
        Assert.True(head.InverseTransformPoint(head.Find(HairTip).position).x < rest.x - 0.02f);
        Assert.Equal(remoteRest.x, remoteHead.InverseTransformPoint(remoteHead.Find(HairTip).position).x, 3);

        Host.Frames(400);
        // After 400 frames the offset must return to rest within two decimals.
        Assert.Equal(rest.x, head.InverseTransformPoint(head.Find(HairTip).position).x, 2);
    }
}
