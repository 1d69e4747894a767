using UnityEngine;
using Xunit;

public class AnimationFixTests
{
    [Fact]
    public void ClipsAndTimingsAreFixedForTheAvatar()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"));
        Host.Wear(player, "Sample");
        VRoidAvatarManager manager = player.GetComponent<VRoidAvatarManager>();
        // Every check below runs on both the avatar animator and the reference animator, so the
        // two must stay in the same state.
        Animator[] animators = { manager.animatorVRoid, manager.animatorReference };

        player.inventory.SetItem(0, new ItemClass("toolSmall", 16, "", new ItemAction()));
        Assert.All(animators, a => Assert.Equal(Animator.StringToHash("UpperBodyLocomotion"), a.GetCurrentAnimatorStateInfo(2).shortNameHash));
        // Using the small tool must put layer 1 into FemaleHandleSmallUse and leave UseItem
        // cleared on the avatar animator.
        player.inventory.Execute(0, false);
        Assert.All(animators, a => Assert.Equal(Animator.StringToHash("FemaleHandleSmallUse"), a.GetCurrentAnimatorStateInfo(1).shortNameHash));
        Assert.False(manager.animatorVRoid.GetBool("UseItem"));

        ItemActionRanged shotgun = new ItemActionRanged();
        player.inventory.SetItem(1, new ItemClass("gunShotgun", 27, "", shotgun));
        player.emodel.avatarController.StartAnimationReloading();
        // A shotgun reload starts layer 2 at normalized time 0.85; the pistol reload below starts
        // at 0.
        Assert.All(animators, a => Assert.Equal(0.85f, a.GetCurrentAnimatorStateInfo(2).normalizedTime));
        ItemActionRanged.ItemActionDataRanged reload = (ItemActionRanged.ItemActionDataRanged)player.inventory.actionData[0];
        reload.isReloading = true;
        // Cancelling a reload while it is in progress must send layer 2 back to
        // UpperBodyLocomotion.
        shotgun.CancelReload(reload);
        Assert.All(animators, a => Assert.Equal(Animator.StringToHash("UpperBodyLocomotion"), a.GetCurrentAnimatorStateInfo(2).shortNameHash));
        player.inventory.SetItem(2, new ItemClass("gunPistol", 1, "", new ItemActionRanged()));
        player.emodel.avatarController.StartAnimationReloading();
        Assert.Equal(0f, manager.animatorVRoid.GetCurrentAnimatorStateInfo(2).normalizedTime);

        Host.Frames(1, 1f);
        player.inventory.SetItem(3, new ItemClass("meleeClub", 0, "", new ItemActionDynamicMelee()));
        int clubHits = Swing(player, 0.3f, 0.3f);
        player.inventory.SetItem(4, new ItemClass("meleeKnife", 1, "", new ItemActionDynamicMelee()));
        int knifeHits = Swing(player, 0.05f, 0.1f);
        // Each item gets three executions, and with these pauses both the club and the knife must
        // count 2 hits.
        Assert.Equal(new[] { 2, 2 }, new[] { clubHits, knifeHits });

        player.inventory.SetItem(5, new ItemClass("meleeToolAxe", 36, "", new ItemActionDynamicMelee()));
        ItemActionDynamic.ItemActionDynamicData axe = (ItemActionDynamic.ItemActionDynamicData)player.inventory.actionData[0];
        axe.targetHarvestable = true;
        // Harvesting counts only in true first-person view: 0 before SetTrueFPV(true), 1 after.
        Swing(player, 1f);
        Assert.Equal(0, axe.harvestCount);
        player.SetTrueFPV(true);
        Swing(player, 1f);
        Assert.Equal(1, axe.harvestCount);

        player.inventory.items[3].AttackSpeed = 2f;
        player.inventory.setHeldItemByIndex(3);
        AnimatorMeleeAttackState state = new AnimatorMeleeAttackState();
        state.OnStateEnter(manager.animatorVRoid, default, 0);
        // With AttackSpeed 2 on the club, the state must record 2.3, an impact duration of 0.2,
        // and set 2.3 on the reference animator.
        Assert.Equal(new[] { 2.3f, 0.2f, 2.3f }, new[] { state.originalMeleeAttackSpeed, state.ImpactDuration, manager.animatorReference.GetFloat("MeleeAttackSpeed") });
        AnimatorMeleeAttackState referenceState = new AnimatorMeleeAttackState();
        referenceState.OnStateEnter(manager.animatorReference, default, 0);
        // Entering the state on the reference animator records no original speed.
        Assert.Equal(0f, referenceState.originalMeleeAttackSpeed);

        player.SetTrueFPV(false);
        // Third person gives 1.5 for the next step and 1 for the next swim; the switched
        // first-person view gives 1.1 for both.
        Assert.Equal(new[] { 1.5f, 1f }, Walk(player));
        player.SwitchFirstPersonView(true);
        Assert.Equal(new[] { 1.1f, 1.1f }, Walk(player));
    }

    /// <summary>Swings the held item, then again after each pause; gives the hits counted.</summary>
    private static int Swing(EntityPlayerLocal player, params float[] pauses)
    {
        player.inventory.Execute(0, false);
        foreach (float pause in pauses)
        {
            Host.Frames(1, pause);
            player.inventory.Execute(0, false);
        }
        return ((ItemActionDynamic.ItemActionDynamicData)player.inventory.actionData[0]).hitCount;
    }

    /// <summary>Walks 0.1 from a fresh count, then swims 0.1; gives the next step and swim distances.</summary>
    private static float[] Walk(EntityPlayerLocal player)
    {
        // Counters are zeroed so that the expected distances do not depend on earlier movement.
        player.distanceWalked = player.distanceSwam = player.nextStepDistance = player.nextSwimDistance = 0f;
        player.transform.position += new Vector3(0.1f, 0f, 0f);
        Host.Frames(1);
        // The second move is made off the ground, which the summary counts as swimming.
        player.onGround = false;
        player.transform.position += new Vector3(0.1f, 0f, 0f);
        Host.Frames(1);
        player.onGround = true;
        return new[] { player.nextStepDistance, player.nextSwimDistance };
    }
}
