/*
 * Saves one posted HTTP file to disk after checking its extension against a comma-separated list
 * and its size against a byte limit. The output name is built according to a type code. Upload
 * reports every outcome as a single string: a message or file name followed by "$1" for success or
 * "$0" for failure, and it catches exceptions as failures. The SavePath, Extension and FileLength
 * settings fall back to defaults when unset, and Number supplies the random digits used in
 * generated names.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Security.Cryptography;

namespace TaldeRa.BaseCommon
{
    public class OldUpLoad
    {
        /// <summary>
        /// The upload source; Upload returns the failure string straight away while this is null.
        /// </summary>
        private HttpPostedFile postedFile = null;
        private string savePath = "";
        private string extension = "";
        private int fileLength = 0;

        public HttpPostedFile PostedFile
        {
            get { return postedFile; }
            set { postedFile = value; }
        }

        /// <summary>
        /// 文件保存路径
        /// </summary>
        public string SavePath
        {
            get {
                if (savePath != "")
                    return savePath;
                else
                    return "c:\\"; 
            }
            set { savePath = value; }
        }

        /// <summary>
        /// 可以上传的文件类型
        /// </summary>
        public string Extension
        {
            get {
                if (extension != "")
                    return extension;
                else
                    return "txt"; 
            }
            set { extension = value; }
        }

        /// <summary>
        /// 允许的最大文件大小
        /// </summary>
        public int FileLength
        {
            // A stored value of 0 means unset, so the limit falls back to 1024 bytes.
            get {
                if (fileLength != 0)
                    return fileLength;
                else
                    return 1024; 
            }
            set { fileLength = value; }
        }

        /// <summary>
        /// LastIndexOfAny returns -1 when there is no separator, so Substring(0) returns the whole
        /// string; "C:\dir\a.txt" or "dir/a.txt" both give "a.txt".
        /// </summary>
        public string PathToName(string path)
        {
            int i = path.LastIndexOfAny(new char[] { '\\', '/' });
            return path.Substring(i + 1);
        }
        /// <summary>
        /// Passes an empty type code, which takes the default timestamp naming branch.
        /// </summary>
        public string Upload(int _num, int isAdmin)
        {
            return this.Upload(_num, isAdmin, "");
        }
        public string Upload(int _num,int isAdmin,string fileType)
        {
            if (PostedFile != null)
            {
                int _FileLength = 0;
                try
                {
                    if ( isAdmin != 1 )
                    {
                        Extension = Extension;
                        _FileLength = FileLength;
                    }
                    else
                    {
                        _FileLength = FileLength;
                    }
                    #region 文件名
                    //文件名
                    string _fileName = PathToName(PostedFile.FileName);
                    string _NewFileName = "";
                    // The extension keeps its leading dot, e.g. "a.b.jpg" gives ".jpg". A name
                    // with no dot makes LastIndexOf return -1, Substring throws, and the catch
                    // returns the exception message with "$0".
                    string ext = _fileName.Substring(_fileName.LastIndexOf('.'), _fileName.Length - _fileName.LastIndexOf('.'));
                    switch (fileType)
                    {
                        //原稿
                        case "0":
                            _NewFileName = _fileName;
                            break;
                        //附件
                        case "1":
                            _NewFileName = "副件" + _fileName;
                            break;
                        //缩略图
                        case "2":
                            _NewFileName = Number(8)+_fileName;
                            break;
                        // The timestamp parts are not zero-padded, and four random digits plus the
                        // original extension follow them.
                        case "3":
                        //广告图片
                            _NewFileName = (System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString()+
                                    System.DateTime.Now.Hour.ToString()+ System.DateTime.Now.Minute.ToString()+ System.DateTime.Now.Second.ToString()+System.DateTime.Now.Millisecond.ToString()) + Number(4) + ext;
                                        break;
                        default:
                            _NewFileName = (System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString()+
                                    System.DateTime.Now.Hour.ToString()+ System.DateTime.Now.Minute.ToString()+ System.DateTime.Now.Second.ToString()+System.DateTime.Now.Millisecond.ToString()) + Number(4) + ext;
                            break;
                    }
                    #endregion
                    string strPic = "";
                    string[] ex = Extension.Split(',');
                    if (ex.Length == 0)
                    {
                        return "您尚未设置上传文件类型，系统不允许进行下一步操作！$0";
                    }
                    // The comparison is case-insensitive, so with Extension "jpg,png" the name
                    // "A.PNG" is lowered to "a.png" and matches "png". The size check and the save
                    // only run for the first matching entry.
                    for (int i = 0; i < ex.Length; i++)
                    {
                        if (_fileName.ToLower().EndsWith(ex[i].ToLower()))
                        {
                            // _FileLength is in bytes but is shown in whole KB by integer
                            // division, so the default 1024 shows as "1KB".
                            if (PostedFile.ContentLength > _FileLength) return "上产文件限制大小：" + (_FileLength / 1024) .ToString()+ "KB！$0";
                            string filePath = SavePath + "\\" + _NewFileName;
                            // The folder is created on demand, so SavePath can point to a folder
                            // that does not exist yet.
                            if (!System.IO.Directory.Exists(SavePath))
                            {
                                System.IO.Directory.CreateDirectory(SavePath);
                            }
                            // With _num equal to 1, an existing file is not overwritten: the copy
                            // is saved under a name prefixed with month, day and six random
                            // digits, plus "small" for type code "8". Other values save straight
                            // to filePath without checking for an existing file.
                            if (_num == 1)
                            {
                                string random = Number(6);
                                string altFileName = System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString() + "_" + random + "_" + _NewFileName;
                                if (fileType.Equals("8"))
                                {
                                    altFileName = "small" + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString() + "_" + random + "_" + _NewFileName;
                                }
                                if (System.IO.File.Exists(filePath))
                                {
                                    PostedFile.SaveAs(SavePath + "\\" + altFileName);
                                    strPic = altFileName;
                                    return strPic + "$1";
                                }
                                PostedFile.SaveAs(filePath);
                                strPic = _NewFileName;
                                return strPic + "$1";
                            }
                            PostedFile.SaveAs(filePath);
                            strPic = _NewFileName;
                            return strPic + "$1";
                        }
                    }
                    // Reached when no listed extension matches the file name.
                    return "只允许上传" + Extension + " 文件！$0";
                }
                catch (Exception ex)
                {
                    // Any failure, including from SaveAs or Directory.CreateDirectory, comes back
                    // as its message with the "$0" marker, not as an exception.
                    return ex.Message + "$0";
                }
            }
            return "文件上传失败!$0";
        }

        #region 生成随机数字
        /// <summary>
        /// 生成随机数字
        /// </summary>
        /// <param name="Length">生成长度</param>
        /// <returns></returns>
        public static string Number(Int32 Length)
        {
            return Number(Length,false);
        }
        /// <summary>
        /// 生成随机数字
        /// </summary>
        /// <param name="Length">生成长度</param>
        /// <param name="Sleep">是否要在生成前将当前线程阻止以避免重复</param>
        /// <returns></returns>
        public static string Number(Int32 Length, Boolean Sleep)
        {
            if (Sleep) System.Threading.Thread.Sleep(3);
            string result = "";
            // Each call seeds its own Random from a fresh Guid hash, so calls made close together
            // do not share a time-based seed.
            System.Random random = new Random(Guid.NewGuid().GetHashCode());
            for (int i = 0; i < Length; i++)
            {
                // Next(10) yields one digit from 0 to 9 per position, so Length 4 gives a string
                // like "0381", and Length 0 gives an empty string.
                result += random.Next(10).ToString();
            }
            return result;
        }
        #endregion
    }
}
