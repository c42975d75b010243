/*
 * Tests how SkinInfo merges package descriptions. Skins with the same id are joined into one entry
 * that collects the resource types of every package. A later merge replaces the earlier result
 * instead of adding to it.
 */
using Braveren.AppFramework.WPF.Skins;
using Xunit;

namespace AfWPFTools.Tests
{
    public class SkinInfoTests
    {
        /// <summary>
        /// Each skin string is "id:name:resourceType" split on ':', so names and ids used here must
        /// not contain a colon.
        /// </summary>
        private static PackageInfo Package(string name, string assembly, params string[] skins)
        {
            var package = new PackageInfo { PackageName = name, PackageAssemblyName = assembly, PackageNameSpace = "ns" };
            foreach (var skin in skins)
            {
                var parts = skin.Split(':');
                var info = new PackageSkinInfo { SkinID = parts[0], SkinName = parts[1] };
                info.ResourceTypes.Add(parts[2]);
                package.Skins.Add(info);
            }
            return package;
        }

        [Fact]
        public void MergeJoinsPackagesIntoSkinsById()
        {
            var packages = new PackageInfoList
            {
                Package("Base", "BaseAsm", "dark:Dark:Buttons", "light:Light:Buttons"),
                Package("Extra", "ExtraAsm", "dark:Dark Blue:Lists"),
            };
            var info = new SkinInfo();

            info.Merge(packages);
            // "dark" appears in both packages and becomes one skin, and Extra's name "Dark Blue"
            // wins. Its references list Base's Buttons and then Extra's Lists, the latter from
            // ExtraAsm, while "light" has only one.
            Assert.Equal(new[] { "Base", "Extra" }, info.PackageNames);
            Assert.Equal(new[] { "Dark Blue", "Light" }, info.SkinNames);
            Assert.Equal(new[] { "Buttons", "Lists" }, info.ResourceReferences[0].ConvertAll(r => r.ResourceTypeName));
            Assert.Equal("ExtraAsm", info.ResourceReferences[0][1].AssemblyName);
            Assert.Single(info.ResourceReferences[1]);

            // Merging again discards the earlier result: only "Light" remains and Count drops to
            // 1.
            info.Merge(new PackageInfoList { Package("Base", "BaseAsm", "light:Light:Buttons") });
            Assert.Equal(new[] { "Light" }, info.SkinNames);
            Assert.Equal(1, info.Count);
        }
    }
}
