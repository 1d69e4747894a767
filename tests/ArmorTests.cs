using Xunit;

public class ArmorTests
{
    [Fact]
    public void PiecesAndHairFollowTheWornItemsOnPlayerAndPreview()
    {
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"));
        Host.Wear(player, "Sample");
        VRoidAvatarManager manager = player.GetComponent<VRoidAvatarManager>();
        XUiC_VRoidPreview preview = Host.OpenCharacterWindow(player).GetChildByType<XUiC_VRoidPreview>();
        Host.Frames(2);
        // With nothing worn, the helmet stays hidden and the hair shows.
        Assert.False(manager.ScrapHelmet.gameObject.activeSelf);
        Assert.True(manager.HairMesh.gameObject.activeSelf);

        // Wearing the scrap helmet in slot 0 must swap hair for helmet on both player and preview,
        // and switch off the UMA renderer.
        player.equipment.SetSlotItem(0, new ItemValue(new ItemClass("armorScrapHelmet", 0, "ScrapHelmet")));
        Host.Frames(1);
        Assert.True(manager.ScrapHelmet.gameObject.activeSelf);
        Assert.False(manager.HairMesh.gameObject.activeSelf);
        Assert.True(preview.ScrapHelmet.gameObject.activeSelf);
        Assert.False(preview.HairMesh.gameObject.activeSelf);
        Assert.False(((EModelUMA)player.emodel).umaRenderer.enabled);

        // An empty ItemValue clears the slot and must bring the hair back.
        player.equipment.SetSlotItem(0, new ItemValue());
        Host.Frames(1);
        Assert.False(manager.ScrapHelmet.gameObject.activeSelf);
        Assert.True(manager.HairMesh.gameObject.activeSelf);
        Assert.False(preview.ScrapHelmet.gameObject.activeSelf);
    }
}
