/*
 * Keeps an observable list of bookmarks persisted as one XML file, captures the current renderer
 * state into new bookmarks and applies a chosen bookmark back onto the shared RenderContext.
 * LoadBookmarksFromFile must run first because it records the path that later saves overwrite.
 * Creating or deleting a bookmark changes the list and then rewrites the whole file. Creation also
 * writes the current texture to a PNG under saveImages and stores its path relative to the working
 * directory, and restoring resolves that path against the same directory.
 */
using InductiveRotation.PatternRenderers;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using InductiveRotation.PatternRenderers.CShader;
using InductiveRotation.RenderingHelpers;
using InductiveRotation.TextureHandlers;
using SlimDX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace InductiveRotation.Bookmarks
{
    // This class manages bookmarks. Loads from xml file, stores and so on.
    public class BookmarkManager
    {
        /// <summary>
        /// Shared render state; RestoreBookmark may replace its Renderer, so renderer-specific
        /// objects are read through it on each call rather than kept here.
        /// </summary>
        private RenderContext renderInfo;
        /// <summary>
        /// Exposed directly by BookmarkList; the shown code only clears and refills it and never
        /// assigns a new instance, so anything bound to it keeps seeing changes.
        /// </summary>
        private ObservableCollection<Bookmark> bookmarkList = new ObservableCollection<Bookmark>();
        /// <summary>
        /// Empty until LoadBookmarksFromFile sets it; SaveBookmarks writes to whatever path is held
        /// here.
        /// </summary>
        private String filename = "";

        public BookmarkManager(RenderContext renderInfo)
        {
            this.renderInfo = renderInfo;
        }

        #region public accessors
        public ObservableCollection<Bookmark> BookmarkList
        {
            get { return bookmarkList; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The path is remembered even when the file does not exist yet, so the first save creates
        /// it. Existing items are cleared and the deserialized ones are added one at a time into
        /// the same collection instead of swapping the instance.
        /// </summary>
        public void LoadBookmarksFromFile(String filename)
        {
            this.filename = filename;
            if (!File.Exists(filename))
            {
                return;
            }
            
            FileStream reader = File.OpenRead(filename);
            XmlSerializer deserializer = new XmlSerializer(typeof(ObservableCollection<Bookmark>));

            bookmarkList.Clear();
            ObservableCollection<Bookmark> newBookmarks =
                (ObservableCollection<Bookmark>) deserializer.Deserialize(reader);
            foreach (Bookmark b in newBookmarks)
            {
                bookmarkList.Add(b);
            }

            reader.Close();
        }

        private void CreateBookmarkAndSave(Bookmark b)
        {
            bookmarkList.Add(b);
            SaveBookmarks();
        }

        private void RemoveBookmarkAndSave(Bookmark b)
        {
            bookmarkList.Remove(b);
            SaveBookmarks();
        }

        /// <summary>
        /// File.Create truncates an existing file, so the complete list is written on every save
        /// rather than appended.
        /// </summary>
        private void SaveBookmarks()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Bookmark>));
            Stream fs = File.Create(filename);
            
                serializer.Serialize(fs, this.bookmarkList);
            fs.Close();
        }

        /// <summary>
        /// Null is ignored. If the bookmark came from a different renderer class, the current
        /// renderer is disposed and a new one is built from the stored type name with the device
        /// context as its constructor argument; the remaining settings are then applied to that new
        /// renderer.
        /// </summary>
        public void RestoreBookmark(Bookmark bookmarkToRestore)
        {
            if (bookmarkToRestore == null)
            {
                return;
            }
            

            if (this.renderInfo.Renderer.GetType().AssemblyQualifiedName != bookmarkToRestore.RenderType)
            {
                Type t = Type.GetType(bookmarkToRestore.RenderType);
                renderInfo.Renderer.Dispose();
                renderInfo.Renderer = (PatternRenderer)Activator.CreateInstance(t, renderInfo.DeviceContext);
            }

            this.renderInfo.Renderer.Camera.Translation = bookmarkToRestore.CameraTranslation;
            this.renderInfo.Renderer.Camera.Scale = bookmarkToRestore.CameraScale;
            this.renderInfo.Renderer.TextureHandler.UseTextureAspectRatio = bookmarkToRestore.AspectRatio;


            CSPatternRenderer cs = renderInfo.Renderer as CSPatternRenderer;
            if (cs != null)
            {
                cs.HLimit = bookmarkToRestore.HBound;
                cs.LLimit = bookmarkToRestore.LBound;
                cs.HLimit = bookmarkToRestore.HBound; // again: it is refused at or below the lower limit it had
                cs.UseRenderLimits = bookmarkToRestore.Boundaries;
            }
            // Iterations are copied only when the renderer is not a CSPatternRenderer or the
            // bookmark had limits switched off; with limits on, the stored count is not applied.
            if ((cs == null) || (!bookmarkToRestore.Boundaries))
            {
                this.renderInfo.Renderer.Iterations = bookmarkToRestore.Iterations;
            }

            MaskableTextureHandler maskHandler = renderInfo.Renderer.TextureHandler as MaskableTextureHandler;
            if (maskHandler != null)
            {
                maskHandler.UseShapeMask = bookmarkToRestore.UseMask;
            }

            var multiModeParam = renderInfo.Renderer as IMultiModeRenderer;
            if (multiModeParam != null)
            {
                multiModeParam.Mode = bookmarkToRestore.Mode;
                multiModeParam.PivotStrategy = bookmarkToRestore.PivotStrategy;
            }

            //create uri
            Uri selectedImagePath = bookmarkToRestore.ImageUri == null ? null : new Uri((new Uri(Directory.GetCurrentDirectory())), 
                new Uri(bookmarkToRestore.ImageUri, UriKind.Relative));
            // valid uri
            if (selectedImagePath != null && System.IO.File.Exists(selectedImagePath.LocalPath))
            {
                //read file to stream (copy to memory).
                FileStream fs = System.IO.File.Open(selectedImagePath.LocalPath, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read);
                // The stored path was made with MakeRelativeUri against the current directory
                // without a trailing separator, so it carries the directory's own name: C:\app and
                // C:\app\saveImages\a.png give app/saveImages/a.png, and resolving that against
                // the same base returns the same file. The image is copied into memory so the file
                // can be closed before the handler receives the stream.
                System.IO.MemoryStream imageStream = new System.IO.MemoryStream();
                fs.CopyTo(imageStream);
                fs.Close();
                renderInfo.Renderer.TextureHandler.SetTexture(imageStream);
            }
            // Reached whether or not an image was loaded; a null path or a missing file keeps the
            // current texture. Listeners are notified last, after every setting is in place.
            this.renderInfo.Renderer.TextureHandler.UseAlphaChannel = bookmarkToRestore.AlphaEnable;
            renderInfo.InvokeRenderStatusChanged();
        }

        /// <summary>
        /// Picks a random file name under saveImages, retrying until one is unused, and writes the
        /// current texture stream there. The position is reset to 0 before copying so the whole
        /// image is written, and again afterwards so later readers start at the beginning.
        /// </summary>
        public void CreateBookmark(String name, bool storeImage = true)
        {
            if (!Directory.Exists("saveImages"))
            {
                Directory.CreateDirectory("saveImages");
            }

            String saveFilename;

            do
            {
                saveFilename = "saveImages/" + System.IO.Path.GetRandomFileName() + ".png";
            } while (System.IO.File.Exists(saveFilename));
                
            System.IO.FileStream imageFile = System.IO.File.Create(saveFilename);
            renderInfo.Renderer.TextureHandler.TextureStream.Position = 0;
            renderInfo.Renderer.TextureHandler.TextureStream.CopyTo(imageFile);
            renderInfo.Renderer.TextureHandler.TextureStream.Position = 0;
            imageFile.Close();

            string relativepath = null;
            // Without storeImage the path stays null, so restoring this bookmark leaves whatever
            // texture is loaded at that time.
            if (storeImage)
            {
                var file = new FileInfo(saveFilename);
                Uri uri = new Uri(file.FullName);
                Uri root = new Uri(Directory.GetCurrentDirectory());
                Uri relative = root.MakeRelativeUri(uri);
                relativepath = relative.OriginalString;
            }

            var bookmark = this.CreateBookmark(name, relativepath);
            this.CreateBookmarkAndSave(bookmark);
        }

        /// <summary>
        /// The image is deleted only if its path contains saveImages and the file exists, so images
        /// stored elsewhere are left alone. Removal uses default equality, which for Bookmark is
        /// reference equality, so the argument must be the instance held in BookmarkList.
        /// </summary>
        public void DeleteBookmark(Bookmark currentBookmark)
        {
            if (currentBookmark.ImageUri != null)
            {
                string imagePath = new Uri(new Uri(Directory.GetCurrentDirectory()), currentBookmark.ImageUri).LocalPath;
                if (currentBookmark.ImageUri.Contains("saveImages") &&
                    System.IO.File.Exists(imagePath))
                {
                    File.Delete(imagePath);
                }
            }

            this.RemoveBookmarkAndSave(currentBookmark);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Snapshots the live renderer into a new Bookmark without adding it to the list. Values a
        /// renderer or texture handler does not support fall back to 0 or false; a renderer that is
        /// not a CSPatternRenderer yields LBound and HBound 0 and Boundaries false.
        /// </summary>
        private Bookmark CreateBookmark(String name, string path)
        {
            CSPatternRenderer csPatternRenderer = this.renderInfo.Renderer as CSPatternRenderer;
            IMultiModeRenderer multiMode = this.renderInfo.Renderer as IMultiModeRenderer;

            MaskableTextureHandler maskHandler = this.renderInfo.Renderer.TextureHandler as MaskableTextureHandler;
            Bookmark bookmark = new Bookmark
            {
                Title = name,
                CameraTranslation = this.renderInfo.Renderer.Camera.Translation,
                CameraScale = this.renderInfo.Renderer.Camera.Scale,
                Iterations = this.renderInfo.Renderer.Iterations,
                AspectRatio = (this.renderInfo.Renderer.TextureHandler.UseTextureAspectRatio),
                LBound = csPatternRenderer != null ? csPatternRenderer.LLimit : 0,
                HBound = csPatternRenderer != null ? csPatternRenderer.HLimit : 0,
                Boundaries = csPatternRenderer == null ? false : csPatternRenderer.UseRenderLimits,
                ImageUri = path,
                UseMask = maskHandler == null ? false : maskHandler.UseShapeMask,
                Mode = multiMode == null ? 0 : multiMode.Mode,
                PivotStrategy = multiMode == null ? 0 : multiMode.PivotStrategy,
                RenderType = this.renderInfo.Renderer.GetType().AssemblyQualifiedName,
                AlphaEnable = this.renderInfo.Renderer.TextureHandler.UseAlphaChannel
            };

            return bookmark;
        }
        #endregion
    }
}
