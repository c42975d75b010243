/*
 * Tests Folder and LocalFolders against a real temporary directory tree that each test instance
 * creates and then deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    // FolderPicker's model (Folder, LocalFolders) on a temporary folder tree; the FolderPicker control itself is WPF.
    public class FolderPickerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps trees apart; xUnit builds a new instance for each test, so
        /// each test gets its own m_Root/a/a1.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "FolderPickerTests-" + Guid.NewGuid().ToString("N"));

        public FolderPickerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Root, "a", "a1"));
        }

        public void Dispose()
        {
            // The recursive delete also removes folders that a test added.
            Directory.Delete(m_Root, true);
        }

        [Fact]
        public void SubfoldersAreListedOnFirstRead()
        {
            var root = new Folder(new DirectoryInfo(m_Root), new LocalFolders());
            // b is created after the Folder yet listed below, which shows subfolders are read when
            // SubFolders is first used, not at construction.
            Directory.CreateDirectory(Path.Combine(m_Root, "b"));

            // SelectedSubFolders is null until SubFolders has been read and empty afterwards.
            Assert.Null(root.SelectedSubFolders);
            Assert.Equal(new[] { "a", "b" }, root.SubFolders.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("a1", root.SubFolders.Single(f => f.Name == "a").SubFolders.Single().Name);
            Assert.Empty(root.SelectedSubFolders);
        }

        [Fact]
        public void CheckingAFolderAddsItsPathAndUncheckingRemovesIt()
        {
            var owner = new LocalFolders();
            var root = new Folder(new DirectoryInfo(m_Root), owner);
            var changes = new List<string>();
            owner.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // The two Single calls rely on the tree holding exactly a and a1 here.
            Folder a1 = root.SubFolders.Single().SubFolders.Single();

            a1.IsSelected = true;
            Assert.Equal(new[] { Path.Combine(m_Root, "a", "a1") }, owner.SelectedFolders);
            // Each selection change raises one SelectedFolders notification on the owner, so
            // unchecking makes the second.
            Assert.Equal(new[] { "SelectedFolders" }, changes);

            a1.IsSelected = false;
            Assert.Empty(owner.SelectedFolders);
            Assert.Equal(2, changes.Count);
        }
    }
}
