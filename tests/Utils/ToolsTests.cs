/*
 * Checks path and name helpers, saving and loading bitmaps, duplicate finding, conversion of lists
 * to DataTable, and CancellationProgressToken. Tests that touch the file system use temp paths and
 * delete what they create.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class ToolsTests
    {
        /// <summary>
        /// Age is a nullable int, so the table test can check which column type a nullable property
        /// becomes.
        /// </summary>
        public class Row
        {
            public string Name { get; set; }
            public int? Age { get; set; }
        }

        [Fact]
        public void HelperPathsAndNames()
        {
            // Quotes are added only when the string contains a space, and null becomes an empty
            // string.
            Assert.Equal("\"a b\"", Helper.AddQuotesIfRequired("a b"));
            Assert.Equal("ab", Helper.AddQuotesIfRequired("ab"));
            Assert.Equal("", Helper.AddQuotesIfRequired(null));
            // "abc" has no invalid character and gives -3. The NUL character in "a\0c" is reported
            // at position 1.
            Assert.Equal(-3, Helper.GetInvalidPathCharPosition("abc"));
            Assert.Equal(1, Helper.GetInvalidPathCharPosition("a\0c"));
            Assert.Null(Helper.Combine("a", ""));
            // A GUID makes the directory name unique. The test deletes the directory after
            // checking that it was created.
            string dir = Helper.CombineIfNotCreate(Path.GetTempPath(), "jtools" + Guid.NewGuid().ToString("N"));
            Assert.True(Directory.Exists(dir));
            Directory.Delete(dir);
            // The name is six two-digit fields joined by the given separator, followed by two or
            // three digits of milliseconds.
            Assert.Matches(@"^\d\d-\d\d-\d\d-\d\d-\d\d-\d\d-\d{2,3}$", Helper.GenerateNameFromDateTime('-'));
        }

        [Fact]
        public void BitmapSavedAndLoadedKeepsItsPixels()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The pixel is set at the far corner (2,1), so a loader that flipped or cropped
                // the image would read back different channels.
                using (var bmp = new Bitmap(3, 2))
                {
                    bmp.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
                    Assert.True(Helper.SaveBmpToFile(bmp, path));
                }
                using (Bitmap back = Helper.GetBmpFromFile(path))
                {
                    Assert.Equal(new Size(3, 2), back.Size);
                    Color c = back.GetPixel(2, 1);
                    Assert.Equal(new[] { 10, 20, 30 }, new int[] { c.R, c.G, c.B });
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IndexedBitmapLoadedKeepsItsPalette()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The bitmap uses an 8-bit palette, and its pixel (0,0) is expected to show
                // palette entry 0 after loading, so the loader must keep the palette.
                using (var bmp = new Bitmap(2, 1, PixelFormat.Format8bppIndexed))
                {
                    ColorPalette pal = bmp.Palette;
                    pal.Entries[0] = Color.FromArgb(255, 200, 10, 20);
                    bmp.Palette = pal;
                    bmp.Save(path, ImageFormat.Bmp);
                }
                using (Bitmap back = Helper.GetBmpFromFile(path))
                    Assert.Equal(Color.FromArgb(255, 200, 10, 20).ToArgb(), back.GetPixel(0, 0).ToArgb());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DuplicatesTablesAndCancellation()
        {
            // The hash lowercases the string, so strings that the comparer treats as equal also
            // hash alike.
            var noCase = new GenericEqualityComparer<string>((a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase), s => s.ToLowerInvariant().GetHashCode());
            // The first "a" is not a duplicate. "A" is the first repeat, and the later "a" adds
            // nothing new, so "A" is reported just once.
            Assert.Equal(new[] { "A" }, ExtensionMethods.FindDuplicates(new[] { "a", "b", "A", "a" }, noCase).ToArray());

            var table = ExtensionMethods.ToDataTable(new List<Row> { new Row { Name = "x", Age = 4 } });
            Assert.Equal("Row", table.TableName);
            // The table is named after the element type, and the int? property becomes a plain int
            // column.
            Assert.Equal(typeof(int), table.Columns["Age"].DataType);
            Assert.Equal(4, table.Rows[0]["Age"]);

            var token = new CancellationProgressToken();
            object seen = null;
            token.ProgressEvent += o => seen = o;
            // ProgressStep passes its argument to ProgressEvent handlers, so seen holds the boxed
            // 7.
            token.ProgressStep(7);
            Assert.Equal(7, seen);
            Assert.False(token.IsCancelationRequested());
            token.Cancellate();
            Assert.True(token.IsCancelationRequested());
        }
    }
}
