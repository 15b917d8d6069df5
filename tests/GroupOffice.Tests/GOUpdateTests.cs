/*
 * Drives GOUpdate's UpdateWorker against a LocalServer. A '|'-separated argument is parsed into an
 * UpdateArgEntity, and the worker downloads the installer from the down URL. If that fails, it
 * retries at the server URL with a deviceType query. CommandComplete then hands back a
 * CommandResultTO whose obj is the saved file's path on success. The extern alias keeps that
 * library's GroupOffice.Common types apart from the same-named namespace elsewhere.
 */
extern alias GOCommon;

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GOCommon::GroupOffice.Common;
using GOUpdate.Entity;
using GOUpdate.Worker;
using Xunit;

namespace GroupOffice.Tests
{
    // GOUpdate's UpdateWorker against a local download server (which also points GroupOffice's settings at itself)
    [Collection("server settings")]
    public class GOUpdateTests : WithLocalServer
    {
        /// <summary>
        /// Served for /ok/ paths and compared byte for byte with the file the worker saves.
        /// </summary>
        private static readonly byte[] Installer = { 0x4d, 0x5a, 1, 2, 3, 4, 5 };
        // the installer is saved as {version}.exe: a version of this process's own, as other test runs may share the folder
        private static readonly string Version = "9.1." + System.Diagnostics.Process.GetCurrentProcess().Id;

        // /ok/... serves the installer; anything else is the server's JSON 404
        public GOUpdateTests()
        {
            mServer.Reply = (req) => req.Path.StartsWith("/ok/") ? Installer : new LocalServer.Response(404, "{\"code\":\"404\",\"message\":\"not found\"}");
        }

        // GOCommonLibrary's WorkerBase with a command whose body throws
        private class ThrowingWorker : WorkerBase
        {
            public void Start() { initCommand(901, false); }
            protected override void excuteCommand(object sender, DoWorkEventArgs e) { throw new InvalidOperationException("fails"); }
        }

        /// <summary>
        /// The argument holds, in order: importance, version, down URL, device type, server URL.
        /// CommandComplete is subscribed before UpdateCommand, so a fast completion cannot be
        /// missed.
        /// </summary>
        private static CommandResultTO Update(string arg)
        {
            // GOUpdate's own WorkerBase (GOCommonLibrary's)
            UpdateWorker worker = new UpdateWorker();
            return Commands.Wait<CommandResultTO>(done =>
            {
                worker.CommandComplete += r => done(r);
                worker.UpdateCommand(UpdateArgEntity.GetArgToUpdateArgEntity(new[] { arg }));
            });
        }

        [Fact]
        public void ServedInstallerEndsInSuccessWithItsPath()
        {
            CommandResultTO result = Update("normal|" + Version + "|" + mServer.Url + "/ok/GOSetup.exe|WINDOWS|" + mServer.Url);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            // obj holds the saved installer's path; the file is deleted because the folder may be
            // shared.
            Assert.Equal(Installer, File.ReadAllBytes((string)result.obj));
            File.Delete((string)result.obj);
        }

        [Fact]
        public void FailedDownUrlFallsBackToServerUrlWithDeviceType()
        {
            // A bare path as down URL never reaches the server (the both-fail test records a
            // single request), so the worker retries at serverUrl + path + "?deviceType=WINDOWS".
            CommandResultTO result = Update("urgent|" + Version + "|/ok/GOSetup.exe|WINDOWS|" + mServer.Url);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Contains("/ok/GOSetup.exe?deviceType=WINDOWS", mServer.Requests.Select(r => r.RawUrl));
            Assert.Equal(Installer, File.ReadAllBytes((string)result.obj));
            File.Delete((string)result.obj);
        }

        [Fact]
        public void BothUrlsFailingEndsInErrorCode()
        {
            CommandResultTO result = Update("normal|" + Version + "|/missing/GOSetup.exe|WINDOWS|" + mServer.Url);

            Assert.Equal(GOExCode.ERR_C_WORKFLOW, result.code);
            // Exactly one request, the fallback: /missing answers 404 and the worker ends with
            // ERR_C_WORKFLOW.
            Assert.Equal(new[] { "/missing/GOSetup.exe?deviceType=WINDOWS" }, mServer.Requests.Select(r => r.RawUrl));
        }

        [Fact]
        public void CommandThatThrowsEndsInErrorCode()
        {
            ThrowingWorker worker = new ThrowingWorker();
            CommandResultTO result = Commands.Wait<CommandResultTO>(done =>
            {
                worker.CommandComplete += r => done(r);
                worker.Start();
            });

            // The library's WorkerBase follows the same rule as the main program's: a throwing
            // body ends in ERR_C_SYSTEM.
            Assert.Equal(GOExCode.ERR_C_SYSTEM, result.code);
        }

        [Fact]
        public void ParsesTheUpdateArgument()
        {
            UpdateArgEntity arg = UpdateArgEntity.GetArgToUpdateArgEntity(new[] { "urgent|2.0.1|/down/GO.exe|WINDOWS|https://gw.example" });
            Assert.Equal(new[] { "urgent", "2.0.1", "/down/GO.exe", "WINDOWS", "https://gw.example" },
                new[] { arg.importance, arg.version, arg.downURL, arg.deviceType, arg.serverUrl });

            // Fewer than five fields fail on indexing rather than leaving the missing fields
            // empty.
            Assert.Throws<IndexOutOfRangeException>(() => UpdateArgEntity.GetArgToUpdateArgEntity(new[] { "urgent|2.0.1" }));
        }
    }
}
