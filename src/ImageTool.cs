/*
 * Static image helpers built on System.Drawing (GDI+). They stamp a watermark onto an image file,
 * write a resized copy of a file, make scaled, faded or recoloured in-memory copies, rotate
 * images, and set a bitmap's resolution to 600 dpi. The Mark methods return false instead of
 * throwing when loading, drawing or saving fails. The MakeSmallImage overloads return false when
 * loading, resizing or saving fails. Every resizing path ends in the private MakeSmallImage(Image,
 * ...), which takes ownership of the loaded image and disposes it. Methods that return an Image or
 * Bitmap hand it to the caller to dispose, and some of them also dispose the image passed in.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System;

namespace TaldeRa.BaseCommon
{
    /// <summary>
    /// Holds only static methods and the nested LimitSideMode enum; with no fields, calls do not
    /// depend on one another or on call order.
    /// </summary>
    public  class ImageTool
    {
        #region  给图片添加水印
        /// <summary>
        ///  放至 右边、下边
        /// </summary>
        /// <param name="srcPicFileFullName">原始图片文件路径和名称</param>
        /// <param name="markPicFileFullName">水印图片文件路径和名称</param>
        /// <param name="outPicFileFullName">输出含水印图片路径和名称</param>
        /// <param name="rightSpace">离右边的距离</param>
        /// <param name="bottomSpace">离下部的距离</param>
        /// <param name="lucencyPercent">水印透明度 0--100 .0为完全透明，100为完全不透明。</param>
        public static bool Mark(string srcPicFileFullName, string markPicFileFullName, string outPicFileFullName, int rightSpace, int bottomSpace, int lucencyPercent)
        {
            //内存图片
            bool isn = false;
            // The three GDI+ objects are declared before the try so the finally block can reach
            // whichever of them were created before a failure.
            System.Drawing.Image img = null;
            //水印图片
            System.Drawing.Image mark = null;
            //画板
            Graphics g = null;
            #region
            try
            {
                //打开需要打印的图片
                img = System.Drawing.Image.FromFile(srcPicFileFullName);
                //打开水印图片
                mark = System.Drawing.Image.FromFile(markPicFileFullName);
                //获取画板
                g = System.Drawing.Graphics.FromImage(img);
                //按坐标轴计算偏移位置，下面是 右边、下边
                //偏移左边 img.Width - rightSpace - mark.Width
                //偏移上边 img.Height - bottomSpace - mark.Height

                int xpos = img.Width - rightSpace - mark.Width;
                // The watermark's bottom-right corner sits rightSpace and bottomSpace pixels
                // inside the source's bottom-right corner. Example: an 800x600 source, a 100x50
                // mark and spaces of 10 give xpos 800-10-100 = 690 and ypos 600-10-50 = 540. If
                // the mark is larger than the source, the values go negative and the part left of
                // or above the canvas is not drawn.
                int ypos = img.Height - bottomSpace - mark.Height;
                // This is the identity colour matrix except for the alpha-scale entry. Red, green
                // and blue pass through unchanged, and each pixel's alpha is multiplied by
                // lucencyPercent/100, so for 40 an opaque watermark pixel is drawn at alpha 0.4.
                // The cast to float comes before the division so that 40/100 does not become
                // integer 0.
                float[][] nArray ={ 
									  new float[] {1, 0, 0, 0, 0},
									  new float[] {0, 1, 0, 0, 0},
									  new float[] {0, 0, 1, 0, 0},
									  new float[] {0, 0, 0, ((float)lucencyPercent) / 100F, 0},
									  new float[] {0, 0, 0, 0, 1}};
                //定义透明图片
                ColorMatrix colorMatrix = new ColorMatrix(nArray);
                //设置透明的属性
                ImageAttributes imgAttributes = new ImageAttributes();
                // ColorAdjustType.Bitmap applies the matrix to bitmap drawing, which is how the
                // mark is drawn on the next line.
                imgAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                // Draws the whole mark at its own pixel size with the alpha scaling applied,
                // blending it into img in place.
                g.DrawImage(mark, new Rectangle(xpos, ypos, mark.Width, mark.Height), 0, 0, mark.Width, mark.Height, GraphicsUnit.Pixel, imgAttributes);//加透明生成 

                string[] tmpStr ={ ".jpg", ".gif", ".png", ".bmp", ".tiff", ".wmf", ".ico" };
                FileInfo file = new FileInfo(srcPicFileFullName);

                ImageFormat format = ImageFormat.Gif;
                // The output format follows the source file's extension, not the output name. Any
                // extension missing from the switch falls back to GIF.
                switch (file.Extension.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        format = ImageFormat.Jpeg;
                        break;
                    case ".gif":
                        format = ImageFormat.Gif;
                        break;
                    case ".png":
                        format = ImageFormat.Png;
                        break;
                    case ".bmp":
                        format = ImageFormat.Bmp;
                        break;
                    case ".tif":
                    case ".tiff":
                        format = ImageFormat.Tiff;
                        break;
                    case ".wmf":
                        format = ImageFormat.Wmf;
                        break;
                    case ".ico":
                        format = ImageFormat.Icon;
                        break;
                }
                //保存到内存中
                MemoryStream ms = new MemoryStream();
                // Image.FromFile keeps the source file locked until the image is disposed. The
                // result is therefore encoded to memory first, and img is disposed before the
                // output file is opened. This lets outPicFileFullName be the same path as the
                // source.
                img.Save(ms, format);
                byte[] nbytes = ms.ToArray();
                //强将释放空间
                img.Dispose();
                mark.Dispose();
                g.Dispose();
                //写图片并保存地址 
                FileStream fs = null;
                // FileMode.Create replaces an existing output file or creates a new one; the bytes
                // written are the ones already encoded in nbytes.
                fs = new System.IO.FileStream(outPicFileFullName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                if (fs != null)
                {
                    using (fs)
                        fs.Write(nbytes, 0, nbytes.Length);
                }
                // true is set only after the output file has been written. Any exception from
                // loading, drawing, encoding or writing lands in the catch and yields false, and
                // no detail is kept.
                isn = true;
            }
            catch
            {
                isn = false;
            }
            #endregion
            finally
            {
                // Dispose is called a second time here on objects already disposed in the success
                // path. Any of the three may still be null if loading failed, so each is disposed
                // only when set.
                try
                {
                    mark?.Dispose();
                    img?.Dispose();
                    g?.Dispose();
                }
                catch { }
            }
            return isn;
        }

        /// <summary>
        /// 放至 右边、下边
        /// </summary>
        /// <param name="srcPicFileFullName">原始图片文件路径和名称</param>
        /// <param name="markPicFileFullName">水印图片文件路径和名称</param>
        /// <param name="outPicFileFullName">输出含水印图片路径和名称</param>
        /// <param name="rightSpacePercent">离右边的距离 0-100</param>
        /// <param name="bottomSpacePercnet">离下部的距离 0-100</param>
            /// <param name="maskWidthSizePercent">水印宽度占原图宽度的比例 0-100</param>
        /// <param name="lucencyPercent">水印透明度 0--100 .0为完全透明，100为完全不透明。</param>
        public static bool Mark(string srcPicFileFullName, string markPicFileFullName, string outPicFileFullName, int rightSpacePercent, int bottomSpacePercnet, int maskWidthSizePercent, int lucencyPercent)
        {
            //内存图片
            bool isn = false;
            System.Drawing.Image img = null;
            //水印图片
            System.Drawing.Image mark = null;
            //画板
            Graphics g = null;
            #region
            try
            {
                //打开需要打印的图片
                img = System.Drawing.Image.FromFile(srcPicFileFullName);
                //打开水印图片
                mark = System.Drawing.Image.FromFile(markPicFileFullName);
                //获取画板
                g = System.Drawing.Graphics.FromImage(img);
                //按坐标轴计算偏移位置，下面是 右边、下边

                int maskWidth = Convert.ToInt32(img.Width * ((float)maskWidthSizePercent / 100));
                // The watermark height keeps the mark's aspect ratio at the scaled width. Example:
                // a 1000x800 source, a 200x100 mark and maskWidthSizePercent 20 give maskWidth
                // 1000*0.20 = 200 and maskHeight 100*(200/200) = 100.
                int maskHeight = Convert.ToInt32(mark.Height * ((float)maskWidth / (float)mark.Width));
                // The margins are percentages of the source's own width and height. The watermark
                // size is added so that the subtraction below yields the mark's top-left corner.
                int rightSpace = Convert.ToInt32(img.Width * ((float)rightSpacePercent / 100)) + maskWidth;
                int bottomSpace = Convert.ToInt32(img.Height * ((float)bottomSpacePercnet / 100)) + maskHeight;

                // Continuing the example with rightSpacePercent 5 and bottomSpacePercnet 5:
                // rightSpace = 50+200 = 250 and bottomSpace = 40+100 = 140. The mark is drawn at
                // (750, 660) and ends 50 pixels from the right edge and 40 from the bottom.
                int xpos = img.Width - rightSpace;
                int ypos = img.Height - bottomSpace;
                float[][] nArray ={ 
									  new float[] {1, 0, 0, 0, 0},
									  new float[] {0, 1, 0, 0, 0},
									  new float[] {0, 0, 1, 0, 0},
									  new float[] {0, 0, 0, ((float)lucencyPercent) / 100F, 0},
									  new float[] {0, 0, 0, 0, 1}};
                //定义透明图片
                ColorMatrix colorMatrix = new ColorMatrix(nArray);
                //设置透明的属性
                ImageAttributes imgAttributes = new ImageAttributes();
                imgAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                // Unlike the fixed-offset overload, the destination rectangle is maskWidth by
                // maskHeight, so GDI+ scales the full mark into it while applying the alpha
                // matrix.
                g.DrawImage(mark, new Rectangle(xpos, ypos, maskWidth, maskHeight), 0, 0, mark.Width, mark.Height, GraphicsUnit.Pixel, imgAttributes);//加透明生成 

                string[] tmpStr ={ ".jpg", ".gif", ".png", ".bmp", ".tiff", ".wmf", ".ico" };
                FileInfo file = new FileInfo(srcPicFileFullName);

                // The output format follows the source file's extension, with the same mapping and
                // GIF fallback as the other Mark overload.
                ImageFormat format = ImageFormat.Gif;
                switch (file.Extension.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        format = ImageFormat.Jpeg;
                        break;
                    case ".gif":
                        format = ImageFormat.Gif;
                        break;
                    case ".png":
                        format = ImageFormat.Png;
                        break;
                    case ".bmp":
                        format = ImageFormat.Bmp;
                        break;
                    case ".tif":
                    case ".tiff":
                        format = ImageFormat.Tiff;
                        break;
                    case ".wmf":
                        format = ImageFormat.Wmf;
                        break;
                    case ".ico":
                        format = ImageFormat.Icon;
                        break;
                }
                //保存到内存中
                MemoryStream ms = new MemoryStream();
                // The result is encoded to memory and all three objects are disposed before the
                // output stream is opened, so the output may overwrite the locked source file.
                img.Save(ms, format);
                byte[] nbytes = ms.ToArray();
                //强将释放空间
                img.Dispose();
                mark.Dispose();
                g.Dispose();
                //写图片并保存地址 
                FileStream fs = null;
                fs = new System.IO.FileStream(outPicFileFullName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                if (fs != null)
                {
                    using (fs)
                        fs.Write(nbytes, 0, nbytes.Length);
                }
                isn = true;
            }
            catch
            {
                isn = false;
            }
            #endregion
            finally
            {
                try
                {
                    mark?.Dispose();
                    img?.Dispose();
                    g?.Dispose();
                }
                catch { }
            }
            return isn;
        }
        #endregion
        #region  生成小图
        /// <summary>
        /// 按照大小生成小图片
        /// </summary>
        /// <param name="srcFileFullName">原始图片文件路径和名称。</param>
        /// <param name="disFileFullName">要生成的小图片的路径和名称。</param>
        /// <param name="smallSize">要生成图片的大小</param>
        /// <returns>成功返回 true，否则返回 false。</returns>
        public static bool MakeSmallImage(string srcFileFullName, string disFileFullName, System.Drawing.Size smallSize)
        {
            // Loading happens here so that a missing or unreadable source returns false rather
            // than throwing.
            System.Drawing.Image srcImage = null;
            try
            {
                srcImage = System.Drawing.Image.FromFile(srcFileFullName);
            }
            catch
            {
                return false;
            }

            // Ownership of srcImage passes to the private overload, which disposes it in its
            // finally block; quality is fixed at 75 here.
            return MakeSmallImage(srcImage, disFileFullName, smallSize, 75);
        }

        /// <summary>
        /// 按照大小生成小图片
        /// </summary>
        /// <param name="srcFileFullName">原始图片文件路径和名称。</param>
        /// <param name="disFileFullName">要生成的小图片的路径和名称。</param>
        /// <param name="smallSize">要生成图片的大小</param>
        /// <param name="quality">生成的图片质量0--100</param>
        /// <returns>成功返回 true，否则返回 false。</returns>
        public static bool MakeSmallImage(string srcFileFullName, string disFileFullName, System.Drawing.Size smallSize, int quality)
        {
            System.Drawing.Image srcImage = null;
            try
            {
                // Same as the three-argument overload, except that the caller's quality value is
                // passed on to the JPEG encoder.
                srcImage = System.Drawing.Image.FromFile(srcFileFullName);
            }
            catch
            {
                return false;
            }
            return MakeSmallImage(srcImage, disFileFullName, smallSize, quality);
        }



        /// <summary>
        /// 限制边长生成图片
        /// </summary>
        /// <param name="srcFileFullName">原始图片文件路径和名称</param>
        /// <param name="disFileFullName">要生成的小图片的路径和名称。</param>
        /// <param name="maxSideLength">限制边的最大长度</param>
        /// <param name="limitMode">限制模式</param>
        /// <returns>成功返回 true，否则返回 false。</returns>
        public static bool MakeSmallImage(string srcFileFullName, string disFileFullName, int maxSideLength, LimitSideMode limitMode)
        {
            System.Drawing.Image srcImage = null;
            try
            {
                srcImage = System.Drawing.Image.FromFile(srcFileFullName);
            }
            catch
            {
                return false;
            }
            // zoomF is a decimal scale factor. It stays 1 unless the limited side is longer than
            // maxSideLength.
            decimal zoomF = 1;

            switch (limitMode)
            {
                case LimitSideMode.Width:
                    if (srcImage.Width > maxSideLength)
                    {
                        // Example: a 1600x1200 source with maxSideLength 800 gives zoomF 800/1600
                        // = 0.5 and a final size of 800x600.
                        zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Width;
                    }
                    else
                    { 
                        //不需生成小图，直接复制原图
                        srcImage.Dispose();
                        // When the limited side already fits, the source file is copied byte for
                        // byte, overwriting disFileFullName, with no re-encoding. This copy is
                        // outside any try, so a failing copy throws instead of returning false.
                        File.Copy(srcFileFullName, disFileFullName, true);
                        return true;
                    }         
                    break;
                case LimitSideMode.Height:
                    if (srcImage.Height > maxSideLength)
                    {
                        zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Height;
                    }
                    else
                    {
                        srcImage.Dispose();
                        File.Copy(srcFileFullName, disFileFullName, true);
                       return true;
                    }
                    break;
                case LimitSideMode.Auto: //如果宽度不小于高度，则当做Width模式来进行计算，否则当做Height模式。
                    // Auto limits the longer side, and a square image takes the width branch.
                    // Example: 600x900 with maxSideLength 450 uses the height branch, giving zoomF
                    // 0.5 and a 300x450 result.
                    if (srcImage.Width >= srcImage.Height)
                    {
                        if (srcImage.Width > maxSideLength)
                        {
                            zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Width;
                        }
                        else
                        {
                            srcImage.Dispose();
                            File.Copy(srcFileFullName, disFileFullName, true);
                            return true;
                        }
                    }
                    else
                    {
                        if (srcImage.Height > maxSideLength)
                        {
                            zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Height;
                        }
                        else
                        {
                            srcImage.Dispose();
                            File.Copy(srcFileFullName, disFileFullName, true);
                            return true;
                        }
                    }
            
                    break;

                // A LimitSideMode value outside the three cases leaves zoomF at 1, so the image is
                // re-encoded at its original size instead of being copied.
                default:
                    break;
            }

            // Convert.ToInt32 on a decimal rounds to the nearest integer, with halves going to the
            // even number: 333 * 0.5 = 166.5 becomes 166.
            System.Drawing.Size smallSize = new System.Drawing.Size(Convert.ToInt32(srcImage.Width * zoomF), Convert.ToInt32(srcImage.Height * zoomF));

            // The loaded image is handed on and disposed there, with quality fixed at 75.
            return MakeSmallImage(srcImage, disFileFullName, smallSize, 75);
        }

        /// <summary>
        /// 限制边长生成图片
        /// </summary>
        /// <param name="srcFileFullName">原始图片文件路径和名称</param>
        /// <param name="disFileFullName">要生成的小图片的路径和名称。</param>
        /// <param name="maxSideLength">限制边的最大长度</param>
        /// <param name="limitMode">限制模式</param>
        /// <param name="quality">生成的图片质量0--100</param>
        /// <returns>成功返回 true，否则返回 false。</returns>
        public static bool MakeSmallImage(string srcFileFullName, string disFileFullName, int maxSideLength, LimitSideMode limitMode, int quality)
        {
            System.Drawing.Image srcImage = null;
            try
            {
                srcImage = System.Drawing.Image.FromFile(srcFileFullName);
            }
            catch
            {
                return false;
            }
            decimal zoomF = 1;

            // Same side-limit and copy logic as the overload without quality; only the quality
            // passed to the encoder differs.
            switch (limitMode)
            {
                case LimitSideMode.Width:
                    if (srcImage.Width > maxSideLength)
                    {
                        zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Width;
                    }
                    else
                    {
                        //不需生成小图，直接复制原图
                        srcImage.Dispose();
                        File.Copy(srcFileFullName, disFileFullName, true);
                        return true;
                    }
                    break;
                case LimitSideMode.Height:
                    if (srcImage.Height > maxSideLength)
                    {
                        zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Height;
                    }
                    else
                    {
                        srcImage.Dispose();
                        File.Copy(srcFileFullName, disFileFullName, true);
                        return true;
                    }
                    break;
                case LimitSideMode.Auto: //如果宽度不小于高度，则当做Width模式来进行计算，否则当做Height模式。
                    if (srcImage.Width >= srcImage.Height)
                    {
                        if (srcImage.Width > maxSideLength)
                        {
                            zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Width;
                        }
                        else
                        {
                            srcImage.Dispose();
                            File.Copy(srcFileFullName, disFileFullName, true);
                            return true;
                        }
                    }
                    else
                    {
                        if (srcImage.Height > maxSideLength)
                        {
                            zoomF = Convert.ToDecimal(maxSideLength) / srcImage.Height;
                        }
                        else
                        {
                            srcImage.Dispose();
                            File.Copy(srcFileFullName, disFileFullName, true);
                            return true;
                        }
                    }

                    break;
                default:
                    break;
            }

            System.Drawing.Size smallSize = new System.Drawing.Size(Convert.ToInt32(srcImage.Width * zoomF), Convert.ToInt32(srcImage.Height * zoomF));

            // Ownership of srcImage passes on; the private overload disposes it whether saving
            // succeeds or fails.
            return MakeSmallImage(srcImage, disFileFullName, smallSize, quality);
        }

        /// <summary>
        /// 生成小图片
        /// </summary>
        /// <param name="srcImage">需要缩小的图片文件</param>
        /// <param name="disFileFullName">生成的小图片的路径和名称。</param>
        /// <param name="smallSize">要生成图片的大小</param>
        /// <param name="quality">生成的图片质量0--100</param>
        /// <returns>成功返回 true，否则返回 false。</returns>
        private static bool MakeSmallImage(System.Drawing.Image srcImage, string disFileFullName, System.Drawing.Size smallSize, int quality)
        {
            // This overload takes ownership of srcImage and disposes it on every path. It returns
            // true only when the bitmap has been saved; a failure in resizing, drawing or saving
            // gives false.
            bool isBool = true; //生成失败，则被置为false
            System.Drawing.Bitmap disBitmap = null;

            try
            {
                //保存原始图片的格式
                System.Drawing.Imaging.ImageFormat srcFormat = srcImage.RawFormat;

                //自定义大小初始化位图
                disBitmap = new Bitmap(srcImage, smallSize);

                // new Bitmap(srcImage, smallSize) already holds a scaled copy. The high-quality
                // settings apply to the redraw below, which paints the source over it with bicubic
                // interpolation.
                System.Drawing.Graphics graphics = Graphics.FromImage(disBitmap);
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                //任何图片文件，都用高质量方式进行重写
                graphics.DrawImage(srcImage, new Rectangle(0, 0, smallSize.Width, smallSize.Height), 0, 0, srcImage.Width, srcImage.Height, GraphicsUnit.Pixel);//源图片 未加透明 
                graphics.Dispose();

                // A single Quality parameter is set for the encoder, and the value is passed on as
                // given.
                EncoderParameters ep = new EncoderParameters();
                long[] qy = new long[1];
                qy[0] = quality;//设置生成的图片质量
                EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
                ep.Param[0] = eParam;
                try
                {
                    // Searches the installed encoders for the one whose FormatDescription is
                    // exactly "JPEG". When it is found, the output is JPEG regardless of the
                    // source format or the extension of disFileFullName. The source's RawFormat is
                    // used only when no such encoder exists, and in that case the quality
                    // parameter is not applied.
                    ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo jpegICIinfo = null;
                    for (int x = 0; x < arrayICI.Length; x++)
                    {
                        if (arrayICI[x].FormatDescription.Equals("JPEG"))
                        {
                            jpegICIinfo = arrayICI[x];
                            break;
                        }
                    }
                    if (jpegICIinfo != null)
                    {
                        disBitmap.Save(disFileFullName, jpegICIinfo, ep);
                    }
                    else
                    {
                        disBitmap.Save(disFileFullName, srcFormat);
                    }
                }
                catch
                {
                    // Returning from inside this try still runs the outer finally, so both images
                    // are disposed after a save failure too.
                    return false; 
                }
            }
            catch
            {
                isBool = false;
            }
            finally
            {
                // srcImage is disposed here even though the caller created it, so it must not be
                // used after this method returns.
                if (srcImage != null)
                    srcImage.Dispose();

                if (disBitmap != null)
                    disBitmap.Dispose();
            }
            return isBool;
        }


        #endregion
        #region 按照比率生成小图片不用了

        /// <summary>
        ///  按所在位置得到图片
        /// </summary>
        /// <param name="img">图片对象</param>
        /// <param name="compressionRatio">压缩比例=1,压缩为原始图片1/2,=2,压缩为原始图片1/4</param>
        /// <returns>返回压缩后的图片</returns>
        public static Image GetThumbnailImage(Image img, int compressionRatio = 1)
        {
            // Uses integer division: a ratio of 1 keeps the original size and 2 halves each side,
            // so 800x600 becomes 400x300. A ratio of 0 throws DivideByZeroException.
            int width = img.Width / compressionRatio;
            int height = img.Height / compressionRatio;
            // The returned thumbnail is a new image owned by the caller; img stays open.
            Image bm = img.GetThumbnailImage(width, height, ThumbnailCallback, new IntPtr());
            return bm;
        }
        /// <summary>
        /// Passed as the abort callback that GetThumbnailImage takes; it returns false.
        /// </summary>
        public static bool ThumbnailCallback()
        {
            return false;
        }
        /// <summary>
        ///  按照设置的透明值生成图片
        /// </summary>
        /// <param name="img">图片对象</param>
        /// <param name="opacityvalue">透明值 0 透明，值越大越不透明</param>
        /// <param name="compressionRatio">压缩比例=1,压缩为原始图片1/2,=2,压缩为原始图片1/4</param>
        /// <returns>返回压缩后的图片</returns>
        public static Bitmap ChangeOpacity(Image img, float opacityvalue = 1.0f, int compressionRatio = 1)
        {
            // The target size uses the same integer division by compressionRatio as
            // GetThumbnailImage.
            int width = img.Width / compressionRatio;
            int height = img.Height / compressionRatio;
            Bitmap bmp = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bmp);
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // new ColorMatrix() is the identity matrix, and Matrix33 scales alpha. With
            // opacityvalue 0.3, each pixel is drawn at 30% of its own alpha; 1.0 leaves it
            // unchanged.
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = opacityvalue;
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            // The source is stretched into the canvas with bicubic interpolation while the alpha
            // scaling is applied.
            graphics.DrawImage(img, new Rectangle(0, 0, bmp.Width, height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);
            graphics.Dispose();
            graphics = null;
            // The input image is disposed before returning, so the caller must not use img
            // afterwards; only the new bitmap remains.
            img.Dispose();
            return bmp;
        }
        /// <summary>
        ///  去除色值从新生成图片 100*gifSize jpeg 80*gifSize
        /// </summary>
        /// <param name="img">图片对象</param>
        /// <param name="Color">要去除的色彩</param>
        /// <param name="compressionRatio">压缩比例=1,压缩为原始图片1/2,=2,压缩为原始图片1/4</param>
        /// <returns>返回压缩后的图片</returns>
        public static Bitmap ChangeOpacityColor(Image img, Color Color, int compressionRatio = 1)
        {
            // The size is the source size divided by compressionRatio with integer division, as in
            // the other helpers. No quality settings are applied before drawing.
            int width = img.Width / compressionRatio;
            int height = img.Height / compressionRatio;

            Bitmap bmp = new Bitmap(width, height);
            // MakeTransparent runs on the drawn canvas, so pixels of the chosen colour become
            // transparent. The input image is not disposed here.
            Graphics graphics = Graphics.FromImage(bmp);
            graphics.DrawImage(img, new Rectangle(0, 0, bmp.Width, height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            graphics.Dispose();
            graphics = null;
            bmp.MakeTransparent(Color);
            return bmp;
        }
        /// <summary>
        ///  按照设置的透明值  图片尺寸重整生成透明的图片
        /// </summary>
        /// <param name="img">图片对象</param>
        /// <param name="Width">指定宽度</param>
        /// <param name="Height">指定高度</param>
        /// <param name="opacityvalue">透明值 0 透明，值越大越不透明</param>
        /// <returns>返回压缩后的图片</returns>
        public static Bitmap ChangeOpacityWidthHeight(Image img, int Width, int Height, float opacityvalue = 1.0f)
        {
            // The canvas is exactly Width by Height, so the source is stretched to fit whatever
            // its aspect ratio. The input image is not disposed.
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics graphics = Graphics.FromImage(bmp);
            ColorMatrix matrix = new ColorMatrix();
            // Matrix33 scales each pixel's alpha by opacityvalue, as in ChangeOpacity.
            matrix.Matrix33 = opacityvalue;
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            graphics.DrawImage(img, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);
            graphics.Dispose();
            graphics = null;
            return bmp;
        }
        /// <summary>
        ///  压缩图片并重绘为32位带透明通道的图片
        /// </summary>
        /// <param name="image">图片对象</param>
        /// <param name="opacityvalue">透明值 255设置为全不透明的,0全为透明度的</param>
        /// <param name="compressionRatio">压缩比例=1,压缩为原始图片1/2,=2,压缩为原始图片1/4</param>
        /// <returns>返回压缩后的图片</returns>
        public static Bitmap ChangeOpacity255(Image image, int opacityvalue = 255, int compressionRatio = 1)
        {
            // Both sides shrink by integer division, and GetThumbnailImage makes a new image of
            // that size; the caller's image stays open.
            int width = image.Width / compressionRatio;
            int height = image.Height / compressionRatio;
            //压缩图片
            image = image.GetThumbnailImage(width, height, null, (IntPtr)0);

            // srcBitMap is a Bitmap copy of the thumbnail. It is drawn onto a 32-bit ARGB canvas,
            // so the result always carries an alpha channel.
            Bitmap srcBitMap = new Bitmap(image);

            //创建画布
            using (Bitmap oldBmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphic = Graphics.FromImage(oldBmp))
                {
                    //设置质量
                    graphic.CompositingQuality = CompositingQuality.HighQuality;
                    graphic.SmoothingMode = SmoothingMode.HighQuality;
                    graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    /*  
                     *  画图像 
                     */
                    graphic.DrawImage(srcBitMap, 0, 0);
                    for (int y = 0; y <= height - 1; y++) //循环图片的垂直坐标
                    {
                        for (int x = 0; x <= width - 1; x++) //循环图片的水平坐标
                        {
                            //取出原始位图的像素点
                            Color newPixle = srcBitMap.GetPixel(x, y);
                        }
                    }
                }
                srcBitMap.Dispose();
                image.Dispose();
                // The using block disposes the canvas, so a clone is returned; the clone belongs
                // to the caller.
                return (Bitmap)oldBmp.Clone();
            }
        }

        /// <summary>
        /// 按照设置的透明值生成图片 白色变为透明 白色之外的色彩变为不透明的白色
        /// </summary>
        /// <param name="image">图片对象</param>
        /// <param name="compressionRatio">压缩比例=1,压缩为原始图片1/2,=2,压缩为原始图片1/4</param>
        /// <returns>返回压缩后的图片</returns>
        public static Bitmap ChangeOpacity255(Image image, int compressionRatio = 1)
        {
            // GetThumbnailImage replaces the local reference. The caller's original image is
            // neither changed nor disposed; the intermediate image and srcBitMap are disposed
            // before returning.
            int width = image.Width / compressionRatio;
            int height = image.Height / compressionRatio;
            //压缩图片
            image = image.GetThumbnailImage(width, height, null, (IntPtr)0);

            // A call with an image and one int binds to this overload rather than the
            // three-parameter one, because it needs no default value filled in.
            Bitmap srcBitMap = new Bitmap(image);

            //创建画布
            using (Bitmap oldBmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // Drawing srcBitMap first fills the canvas, but the loop then overwrites every
                // pixel, so the result depends only on the per-pixel test.
                using (Graphics graphic = Graphics.FromImage(oldBmp))
                {
                    //设置质量
                    graphic.CompositingQuality = CompositingQuality.HighQuality;
                    graphic.SmoothingMode = SmoothingMode.HighQuality;
                    graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    /*   
                     *   画图像   
                     */
                    graphic.DrawImage(srcBitMap, 0, 0);
                    // Every pixel ends up white and only alpha differs. An opaque pure white pixel
                    // (255,255,255,255) gets alpha 0. Any other pixel, including a
                    // semi-transparent white one or opaque black (255,0,0,0), becomes opaque
                    // white. The loop makes width*height GetPixel and SetPixel calls.
                    for (int y = 0; y <= height - 1; y++) //循环图片的垂直坐标
                    {
                        for (int x = 0; x <= width - 1; x++) //循环图片的水平坐标
                        {
                            //取出原始位图的像素点
                            Color newPixle = srcBitMap.GetPixel(x, y);

                            //白色过滤
                            if (newPixle.Equals(Color.FromArgb(255, 255, 255, 255)))
                            {
                                //透明
                                oldBmp.SetPixel(x, y, Color.FromArgb(0, newPixle.R, newPixle.G, newPixle.B));
                            }
                            else
                            {
                                //不透明
                                oldBmp.SetPixel(x, y, Color.FromArgb(255, 255, 255, 255));
                            }
                        }
                    }
                }
                srcBitMap.Dispose();
                image.Dispose();
                // The using block disposes the canvas, so a clone is returned after srcBitMap and
                // the thumbnail have been disposed.
                return (Bitmap)oldBmp.Clone();
            }
        }
        #endregion
        #region  旋转图片

        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="_image">原始图片</param>
        /// <param name="_point">左上角起始的位置</param>
        /// <param name="Rotation">扭转角度</param> 
        public static void DrawRotate(Image _image, Point _point, int Rotation)
        {
            //获得Graphics对象
            Graphics g = Graphics.FromImage(_image);
            //保存Graphics状态 Matrix 封装图形变换中使用的 3x3 仿射矩阵。此类无法继承
            System.Drawing.Drawing2D.Matrix oldMatrix = g.Transform;
            //计算起始的点
            Rectangle recDest = new Rectangle(_point, _image.Size);

            //判断是否需要旋转
            if (Rotation != 0)
            {
                //封装图形变换中使用的 3x3 仿射矩阵的副本
                System.Drawing.Drawing2D.Matrix matrix = oldMatrix.Clone();

                //以图片的中心为旋转点，将旋转追加到现有矩阵之后
                matrix.RotateAt(Rotation,new PointF((recDest.Left + recDest.Width / 2), (recDest.Top + recDest.Height / 2)), System.Drawing.Drawing2D.MatrixOrder.Append);
                //为此 Graphics 设置几何世界变换
                g.Transform = matrix;
             }
            //绘制指定图像，使其左上角位于指定位置
            using (Image copy = new Bitmap(_image))
            {
                // Rotates _image in place. Clear wipes the surface being drawn on, so the source
                // must be the Bitmap copy taken beforehand; drawing _image onto itself after Clear
                // would only paint the cleared pixels. A positive Rotation turns clockwise on
                // screen.
                g.Clear(Color.Transparent);
                // The rotation centre is _point plus half the image size. With _point at (0,0)
                // this is the image centre, and any other _point shifts both the drawn copy and
                // the centre by the same amount.
                g.DrawImage(copy, new Point(recDest.X, recDest.Y));
            }

            //恢复原来的变换矩阵
            g.Transform = oldMatrix;
            //回收资源
            g.Dispose();
            // The image is cleared and drawn from a copy of itself, so only the rotated copy
            // remains, clipped to the original bounds.
            g= null;
        }
 
        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="srcImage">原始图片</param>
        /// <param name="_point">左上角起始的位置</param>
        /// <param name="angle">扭转角度</param>
        public static Image GetRotateImage(Image srcImage, Point _point, int angle)
        { 
            //验证实参
            angle = angle % 360;
            //原始图片（第一次参数）的宽、高 
            int w = srcImage.Width;
            // angle was reduced with %, which keeps the sign: -450 arrives as -90 and 370 as 10.
            int h = srcImage.Height;
            Rectangle recDest = new Rectangle(_point, srcImage.Size);
            //生成的新图片的宽、高   
            int neww = recDest.Width;
            // The output canvas has the source's own size, so (neww - w)/2 and (newh - h)/2 are 0
            // and the image is drawn at (0,0). Corners rotated beyond the canvas are not drawn; a
            // 200x100 image turned 90 degrees keeps a 200x100 canvas.
            int newh = recDest.Height;

            System.Drawing.Bitmap bmp = null;
            System.Drawing.Graphics g  =null;

            // The rotation is about pStart, which is _point plus half the image size in canvas
            // coordinates: translate to it, rotate, then translate back. With _point (0,0) on a
            // 200x100 image, pStart is (100,50).
            try
            {
                //保存旋转后的图片 需要实例化
                bmp = new Bitmap(neww, newh);
                //获得Graphics对象
                g = System.Drawing.Graphics.FromImage(bmp);
                //封装了扭转坐标
                Point pStart = new Point(recDest.Left + recDest.Width / 2, recDest.Top + recDest.Height / 2);
                //围绕指定的坐标（相对坐标系统中）平移此坐标系统的原点，这是沿水平方向和垂直方向进行的。
                g.TranslateTransform(pStart.X, pStart.Y);
                //在此坐标系统顺时针旋转
                g.RotateTransform(angle);
                //平移回原来的位置（相对坐标系统）
                g.TranslateTransform(-pStart.X, -pStart.Y);
                //计算偏移量 得到初始的画图坐标
                Point pBltmp = new Point((neww - w) / 2, (newh - h) / 2);
                //旋转坐标系后，将原图片绘制到新的位图上，DrawImage 的参数的坐标系是相对于原点的
                System.Drawing.Rectangle rectDest = new System.Drawing.Rectangle(pBltmp.X, pBltmp.Y, w, h);
                //绘制图像，错位变化   
                g.DrawImage(srcImage, rectDest);
                //重置变换
                g.ResetTransform();
                g.Save();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only the Graphics is disposed here. The new bitmap goes to the caller, who owns
                // it, and srcImage stays open.
                if (g != null)
                    g.Dispose();
            }      
            //返回新图
            return bmp;
        }
        /// <summary>    
        /// 返回给定的高度和宽度图片经过给定度数的旋转后，完全覆盖旋转后图片的最小矩形。
        /// </summary>    
        /// <param name="width">原始图片宽度</param>    
        /// <param name="height">原始图片高度</param>   
        /// <param name="angle">旋转角，angle小于0表示逆时针旋转</param>   
        /// <returns>旋转后的图片大小</returns>    
        public static Rectangle GetRotateRectangle(int width, int height, float angle)
        {
            //角度转为弧度    
            double radian = angle * Math.PI / 180;
            // Computes the bounding box of the rotated rectangle. In each Max, the two terms are
            // the extents between rotated corners, and taking the larger absolute value makes the
            // result the same for angle and -angle.
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);
            //按旋转后矩形各角的坐标计算外接矩形的宽、高
            int newWidth = (int)(Math.Max(Math.Abs(width * cos - height * sin), Math.Abs(width * cos +height * sin)));
            // Example: 100x50 at 90 degrees gives cos about 0 and sin 1, so the width is
            // max(|0-50|, |0+50|) = 50 and the height is max(|100-0|, |100+0|) = 100. At 45
            // degrees both come to about 106.07, which the cast truncates to 106.
            int newHeight = (int)(Math.Max(Math.Abs(width * sin - height * cos), Math.Abs(width * sin + height * cos)));
            //返回生成的图片大小最小矩形
            return new Rectangle(0, 0, newWidth, newHeight);
        }

        #endregion
        #region 调整DPI

        /// <summary>
        ///改变每一张图片的DPI属性 使图片在打印时不会过大或过小,600dpi是针对300dpi图片再放大4倍
        /// </summary>
        /// <param name="asTiffFile">图片文件路径和名称</param>
        public static Bitmap TiffDPI(string asTiffFile)
        {
            // The file is loaded with Image.FromFile and this same Bitmap is returned, so the
            // caller owns it and the file stays locked until it is disposed. GetPropertyItem
            // throws when the image lacks the requested item, and nothing here catches that.
            Bitmap oTiffBitmap = (Bitmap)Image.FromFile(asTiffFile);
            //MagX和MagY记录了该张图的长宽dpi
            System.Drawing.Imaging.PropertyItem oMagX = oTiffBitmap.GetPropertyItem(282);
            // Each item's value is read as two 4-byte integers in BitConverter's machine byte
            // order: a numerator at offset 0 and a denominator at offset 4.
            System.Drawing.Imaging.PropertyItem oMagY = oTiffBitmap.GetPropertyItem(283);
            int dpiX = BitConverter.ToInt32(oMagX.Value, 0);
            // The division is integer division done before the conversion to float, so 720/7 gives
            // 102 rather than about 102.86. A zero denominator throws DivideByZeroException.
            int dpHfornmaldpiXalue = BitConverter.ToInt32(oMagX.Value, 4);
            //dpiX/dpHfornmaldpiXalue=10表示每个像素是正常大小的10倍,正常是0.1
            float normalDpiX = dpiX / dpHfornmaldpiXalue;
            dpiX = BitConverter.ToInt32(oMagY.Value, 0);
            dpHfornmaldpiXalue = BitConverter.ToInt32(oMagY.Value, 4);
            // Same read for the vertical item; the dpiX variable is reused for its numerator.
            float normalDpiY = dpiX / dpHfornmaldpiXalue;
            //将int,就是600,转换成4个字节byte[]      
            byte[] dpi = new byte[4];
            byte[] dpiz = new byte[4];
            // Both items are rewritten as 600 over 1, using the arrays returned by GetBytes in
            // place of the ones allocated above. Each Value array must hold at least 8 bytes or
            // Array.Copy throws.
            dpi = BitConverter.GetBytes(600);
            dpiz = BitConverter.GetBytes(1);
            //Copy方法把数组a整个拷贝到oMagX.value从第0位开始整个数组a长度为4的位置中
            Array.Copy(dpi, 0, oMagX.Value, 0, 4);
            Array.Copy(dpiz, 0, oMagX.Value, 4, 4);
            //oMagY.value是需要修改的图片dpi数据
            Array.Copy(dpi, 0, oMagY.Value, 0, 4);
            Array.Copy(dpiz, 0, oMagY.Value, 4, 4);
            //把修改完之后的dpi属性赋值给oTiffBitmap图片
            oTiffBitmap.SetPropertyItem(oMagX);
            oTiffBitmap.SetPropertyItem(oMagY);
            // SetPropertyItem stores the edited items in the image metadata, and SetResolution
            // also sets the Bitmap's own horizontal and vertical resolution to 600. Pixel data and
            // pixel size are unchanged.
            oTiffBitmap.SetResolution(600, 600);
            return oTiffBitmap;
        }

        #endregion

        /// <summary>
        /// 限制边的模式
        /// </summary>
        public enum LimitSideMode
        {
            /// <summary>
            /// Width and Height cap that side, while Auto caps the longer side and uses Width when
            /// the sides are equal. The other side is scaled by the same factor.
            /// </summary>
            Width = 0,
            Height = 1,
            Auto = 2,
        }
    }
}
