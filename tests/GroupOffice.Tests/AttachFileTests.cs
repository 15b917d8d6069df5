/*
 * Exercises the attachment paths of the chat client against a local HTTP server. The server's
 * Reply callback scripts each answer, and its Requests list records what the client sent. The
 * tests cover the paged attachment list, downloads into the configured download folder (unique
 * naming, a name with a folder part, a refused download and a cancel mid-transfer), and a file
 * upload sent ahead of its chat message. Each test sets the reply, starts a worker through
 * Commands.Run, then checks the returned CommandResultTO and the recorded requests. Download tests
 * point the download path at a fresh temporary folder and delete it at the end.
 */
using GroupOffice.AttchFile.TransObject;
using GroupOffice.AttchFile.Worker;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace GroupOffice.Tests
{
    // the local server's host settings are global: the test classes that change them share a collection
    [Collection("server settings")]
    public class AttachFileTests : WithLocalServer
    {

        [Fact]
        public void AttachedFileListReturnsTheItemsOfTheServedPage()
        {
            // Two items are served, and only the second has a non-empty thumbSmall, so the list
            // holds one attachment with a thumbnail and one without; size comes as a JSON string.
            mServer.Reply = (r) => "{\"code\":\"200\",\"data\":["
                + "{\"messageId\":\"m1\",\"createdAt\":\"2026-12-09T10:00:00.000+09:00\",\"attache\":{\"id\":\"a1\",\"name\":\"plan.hwp\",\"size\":\"2048\",\"thumbSmall\":\"\"}},"
                + "{\"messageId\":\"m2\",\"createdAt\":\"2026-12-10T11:30:00.000+09:00\",\"attache\":{\"id\":\"a2\",\"name\":\"photo.jpg\",\"size\":\"4096\",\"thumbSmall\":\"/thumb/a2\"}}]}";
            AttachFileWorker worker = new AttachFileWorker();
            // All arguments are strings: chat "55", page size "40", an empty cursor and user "9".
            // The assertions below expect "55" in the path and size and userSeq in the query.
            CommandResultTO result = Commands.Run(worker, () => worker.GetAttachFileListCommand("55", "40", "", "9", ChatType.room));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            AttachFilListTO list = (AttachFilListTO)result.obj;
            // The items must come back in served order, m1 then m2.
            Assert.Equal(new[] { "m1", "m2" }, list.data.ConvertAll(d => d.messageId));
            Assert.Equal("photo.jpg", list.data[1].attache.name);
            LocalServer.Request req = mServer.Requests[0];
            Assert.Equal("/api/chat/55/files", req.Path);
            Assert.Equal("40", req.Query["size"]);
            Assert.Equal("9", req.Query["userSeq"]);
        }

        [Fact]
        public void DownloadWritesTheServedBytesUnderAUniqueName()
        {
            // A GUID-named folder keeps files from other runs or tests out of the comparison.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            // A file named report.pdf is put there first so that GetUniqueDownFileName has a clash
            // to avoid, and the check of its text below shows it was not overwritten.
            string taken = Path.Combine(ApplicationConfigData.GetConfig().GetDownloadPath(), "report.pdf");
            File.WriteAllText(taken, "older file");
            // A fixed seed makes the 300000 random bytes the same on every run, so a download that
            // is cut short or altered fails the byte comparison.
            byte[] served = new byte[300000];
            new Random(7).NextBytes(served);
            mServer.Reply = (req) => served;

            // as AttachFileMgt.DownloadFile does
            string name = FileUtil.GetUniqueDownFileName("report.pdf");
            // The name must differ from report.pdf because that file already exists.
            Assert.NotEqual("report.pdf", name);
            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Commands.Run(worker, () => worker.DownLoadFile("a7", name, "m7", "9"));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            // The worker keeps the message id of the download it ran.
            Assert.Equal("m7", worker.mDownMessageId);
            Assert.Equal(served, File.ReadAllBytes(Path.Combine(ApplicationConfigData.GetConfig().GetDownloadPath(), name)));
            Assert.Equal("older file", File.ReadAllText(taken));
            // The attachment id a7 is expected as the last path segment after the chat-files URL,
            // with the user in the query.
            Assert.EndsWith(UrlManager.URL_CHAT_FILES + "/a7", mServer.Requests[0].Path);
            Assert.Equal("9", mServer.Requests[0].Query["userSeq"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadOfANameWithAFolderPartStaysInTheDownloadFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            byte[] served = Encoding.ASCII.GetBytes("served bytes");
            mServer.Reply = (req) => served;

            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Commands.Run(worker, () => worker.DownLoadFile("a1", "sub/a.txt", "m1", "9"));
            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal(served, File.ReadAllBytes(Path.Combine(folder, "a.txt")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadTheServerRefusesEndsWithItsCodeAndWritesNothing()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            // A JSON error body answers instead of file bytes; the worker is expected to return
            // its code and message rather than save the JSON as the file.
            mServer.Reply = (req) => "{\"code\":\"400\",\"name\":\"common.bad.request\",\"message\":\"deleted file\"}";

            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Commands.Run(worker, () => worker.DownLoadFile("a8", "gone.pdf", "m8", "9"));

            Assert.Equal("400", result.code);
            Assert.Equal("deleted file", result.message);
            // Nothing may be left under the requested name.
            Assert.False(File.Exists(Path.Combine(folder, "gone.pdf")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadCancelledUnderWayEndsCancelledAndLeavesNoFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            AttachFileWorker worker = new AttachFileWorker();
            // cancelled (as AttachFileMgt.DownFileCancel does) once the request has reached the server
            mServer.Reply = (req) => { worker.CancelWorker(); return new byte[300000]; };

            // The cancel happens inside the server's reply, while the request is in flight, and
            // the worker must still end with ERR_C_WORK_CANCEL.
            CommandResultTO result = Commands.Run(worker, () => worker.DownLoadFile("a9", "big.zip", "m9", "9"));

            Assert.Equal(GOExCode.ERR_C_WORK_CANCEL, result.code);
            // The folder must be entirely empty, so no partly written big.zip or renamed copy may
            // remain.
            Assert.Empty(Directory.GetFiles(folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UploadSendsTheFileAsMultipartWithProgressThenTheMessage()
        {
            // The upload form takes the company and user from the company entry "c1", so both are
            // set before sending.
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("c1");
            company.CompanyId = "c1";
            company.UserId = "9";
            // the program takes the file name after the last '\\' (on Linux this is one file name holding a '\\')
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = folder + "\\upload.pdf";
            byte[] bytes = new byte[200000];
            new Random(3).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            // One reply function serves both requests: the multipart upload to the chat-files URL
            // gets attachment id f1, and any other request, the message post, gets message id m9.
            mServer.Reply = (req) => req.Path.EndsWith(UrlManager.URL_CHAT_FILES)
                ? "{\"code\":\"200\",\"data\":{\"id\":\"f1\",\"thumbnail\":\"\"}}"
                : "{\"code\":\"200\",\"data\":{\"messageId\":\"m9\"}}";
            SendMessageEntity sme = new SendMessageEntity();
            sme.Cid = "cid1";
            sme.MessageType = SendMessageType.File;
            sme.ClientAttPath = file;
            sme.SendUserSeq = "9";
            List<DownUploadStatusInfo> statuses = new List<DownUploadStatusInfo>();
            ChatWorker worker = new ChatWorker();
            // The list is locked when statuses are added because the events may arrive on a thread
            // other than the test's.
            worker.CommandStatus += (st) => { lock (statuses) { statuses.Add((DownUploadStatusInfo)st); } };
            CommandResultTO result = Commands.Run(worker, () => worker.SendMessageRoomCommand(ChatType.room, "55", sme, null));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("f1", sme.AttId);
            Assert.Equal("m9", sme.MessageId);
            // Exactly two requests are expected, the upload and then the message, which the
            // indexes below rely on.
            Assert.Equal(2, mServer.Requests.Count);
            Assert.StartsWith("multipart/form-data", mServer.Requests[0].ContentType);
            string nl = Environment.NewLine;
            // Latin-1 maps each byte to one char, so the random file bytes survive as text and can
            // be searched for inside the multipart body.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string upload = latin1.GetString(mServer.Requests[0].Bytes);
            // A form field is expected with Environment.NewLine as the line break and a blank line
            // between the part header and the value.
            Assert.Contains("name=\"companyId\"" + nl + nl + "c1" + nl, upload);
            Assert.Contains("name=\"file\"; filename=\"upload.pdf\"", upload);
            Assert.Contains(latin1.GetString(bytes), upload);
            // The message post must carry the attachment id that the upload returned.
            Assert.Contains("attId=f1", mServer.Requests[1].Body);
            // At least one progress status must name the message by its Cid and report a total
            // size above zero.
            Assert.Contains(statuses, s => s.messageKey == "cid1" && s.totalSize > 0);
            File.Delete(file);
            Directory.Delete(folder, true);
        }
    }
}
