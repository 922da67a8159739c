/*
 * Runs the jobs against folder drives: each test gets its own temporary folder with an empty drive
 * folder and data\sub\a.txt, Dispose clears IMAPI2_DRIVES and deletes it all, and RunOnWorker
 * blocks until a job finishes and fails on any exception it raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using DiscUtils.Iso9660;
using SimpleCDBurner;
using Xunit;

namespace SimpleCDBurner.Tests
{
    /// <summary>
    /// The jobs as the pages join them: DiskManager, Disk, Media and DiskWriter on a BackgroundWorker
    /// that reports progress. IMAPI2_DRIVES points the IMAPI2 stand-in at temporary folders.
    /// </summary>
    public class BurnTests : IDisposable
    {
        readonly string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string drive;
        readonly string files;

        public BurnTests()
        {
            drive = Directory.CreateDirectory(Path.Combine(temp, "drive")).FullName;
            // The parent of the created sub is the data folder, the one the jobs are given; the
            // burn test expects it kept as data on the disc.
            files = Directory.CreateDirectory(Path.Combine(temp, "data", "sub")).Parent.FullName;
            File.WriteAllText(Path.Combine(files, "sub", "a.txt"), "hello");
            // Process-wide, so it is set again in every test's constructor and cleared in Dispose.
            Environment.SetEnvironmentVariable("IMAPI2_DRIVES", drive);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IMAPI2_DRIVES", null);
            Directory.Delete(temp, true);
        }

        static DiskWriter RunOnWorker(Disk disk, Action<DiskWriter> work)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            DiskWriter writer = new DiskWriter(disk, ref worker);
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            worker.DoWork += (sender, e) =>
            {
                // Reset on the worker thread before each job, so the 100 asserted later comes from
                // this run.
                writer.progress = 0;
                work(writer);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // BackgroundWorker catches an exception from DoWork and passes it here as e.Error
                // instead of throwing it, so it is copied out for the null assertion after the
                // wait.
                error = e.Error;
                done.Set();
            };
            worker.RunWorkerAsync();
            // A job not done within one minute fails the test rather than hanging it.
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            Assert.Null(error);
            return writer;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FilesToCdBurnsTheFolderAndLeavesTheMediaWritten(bool eject)
        {
            Disk disk = new DiskManager().disksHandle[0];
            Media media = new Media(disk);
            Assert.True(disk.support && media.support && media.writeable);

            DiskWriter writer = RunOnWorker(disk, w => w.Burn("BACKUP", new List<string> { files }, true, true, eject));

            Assert.Equal("hello", File.ReadAllText(Path.Combine(drive, "data", "sub", "a.txt")));
            Assert.Equal(100, writer.progress);
            Assert.Equal("Completed the burn", writer.burnStatus);
            Media after = new Media(disk);
            Assert.False(after.writeable);
            // The filled folder no longer counts as blank; support is lost only when the burn
            // ejected, since the IMAPI2 here reports no media after EjectMedia.
            Assert.Equal(!eject, after.support);
        }

        [Fact]
        public void IsoFromFilesHoldsTheFolderUnderTheVolumeName()
        {
            string iso = Path.Combine(temp, "files.iso");
            RunOnWorker(null, w => w.CreateISO("BACKUP", new List<string> { files }, iso));

            using (CDReader reader = new CDReader(File.OpenRead(iso), true, true))
            {
                Assert.Equal("BACKUP", reader.VolumeLabel);
                Assert.True(reader.FileExists(@"data\sub\a.txt"));
            }
        }

        [Fact]
        public void IsoFromCdPutsTheDiscAtTheRoot()
        {
            File.WriteAllText(Path.Combine(drive, "disc.txt"), "on disc");
            Disk disk = new DiskManager().disksHandle[0];
            string iso = Path.Combine(temp, "disc.iso");
            // The source here is disk.volumeName, which ends in a separator, so AddTree finds no
            // base folder name and disc.txt sits at the image root.
            RunOnWorker(disk, w => w.CreateISO("DISC", new List<string> { disk.volumeName }, iso));

            using (CDReader reader = new CDReader(File.OpenRead(iso), true, true))
                Assert.Equal(new[] { @"\disc.txt" }, reader.GetFiles(""));
        }

        [Fact]
        public void MissingDriveOrNoDriveIsNotSupported()
        {
            // A folder never created: the drive is still listed, but support is false because
            // IsRecorderSupported finds no folder.
            Environment.SetEnvironmentVariable("IMAPI2_DRIVES", Path.Combine(temp, "gone"));
            DiskManager manager = new DiskManager();
            Assert.Equal(1, manager.count);
            Assert.False(manager.disksHandle[0].support);

            Media none = new Media();
            Assert.False(none.support);
            Assert.Equal("ERROR", none.mediaType);
        }
    }
}
