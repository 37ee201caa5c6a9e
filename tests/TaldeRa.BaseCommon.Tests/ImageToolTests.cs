/*
 * Exercises ImageTool on real image files and in-memory bitmaps. Areas covered are watermarking
 * with Mark, thumbnail files from MakeSmallImage, opacity, colour and size changes, rotation and
 * the TIFF resolution change. xUnit builds a new instance for each test, so each test gets its own
 * temporary folder, made in the constructor and deleted with its contents in Dispose. The helpers
 * make solid-colour bitmaps, save them as PNG files and read single pixels back for ARGB
 * comparison.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class ImageToolTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps other runs from sharing files with this one.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "img" + Guid.NewGuid().ToString("N"));

        public ImageToolTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static Bitmap Filled(int width, int height, Color color)
        {
            var bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        /// <summary>
        /// Disposes the image after saving, so callers hand over a bitmap they no longer need and
        /// keep only its path.
        /// </summary>
        private string Save(Image image, string name)
        {
            string path = Path.Combine(dir, name);
            image.Save(path, ImageFormat.Png);
            image.Dispose();
            return path;
        }

        /// <summary>
        /// Opens, reads and disposes at once so the file is not left locked for later writes.
        /// </summary>
        private static Color PixelOf(string path, int x, int y)
        {
            using (var bmp = new Bitmap(path))
                return bmp.GetPixel(x, y);
        }

        private static void AssertSameColor(Color expected, Color actual)
        {
            // Comparing ToArgb avoids Color equality, which also compares names, so Color.Red
            // matches a pixel read back as red.
            Assert.Equal(expected.ToArgb(), actual.ToArgb());
        }

        /// <summary>
        /// A 2x2 greyscale TIFF carrying XResolution (282) and YResolution (283) as 72/1.
        /// </summary>
        private byte[] TiffWithResolution()
        {
            // Builds the file in memory: an 8-byte header, a directory of twelve 12-byte entries
            // from byte 8, then the two resolution values and the 4 pixel bytes.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[] { 0x49, 0x49, 42, 0 });
            w.Write(8);
            ushort[][] entries =
            {
                new ushort[] { 256, 3, 2 }, new ushort[] { 257, 3, 2 }, new ushort[] { 258, 3, 8 },
                new ushort[] { 259, 3, 1 }, new ushort[] { 262, 3, 1 }, new ushort[] { 273, 4, 0 },
                new ushort[] { 277, 3, 1 }, new ushort[] { 278, 3, 2 }, new ushort[] { 279, 4, 4 },
                new ushort[] { 282, 5, 0 }, new ushort[] { 283, 5, 0 }, new ushort[] { 296, 3, 2 }
            };
            // Data follows the directory: 8 for the header, 2 for the entry count, 12 per entry
            // and 4 for the next-directory offset, so 8 + 2 + 12 × 12 + 4 = 158.
            int dataStart = 8 + 2 + entries.Length * 12 + 4;
            w.Write((ushort)entries.Length);
            foreach (ushort[] e in entries)
            {
                w.Write(e[0]);
                w.Write(e[1]);
                w.Write(1);
                // The strip offset points past the two 8-byte resolution values to the pixels at
                // dataStart + 16, while XResolution sits at dataStart and YResolution at dataStart
                // + 8. Two-byte values are padded to four bytes.
                if (e[0] == 273) w.Write(dataStart + 16);
                else if (e[0] == 282) w.Write(dataStart);
                else if (e[0] == 283) w.Write(dataStart + 8);
                else if (e[1] == 3) { w.Write(e[2]); w.Write((ushort)0); }
                else w.Write((int)e[2]);
            }
            // A zero next-directory offset ends the chain; each resolution is then written as
            // numerator 72 and denominator 1.
            w.Write(0);
            w.Write(72); w.Write(1);
            w.Write(72); w.Write(1);
            w.Write(new byte[] { 0, 255, 255, 0 });
            return ms.ToArray();
        }

        [Fact]
        public void Mark_DrawsTheMarkAtTheComputedPlace_WithPixelOrPercentSpacing()
        {
            string src = Save(Filled(100, 80, Color.White), "src.png");
            string mark = Save(Filled(10, 10, Color.Red), "mark.png");
            string outPixel = Path.Combine(dir, "pixel.png");

            // Spacing 5 and 6 places the 10x10 mark against the bottom-right corner of the 100x80
            // image. x runs from 100 - 5 - 10 = 85 to 94 and y from 80 - 6 - 10 = 64 to 73, which
            // the four pixel checks test from inside and outside.
            Assert.True(ImageTool.Mark(src, mark, outPixel, 5, 6, 100));

            AssertSameColor(Color.Red, PixelOf(outPixel, 85, 64));
            AssertSameColor(Color.Red, PixelOf(outPixel, 94, 73));
            AssertSameColor(Color.White, PixelOf(outPixel, 84, 64));
            AssertSameColor(Color.White, PixelOf(outPixel, 95, 74));

            string wide = Save(Filled(200, 100, Color.White), "wide.png");
            string wideMark = Save(Filled(20, 10, Color.Blue), "widemark.png");
            string outPercent = Path.Combine(dir, "percent.png");

            // Here the mark ends up larger than its 20x10 source: the blue checks span x 141 to
            // 178 and y 71 to 88, with white just left of and below it. The points lie a pixel
            // inside the edges, where scaling may blend colours.
            Assert.True(ImageTool.Mark(wide, wideMark, outPercent, 10, 10, 20, 100));

            AssertSameColor(Color.Blue, PixelOf(outPercent, 141, 71));
            AssertSameColor(Color.Blue, PixelOf(outPercent, 178, 88));
            AssertSameColor(Color.White, PixelOf(outPercent, 138, 71));
            AssertSameColor(Color.White, PixelOf(outPercent, 141, 91));

            string jpeg = Path.Combine(dir, "src.jpeg");
            Filled(100, 80, Color.White).Save(jpeg, ImageFormat.Jpeg);
            // A JPEG source must give a JPEG output, checked by the raw format GUID rather than
            // the extension.
            Assert.True(ImageTool.Mark(jpeg, mark, Path.Combine(dir, "marked.jpeg"), 5, 6, 100));
            using (var image = Image.FromFile(Path.Combine(dir, "marked.jpeg")))
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
        }

        [Fact]
        public void MarkAndMakeSmallImage_WithAMissingFile_ReturnFalse()
        {
            string src = Save(Filled(10, 10, Color.White), "src.png");
            string missing = Path.Combine(dir, "missing.png");

            // A missing mark or source file makes each overload return false instead of throwing.
            Assert.False(ImageTool.Mark(src, missing, Path.Combine(dir, "o1.png"), 1, 1, 100));
            Assert.False(ImageTool.Mark(src, missing, Path.Combine(dir, "o2.png"), 1, 1, 10, 100));
            Assert.False(ImageTool.MakeSmallImage(missing, Path.Combine(dir, "o3.jpg"), new Size(5, 5)));
            Assert.False(ImageTool.MakeSmallImage(missing, Path.Combine(dir, "o4.jpg"), 5, ImageTool.LimitSideMode.Auto));
        }

        [Fact]
        public void MakeSmallImage_WritesAJpegOfTheAskedSize_OrWithTheLongestSideLimited()
        {
            string src = Save(Filled(200, 100, Color.Green), "big.png");
            string tall = Save(Filled(50, 120, Color.Green), "tall.png");

            string sized = Path.Combine(dir, "sized.jpg");
            // A fixed Size is used as given: 200x100 becomes 40x30 even though the ratio changes.
            Assert.True(ImageTool.MakeSmallImage(src, sized, new Size(40, 30)));
            string quality = Path.Combine(dir, "quality.jpg");
            Assert.True(ImageTool.MakeSmallImage(src, quality, new Size(20, 10), 90));
            string width = Path.Combine(dir, "width.jpg");
            // Limiting one side keeps the ratio. Width 50 gives 50x25 and Height 50 gives 100x50,
            // while Auto limits the longer side, so the 50x120 source at 60 becomes 25x60.
            Assert.True(ImageTool.MakeSmallImage(src, width, 50, ImageTool.LimitSideMode.Width));
            string height = Path.Combine(dir, "height.jpg");
            Assert.True(ImageTool.MakeSmallImage(src, height, 50, ImageTool.LimitSideMode.Height, 80));
            string auto = Path.Combine(dir, "auto.jpg");
            Assert.True(ImageTool.MakeSmallImage(tall, auto, 60, ImageTool.LimitSideMode.Auto));

            foreach (var expected in new[] { Tuple.Create(sized, 40, 30), Tuple.Create(quality, 20, 10),
                Tuple.Create(width, 50, 25), Tuple.Create(height, 100, 50), Tuple.Create(auto, 25, 60) })
            {
                using (var image = Image.FromFile(expected.Item1))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                    Assert.Equal(new Size(expected.Item2, expected.Item3), image.Size);
                }
            }
        }

        [Fact]
        public void MakeSmallImage_WithASourceWithinTheLimit_CopiesItAsIs()
        {
            string src = Save(Filled(30, 20, Color.Green), "small.png");

            // A 30x20 source already fits a limit of 30 in every mode, so the file is copied byte
            // for byte, replacing the 'old' text, and stays a PNG.
            foreach (ImageTool.LimitSideMode mode in Enum.GetValues(typeof(ImageTool.LimitSideMode)))
            {
                string copy = Path.Combine(dir, "copy" + mode + ".png");
                File.WriteAllText(copy, "old");
                Assert.True(ImageTool.MakeSmallImage(src, copy, 30, mode));
                Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(copy));
            }
            string tall = Save(Filled(20, 30, Color.Green), "smalltall.png");
            // The same holds for a 20x30 source in Auto mode with the extra number argument.
            Assert.True(ImageTool.MakeSmallImage(tall, Path.Combine(dir, "copytall.png"), 30, ImageTool.LimitSideMode.Auto, 90));
            Assert.Equal(File.ReadAllBytes(tall), File.ReadAllBytes(Path.Combine(dir, "copytall.png")));
        }

        [Fact]
        public void InMemoryChanges_GiveTheNewSizeAndTheAlphaOrColoursEachSets()
        {
            using (Bitmap red = Filled(20, 10, Color.Red))
            {
                // Passing 2 halves each side, 20x10 to 10x5, here and in the later calls that take
                // it.
                using (Image thumb = ImageTool.GetThumbnailImage(red, 2))
                    Assert.Equal(new Size(10, 5), thumb.Size);

                using (Bitmap colour = ImageTool.ChangeOpacityColor(red, Color.White, 2))
                {
                    Assert.Equal(new Size(10, 5), colour.Size);
                    AssertSameColor(Color.Red, colour.GetPixel(5, 2));
                }
                // Passing the image's own colour makes those pixels fully transparent.
                using (Bitmap removed = ImageTool.ChangeOpacityColor(red, Color.Red))
                    Assert.Equal(0, removed.GetPixel(5, 5).A);

                // Opacity 0.5 gives an alpha near 128 (checked within 120 to 135) while the red
                // channel stays full, at the asked 30x40 size.
                using (Bitmap sized = ImageTool.ChangeOpacityWidthHeight(red, 30, 40, 0.5f))
                {
                    Assert.Equal(new Size(30, 40), sized.Size);
                    Assert.InRange(sized.GetPixel(15, 20).A, 120, 135);
                    Assert.InRange(sized.GetPixel(15, 20).R, 250, 255);
                }

                using (Bitmap copy = ImageTool.ChangeOpacity255(red, 255, 2))
                {
                    Assert.Equal(new Size(10, 5), copy.Size);
                    Assert.Equal(PixelFormat.Format32bppArgb, copy.PixelFormat);
                    AssertSameColor(Color.Red, copy.GetPixel(4, 2));
                }
            }

            using (Bitmap half = Filled(4, 2, Color.White))
            {
                half.SetPixel(0, 0, Color.Black);
                // With 1, the black pixel at (0,0) comes out opaque white and the white pixel
                // beside it fully transparent.
                using (Bitmap filtered = ImageTool.ChangeOpacity255(half, 1))
                {
                    AssertSameColor(Color.FromArgb(255, 255, 255, 255), filtered.GetPixel(0, 0));
                    Assert.Equal(0, filtered.GetPixel(1, 0).A);
                }
            }

            // 0.5 and 2 halve both the size and the alpha while the blue channel stays near 255.
            Bitmap faded = ImageTool.ChangeOpacity(Filled(20, 10, Color.Blue), 0.5f, 2);
            Assert.Equal(new Size(10, 5), faded.Size);
            Assert.InRange(faded.GetPixel(5, 2).A, 120, 135);
            Assert.InRange(faded.GetPixel(5, 2).B, 250, 255);
        }

        [Fact]
        public void Rotate_DrawsTheImageTurned_AndGivesTheBoundingBoxOfARotation()
        {
            using (Bitmap image = Filled(20, 20, Color.White))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.FillRectangle(Brushes.Red, 0, 0, 10, 20);

                // With the left half red and the right half white, turning 180 degrees about the
                // corner moves red to the right, and 90 degrees moves it along the top.
                using (Image turned = ImageTool.GetRotateImage(image, Point.Empty, 180))
                {
                    AssertSameColor(Color.White, ((Bitmap)turned).GetPixel(3, 10));
                    AssertSameColor(Color.Red, ((Bitmap)turned).GetPixel(16, 10));
                }
                using (Image quarter = ImageTool.GetRotateImage(image, Point.Empty, 90))
                {
                    AssertSameColor(Color.Red, ((Bitmap)quarter).GetPixel(10, 3));
                    AssertSameColor(Color.White, ((Bitmap)quarter).GetPixel(10, 16));
                }

                // DrawRotate changes the given bitmap in place instead of returning a new one.
                ImageTool.DrawRotate(image, new Point(0, 0), 180);

                AssertSameColor(Color.White, image.GetPixel(3, 10));
                AssertSameColor(Color.Red, image.GetPixel(16, 10));

                ImageTool.DrawRotate(image, new Point(0, 0), 45);

                // After a further 45-degree turn the corner pixel is transparent and the centre
                // stays opaque.
                Assert.Equal(0, image.GetPixel(0, 0).A);
                Assert.Equal(255, image.GetPixel(10, 10).A);
            }

            // The box of a 100x50 rectangle turned 90 degrees is 50x100. At 45 degrees each side
            // is (100 + 50) × 0.7071 ≈ 106.07, giving 106.
            Assert.Equal(new Rectangle(0, 0, 50, 100), ImageTool.GetRotateRectangle(100, 50, 90));
            Assert.Equal(new Rectangle(0, 0, 106, 106), ImageTool.GetRotateRectangle(100, 50, 45));
        }

        [Fact]
        public void TiffDPI_SetsTheResolutionTagsTo600()
        {
            string path = Path.Combine(dir, "scan.tif");
            File.WriteAllBytes(path, TiffWithResolution());

            using (Bitmap tiff = ImageTool.TiffDPI(path))
            {
                Assert.Equal(600f, tiff.HorizontalResolution);
                // Resolution values are rationals, with bytes 0 to 3 holding the numerator and 4
                // to 7 the denominator, so 600/1 replaces the file's 72/1.
                Assert.Equal(600, BitConverter.ToInt32(tiff.GetPropertyItem(282).Value, 0));
                Assert.Equal(1, BitConverter.ToInt32(tiff.GetPropertyItem(283).Value, 4));
                Assert.Equal(600, BitConverter.ToInt32(tiff.GetPropertyItem(283).Value, 0));
            }
        }
    }
}
