/*
 * Tests that a synced folder stored through LocalLibPathInvoke is listed with a count of its
 * songs, then renamed, pointed at another folder and deleted. After each change a fresh
 * LocalLibPathItems is loaded, so the assertions read the stored state and not the edited object.
 * Files written under the fixture's disk folder give known song counts.
 */
using System.IO;
using System.Linq;
using DrateVan.PhonTunes.LocalLibMgr;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The synced folders as the folder window lists them and applies its changes on OK.
    /// </summary>
    [Collection("Device layer")]
    public class LocalFolderTests
    {
        private readonly DeviceRootFixture _devices;

        public LocalFolderTests(DeviceRootFixture devices)
        {
            _devices = devices;
        }

        [Fact]
        public void FolderAddedRenamedChangedAndRemovedIsKeptWithItsSongs()
        {
            // Jazz holds two mp3 files, one of them two folders deep, so the count of 2 asserted
            // later shows that subfolders are counted; Blues holds one file.
            string jazz = Path.Combine(_devices.Root, "disk", "Jazz");
            string blues = Path.Combine(_devices.Root, "disk", "Blues");
            DeviceRootFixture.WriteFile(Path.Combine(jazz, "Ann", "Live", "one.mp3"), "1");
            DeviceRootFixture.WriteFile(Path.Combine(jazz, "two.mp3"), "2");
            DeviceRootFixture.WriteFile(Path.Combine(blues, "three.mp3"), "3");

            LocalLibPathItems items = new LocalLibPathItems();
            items.LoadData();
            items.AddFunItem();
            // After LoadData and AddFunItem the first entry is of the OS path type. After the
            // insert the last entry is not a path item, so the new folder goes before it.
            Assert.Equal((uint)LocalLibPathTyp.eLocalLibPathOS, items.First()._item.iType);
            LocalLibPathItemBind added = items.InsertPathItem(new LocalLibPathItem { strName = "Jazz", strPath = jazz, iType = (uint)LocalLibPathTyp.eLocalLibPathLocol });
            added.bNew = true;
            Assert.False(items.Last().IsPathItem);

            // The native add call receives the item by ref; the id later read from added._item is
            // what Listed looks up.
            LocalLibPathInvoke.LocalLibAddPathIn(ref added._item);
            LocalLibPathItemBind listed = Listed(added._item.id);
            Assert.Equal(jazz, listed.strPath);
            Assert.Equal(2u, listed._item.iSong);

            // The name is set through the bound Name property and then read from _item.strName for
            // the rename call, so the binding must write through to the item.
            listed.Name = "Cool";
            LocalLibPathInvoke.LocalLibRenamePath(listed._item.id, listed._item.strName);
            LocalLibPathInvoke.LocalLibModifyPath(listed._item.id, blues);
            // The song count falls to 1 because Blues holds one file.
            listed = Listed(added._item.id);
            Assert.Equal("Cool", listed.Name);
            Assert.Equal(blues, listed.strPath);
            Assert.Equal(1u, listed._item.iSong);

            LocalLibPathInvoke.LocalLibDeletePath(listed._item.id);
            Assert.Null(Listed(added._item.id));
        }

        /// <summary>
        /// Returns null when no item has the id; SingleOrDefault throws if two items share it.
        /// </summary>
        private static LocalLibPathItemBind Listed(ulong id)
        {
            LocalLibPathItems items = new LocalLibPathItems();
            items.LoadData();
            return items.SingleOrDefault(i => i._item.id == id);
        }
    }
}
