/*
 * Drives OldUpLoad with real HttpPostedFile objects, made by feeding a hand-built multipart POST
 * through ASP.NET's request parsing. Each upload sends a body of 'a' characters of a chosen
 * length, so the file size is known, and saves into a per-instance temporary folder. Results come
 * back as text ending in $1 on success or $0 on refusal, with the saved name or the message before
 * it.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class OldUpLoadTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "upload" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder may never exist, since refused uploads create none.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// Posts one multipart file through ASP.NET's own request parsing.
        /// </summary>
        private class MultipartRequest : SimpleWorkerRequest
        {
            private const string Boundary = "----boundary";
            private readonly byte[] body;

            /// <summary>
            /// The body is the opening boundary and part headers, then the raw content, then the
            /// closing boundary marked by a trailing --.
            /// </summary>
            public MultipartRequest(string fileName, byte[] content)
                : base("/", Path.GetTempPath(), "upload.aspx", "", new StringWriter())
            {
                var head = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"f\"; filename=\"" + fileName
                    + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                var tail = Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
                body = new byte[head.Length + content.Length + tail.Length];
                head.CopyTo(body, 0);
                content.CopyTo(body, head.Length);
                tail.CopyTo(body, head.Length + content.Length);
            }

            public override string GetHttpVerbName() { return "POST"; }

            public override string GetKnownRequestHeader(int index)
            {
                // Content-Type carries the boundary the parser splits on, and Content-Length must
                // match the body built above.
                if (index == HeaderContentType) return "multipart/form-data; boundary=" + Boundary;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() { return body; }

            /// <summary>
            /// Reporting the whole body as preloaded lets the parser take everything from
            /// GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        private OldUpLoad NewUpload(string fileName, int size)
        {
            // size ASCII 'a' characters give a file of exactly size bytes, measured against
            // FileLength 100.
            var request = new MultipartRequest(fileName, Encoding.ASCII.GetBytes(new string('a', size)));
            return new OldUpLoad
            {
                PostedFile = new HttpContext(request).Request.Files["f"],
                SavePath = dir,
                Extension = "txt,jpg",
                FileLength = 100
            };
        }

        [Fact]
        public void Upload_SavesUnderSavePath_WithTheNamingOfEachFileType()
        {
            // With third argument "0" the name is kept minus any client folder part, and "1"
            // prefixes 副件, also when the first argument is 0. "2" prefixes eight digits, and with
            // no third argument the name becomes digits plus the extension.
            Assert.Equal("a.txt$1", NewUpload(@"C:\docs\a.txt", 10).Upload(1, 0, "0"));
            Assert.True(File.Exists(Path.Combine(dir, "a.txt")));

            Assert.Equal("副件b.txt$1", NewUpload("b.txt", 10).Upload(1, 1, "1"));
            Assert.True(File.Exists(Path.Combine(dir, "副件b.txt")));

            string thumb = NewUpload("c.jpg", 10).Upload(1, 0, "2");
            Assert.Matches(@"^\d{8}c\.jpg\$1$", thumb);
            Assert.True(File.Exists(Path.Combine(dir, thumb.Replace("$1", ""))));

            string stamped = NewUpload("d.txt", 10).Upload(1, 0);
            Assert.Matches(@"^\d+\.txt\$1$", stamped);
            Assert.True(File.Exists(Path.Combine(dir, stamped.Replace("$1", ""))));

            Assert.Equal("副件h.txt$1", NewUpload("h.txt", 10).Upload(0, 0, "1"));
            Assert.True(File.Exists(Path.Combine(dir, "副件h.txt")));
        }

        [Fact]
        public void Upload_RefusesWrongExtension_TooLargeFile_AndNoFile()
        {
            Assert.Equal("只允许上传txt,jpg 文件！$0", NewUpload("e.exe", 10).Upload(1, 0, "0"));
            // 101 bytes exceed FileLength 100; the message shows the limit as 0KB.
            Assert.Equal("上产文件限制大小：0KB！$0", NewUpload("f.txt", 101).Upload(1, 0, "0"));
            // With no PostedFile the upload fails with a message.
            Assert.Equal("文件上传失败!$0", new OldUpLoad { SavePath = dir }.Upload(1, 0));
            // None of the refused or fileless uploads creates the save folder.
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void Upload_WhenTheNameIsTaken_SavesUnderAnAlternativeName()
        {
            NewUpload("g.txt", 10).Upload(1, 0, "0");

            // The taken name leads to digits, an underscore, six digits, another underscore and
            // the original name, and the first file stays.
            string second = NewUpload("g.txt", 10).Upload(1, 0, "0");

            Assert.Matches(@"^\d+_\d{6}_g\.txt\$1$", second);
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void NumberAndPathToName_GiveDigitsAndTheLastPartOfAPath()
        {
            // Number gives as many digits as asked.
            Assert.Matches(@"^\d{6}$", OldUpLoad.Number(6));
            Assert.Matches(@"^\d{3}$", OldUpLoad.Number(3, true));
            var upload = new OldUpLoad();
            // PathToName keeps the part after the last backslash or slash, or the whole string
            // when there is none.
            Assert.Equal("a.png", upload.PathToName(@"C:\x\a.png"));
            Assert.Equal("b.png", upload.PathToName("/tmp/y/b.png"));
            Assert.Equal("c.png", upload.PathToName("c.png"));
        }
    }
}
