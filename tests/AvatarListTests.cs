using System.Collections.Generic;
using System.Linq;
using Xunit;

public class AvatarListTests
{
    [Fact]
    public void ListsEachBundleAndReadsItsUrl()
    {
        // notes.txt is not a bundle, so only the two bundles should appear in the list.
        EntityPlayerLocal player = Host.Start(Host.Bundle("Sample"), Host.Bundle("Urled", ",\"url.txt\":\"aHR0cDovL2hvc3QvVXJsZWQudW5pdHkzZA==\""), ("notes.txt", ""));

        VRoidAvatarList list = player.GetComponent<VRoidAvatarList>();
        Assert.Equal(new[] { "#@modfolder(Alter_VRoidPlugin):Avatars/Sample.unity3d?Sample", "#@modfolder(Alter_VRoidPlugin):Avatars/Urled.unity3d?Urled" }, list.AvatarList.OrderBy(p => p));
        // Only the bundle that carries url.txt gets a URL entry. The entry is keyed by bundle name
        // and holds the text exactly as given.
        Assert.Equal(new KeyValuePair<string, string>("Urled", "aHR0cDovL2hvc3QvVXJsZWQudW5pdHkzZA=="), Assert.Single(list.AvatarURLList));
    }
}
