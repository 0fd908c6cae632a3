/*
 * Checks that BookmarkManager writes a render context's renderer settings, and optionally its
 * texture as an image file, to a bookmarks file, then reads them back into another context,
 * restores them and deletes them. Each test configures a renderer on a TestDevice, creates a
 * bookmark, changes or replaces the renderer, and compares the values after restoring. The
 * constructor removes the file GetTempFileName creates, so each test starts with no bookmarks
 * file, and Dispose removes whatever the test wrote.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using InductiveRotation.Bookmarks;
using InductiveRotation.PatternRenderers;
using InductiveRotation.PatternRenderers.CShader;
using InductiveRotation.PatternRenderers.Iterative;
using InductiveRotation.RenderingHelpers;
using SlimDX;
using Xunit;

namespace InductiveRotation.Tests
{
    public class BookmarkTests : IDisposable
    {
        private readonly string bookmarksFile = Path.GetTempFileName();

        public BookmarkTests()
        {
            File.Delete(this.bookmarksFile);
        }

        public void Dispose()
        {
            File.Delete(this.bookmarksFile);
        }

        /// <summary>
        /// Resolves the bookmark's image URI against the working directory; LocalPath turns the
        /// result, escaped characters included, back into a file system path that File.ReadAllBytes
        /// and File.Exists accept.
        /// </summary>
        private static string SavedImagePath(Bookmark bookmark)
        {
            return new Uri(new Uri(Directory.GetCurrentDirectory()), bookmark.ImageUri).LocalPath;
        }

        [Fact]
        public void BookmarkIsCreatedLoadedRestoredAndDeleted()
        {
            var device = TestDevice.Create();
            var saved = new RenderContext { DeviceContext = device };
            saved.Renderer = new IterativePatternRenderer(device);
            var memory = (IterativePatternRenderer)saved.Renderer;
            memory.Mode = 6;
            memory.PivotStrategy = PivotStrategy.Star;
            memory.Iterations = 3;
            memory.Camera.Translation = new Vector2(4, -2);
            memory.Camera.Scale = 0.5f;
            memory.TextureHandler.UseAlphaChannel = false;
            MemoryStream image = TestDevice.Png(Color.Blue, Color.Yellow, Color.Green);
            memory.TextureHandler.SetTexture(image);
            var manager = new BookmarkManager(saved);
            manager.LoadBookmarksFromFile(this.bookmarksFile);

            // Passing true stores the current texture as an image file; the second test shows that
            // false leaves ImageUri null.
            manager.CreateBookmark("hexagons", true);
            Assert.True(File.Exists(this.bookmarksFile));
            Assert.Equal(image.ToArray(), File.ReadAllBytes(SavedImagePath(manager.BookmarkList.Single())));

            var restored = new RenderContext { DeviceContext = device };
            // The restoring context starts with the compute renderer, so the type check below
            // proves that restoring swaps in the renderer type the bookmark recorded.
            restored.Renderer = new CSPatternRenderer(device);
            int statusChanges = 0;
            restored.RenderStatusChanged += () => statusChanges++;
            var loaded = new BookmarkManager(restored);
            // Holding a read handle open while loading checks that loading still succeeds when
            // another reader has the file open.
            using (File.OpenRead(this.bookmarksFile))
            {
                loaded.LoadBookmarksFromFile(this.bookmarksFile);
            }
            Bookmark bookmark = loaded.BookmarkList.Single();
            Assert.Equal("hexagons", bookmark.Title);

            loaded.RestoreBookmark(bookmark);
            var renderer = Assert.IsType<IterativePatternRenderer>(restored.Renderer);
            Assert.Equal(3, renderer.Iterations);
            Assert.Equal(6, renderer.Mode);
            Assert.Equal(PivotStrategy.Star, renderer.PivotStrategy);
            Assert.Equal(new Vector2(4, -2), renderer.Camera.Translation);
            Assert.Equal(0.5f, renderer.Camera.Scale);
            Assert.False(renderer.TextureHandler.UseAlphaChannel);
            Assert.Equal(image.ToArray(), ((MemoryStream)renderer.TextureHandler.TextureStream).ToArray());
            // Restoring replaced the renderer and set many of its values, yet raised
            // RenderStatusChanged exactly once.
            Assert.Equal(1, statusChanges);

            // Taken before deleting, so the test can then check that the image file went with the
            // bookmark.
            string savedImage = SavedImagePath(bookmark);
            loaded.DeleteBookmark(bookmark);
            Assert.Empty(loaded.BookmarkList);
            Assert.False(File.Exists(savedImage));
            // A fresh manager reading the file proves the deletion was written back to disk, not
            // only removed from memory.
            var reloaded = new BookmarkManager(restored);
            reloaded.LoadBookmarksFromFile(this.bookmarksFile);
            Assert.Empty(reloaded.BookmarkList);
        }

        [Fact]
        public void BookmarkWithoutItsImageRestoresTheRest()
        {
            var device = TestDevice.Create();
            var context = new RenderContext { DeviceContext = device };
            context.Renderer = new CSPatternRenderer(device);
            context.Renderer.Iterations = 4;
            var computeRenderer = (CSPatternRenderer)context.Renderer;
            // HLimit goes first because the lower limit is kept below the higher one; with the
            // default higher limit, LLimit = 5 would read back as 0.
            computeRenderer.HLimit = 10;
            computeRenderer.LLimit = 5;
            var manager = new BookmarkManager(context);
            manager.LoadBookmarksFromFile(this.bookmarksFile);
            manager.CreateBookmark("no image", false);
            Bookmark bookmark = manager.BookmarkList.Single();
            Assert.Null(bookmark.ImageUri);

            context.Renderer.Iterations = 7;
            computeRenderer.HLimit = 200;
            computeRenderer.LLimit = 100;
            // With no saved image, restoring must reset iterations and limits but leave this
            // texture as it is.
            byte[] texture = ((MemoryStream)context.Renderer.TextureHandler.TextureStream).ToArray();
            manager.RestoreBookmark(bookmark);
            Assert.Equal(4, context.Renderer.Iterations);
            Assert.Equal(5, computeRenderer.LLimit);
            Assert.Equal(10, computeRenderer.HLimit);
            Assert.Equal(texture, ((MemoryStream)context.Renderer.TextureHandler.TextureStream).ToArray());
        }

        [Fact]
        public void BookmarkImageIsRestoredAndDeletedInAFolderWhosePathIsEscapedInItsUri()
        {
            var device = TestDevice.Create();
            var context = new RenderContext { DeviceContext = device };
            context.Renderer = new IterativePatternRenderer(device);
            MemoryStream image = TestDevice.Png(Color.Red);
            context.Renderer.TextureHandler.SetTexture(image);
            // The ü is escaped in a file URI, so the image must still be found through that
            // escaped URI; the Guid keeps separate runs apart.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bookmarks-für-" + Guid.NewGuid())).FullName;
            // Images are written relative to the working directory, so saveImages is created
            // inside the new folder.
            Directory.SetCurrentDirectory(folder);
            try
            {
                var manager = new BookmarkManager(context);
                manager.LoadBookmarksFromFile(this.bookmarksFile);
                manager.CreateBookmark("escaped", true);
                Bookmark bookmark = manager.BookmarkList.Single();

                context.Renderer.TextureHandler.SetTexture(TestDevice.Png(Color.White));
                manager.RestoreBookmark(bookmark);
                Assert.Equal(image.ToArray(), ((MemoryStream)context.Renderer.TextureHandler.TextureStream).ToArray());
                manager.DeleteBookmark(bookmark);
                // Directory.GetFiles throws if saveImages is missing, so this also requires the
                // folder itself to remain.
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "saveImages")));
            }
            finally
            {
                // The working directory is process-wide; resetting it keeps later tests out of the
                // deleted folder.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Directory.Delete(folder, true);
            }
        }
    }
}
