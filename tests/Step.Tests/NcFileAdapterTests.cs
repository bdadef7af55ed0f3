/*
 * Tests NcFileAdapter's part-program file handling, active-program switching and per-process work
 * queues. Each test writes programs and zipped jobs under a fresh temporary folder, drives the
 * adapter through it, and reads results back through the adapter, the shared Nc state and the
 * StepDbContext queue rows. Several adapter calls act on Nc.SelectedProcess, so helpers switch
 * that value around a call and set it back to 1. Dispose removes the temporary folder, the preview
 * images and the unpacked job folders so later tests start clean.
 */
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using Step.Config;
using Step.Database;
using Step.Model.DTOModels;
using Step.NC;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Step.Tests
{
    /// <summary>
    /// Gets its adapter and Nc state from AdapterTestBase; each xUnit test runs on a new instance,
    /// so the constructor and Dispose bracket every single test.
    /// </summary>
    public class NcFileAdapterTests : AdapterTestBase<NcFileAdapter>, IDisposable
    {
        // The adapter's own folders; on Linux they are plain names in the current directory.
        private const string ImageFolder = "C:\\CMS\\Active\\TMP\\pp_img\\";
        private const string JobImage = "data:image/png;base64,iVBORw0K";
        /// <summary>
        /// The error code the adapter returns for refused arguments; tests compare codes only, not
        /// messages.
        /// </summary>
        private static readonly int BadArgs = Constants.INCORRECT_PARAMETERS_ERROR.errorCode;

        /// <summary>
        /// Unique per test instance, so runs in parallel or after a crash never share files; ends
        /// with a slash because paths are built by string concatenation.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "step-files-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Preview images written into the shared ImageFolder, remembered so Dispose deletes just
        /// these and not files it did not create.
        /// </summary>
        private readonly List<string> images = new List<string>();
        /// <summary>
        /// Folder the uploads read from; the adapter takes this folder and a bare file name as
        /// separate arguments.
        /// </summary>
        private string dir => root + "in/";

        /// <summary>
        /// Two processes exist so tests can check that work on one leaves the other alone; process
        /// 1 is selected by default and the helpers return to it.
        /// </summary>
        public NcFileAdapterTests()
        {
            Directory.CreateDirectory(dir);
            Nc.Processes.Add(new ProcessDataModel { Id = 1 });
            Nc.Processes.Add(new ProcessDataModel { Id = 2 });
            Nc.SelectedProcess = 1;
        }

        /// <summary>
        /// Hides the base Dispose with new, so it must call base.Dispose itself at the end; the
        /// file clean-up runs first.
        /// </summary>
        public new void Dispose()
        {
            Directory.Delete(root, true);
            images.ForEach(File.Delete);
            // The shared image folder is removed only when empty, so any entry this test did not
            // add keeps it in place.
            if (Directory.Exists(ImageFolder) && !Directory.EnumerateFileSystemEntries(ImageFolder).Any())
                Directory.Delete(ImageFolder);
            foreach (string folder in new[] { JobFolder(1), JobFolder(2) })
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            base.Dispose();
        }

        /// <summary>
        /// Folder where a queued job for the given process is unpacked; tests compare the active
        /// path against it.
        /// </summary>
        private static string JobFolder(int processId) => "C:\\CMS\\Active\\TMP\\pp\\job\\\\" + processId + "\\";

        /// <summary>
        /// Returns only the name, since the upload methods combine it with dir themselves.
        /// </summary>
        private string Local(string name, params string[] lines)
        {
            File.WriteAllLines(dir + name, lines);
            return name;
        }

        /// <summary>
        /// Builds a minimal job archive: a main.cnc entry holding one ISO line and a metadata.json
        /// entry carrying JobImage as the only image.
        /// </summary>
        private string Job(string name, string mainLine)
        {
            using (ZipArchive zip = ZipFile.Open(dir + name, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("main.cnc").Open()))
                    writer.WriteLine(mainLine);
                // The JSON nests the image under Metadata.Generics.Images; the active-file tests
                // expect JobImage back, which only this entry supplies.
                using (var writer = new StreamWriter(zip.CreateEntry("metadata.json").Open()))
                    writer.Write("{\"Metadata\":{\"Generics\":{\"Images\":[{\"Base64\":\"" + JobImage + "\"}]}}}");
            }
            return name;
        }

        // The preview image of a program, named as the code looks for it; answers its data URI.
        private string Preview(string programName)
        {
            Directory.CreateDirectory(ImageFolder);
            string path = Path.Combine(ImageFolder, programName + ".png");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            images.Add(path);
            return "data:image/png;base64,AQID";
        }

        /// <summary>
        /// Flattens a queue item for comparison as id:name:remaining/reps:status, e.g.
        /// "1:a.cnc:2/2:READY" for a fresh item queued twice.
        /// </summary>
        private static string Item(DTOQueueModel x) => x.Id + ":" + x.PartProgramName + ":" + x.RemainingReps + "/" + x.Reps + ":" + x.Status;

        /// <summary>
        /// GetSelectedProcessQueue reads the queue of the selected process, so the selection is
        /// switched for the call and reset to 1 afterwards.
        /// </summary>
        private List<string> Queue(ushort processId)
        {
            Nc.SelectedProcess = processId;
            Assert.False(adapter.GetSelectedProcessQueue(out List<DTOQueueModel> queue).IsError());
            // Resetting here means any test that selected process 2 must select it again before
            // its next call, which is why several tests repeat that line.
            Nc.SelectedProcess = 1;
            return queue.Select(Item).ToList();
        }

        /// <summary>
        /// Reads the saved rows straight from the database in ItemOrder, with no status, to confirm
        /// that queue changes were persisted as well as held in memory.
        /// </summary>
        private static List<string> StoredQueue(int processId)
        {
            using (var ctx = new StepDbContext())
                return ctx.QueueItems.Where(x => x.ProcessId == processId).OrderBy(x => x.ItemOrder).ToList()
                    .Select(x => x.Id + ":" + x.PartProgramName + ":" + x.RemainingReps + "/" + x.Reps).ToList();
        }

        /// <summary>
        /// Same switch-and-restore pattern as Queue, for the active program of one process.
        /// </summary>
        private DTOActiveProgramDataModel Active(ushort processId)
        {
            Nc.SelectedProcess = processId;
            Assert.False(adapter.GetActiveProgramInfo(out DTOActiveProgramDataModel active).IsError());
            Nc.SelectedProcess = 1;
            return active;
        }

        [Fact]
        public void Files()
        {
            // The file list of /pp is expected to show a.cnc and the subfolder /pp/sub rather than
            // b.cnc itself, so only one level is listed.
            Nc.Files.Add(new InfoFile { Name = "a.cnc", AbsolutePath = "/pp/a.cnc", Content = new List<string> { "G0 X1" } });
            Nc.Files.Add(new InfoFile { Name = "b.cnc", AbsolutePath = "/pp/sub/b.cnc" });
            // The preview is written under the file's name; GetFileInfo is expected to return it
            // as PreviewBase64.
            string preview = Preview("a.cnc");

            Assert.False(adapter.GetFileList("/pp", out List<PreviewFileModel> list).IsError());
            Assert.Equal(new[] { "/pp/a.cnc", "/pp/sub" }, list.Select(x => x.AbsolutePath));
            Assert.False(adapter.GetFileInfo("/pp/a.cnc", out InfoFile info).IsError());
            Assert.Equal(new[] { "G0 X1" }, info.Content);
            Assert.Equal(preview, info.PreviewBase64);

            // Twelve lines are written but only the first ten come back as Content in the
            // assertion below.
            Local("c.cnc", Enumerable.Range(1, 12).Select(i => "N" + i).ToArray());
            Assert.True(adapter.FileExistWithNc(dir + "c.cnc"));
            Assert.False(adapter.FileExistWithNc(dir + "none.cnc"));
            Preview("c.cnc");
            Assert.False(adapter.LocalPartProgramFileInfo(dir + "c.cnc", out InfoFile local).IsError());
            Assert.Equal("c.cnc", local.Name);
            Assert.Equal(dir + "c.cnc", local.AbsolutePath);
            Assert.Equal(Enumerable.Range(1, 10).Select(i => "N" + i), local.Content);
            Assert.Equal("data:image/png;base64,AQID", local.PreviewBase64);
        }

        [Fact]
        public void FileExistWithNc_RefusesNetworkPathsOnSiemensAndFanuc()
        {
            // Prefixing a slash to the absolute temp path gives a path starting with two slashes,
            // which the default vendor still accepts.
            string network = "/" + dir + Local("a.cnc");
            Assert.True(adapter.FileExistWithNc(network));
            foreach (string vendor in new[] { "SIEMENS", "FANUC" })
            {
                // For either vendor the doubled-slash path is refused while the plain path to the
                // same file is still found.
                ServerConfig.NcConfig.NcVendor = vendor;
                Assert.False(adapter.FileExistWithNc(network));
                Assert.True(adapter.FileExistWithNc(dir + "a.cnc"));
            }
        }

        [Fact]
        public void ActiveProgram()
        {
            Nc.Files.Add(new InfoFile { Name = "a.cnc", AbsolutePath = "/pp/a.cnc", Content = new List<string> { "G0 X1", "M30" } });
            string preview = Preview("a.cnc");
            // Process 2 is selected so the check on process 1 below shows that activation only
            // touches the selected process.
            Nc.SelectedProcess = 2;

            Assert.False(adapter.SetActiveProgramInfo("/pp/a.cnc", out DTOActiveProgramDataModel set).IsError());
            Assert.Equal("/pp/a.cnc", set.Path);
            Assert.Equal(new[] { "G0 X1", "M30" }, set.IsoLines);
            Assert.Equal(new[] { "G0 X1", "M30" }, Active(2).IsoLines);
            Assert.Null(Active(1).Path);
            Nc.SelectedProcess = 2;
            // With an empty path the name and image come from the currently active program of
            // process 2.
            Assert.False(adapter.GetActiveFileInfo("", out DTOActiveImageAndNameDataModel file).IsError());
            Assert.Equal("a.cnc", file.Name);
            Assert.Equal(preview, file.Image);

            // This resets the selection to process 1 inside the helpers, hence the line after it
            // selects process 2 again.
            Assert.False(adapter.UploadPartProgramAndActivate(dir, Job("p.job", "G2 Z3"), out _).IsError());
            Nc.SelectedProcess = 2;
            // For a job the name is taken from the path argument and the image from the job's
            // metadata, not from the preview folder.
            Assert.False(adapter.GetActiveFileInfo("/jobs/p.job", out file).IsError());
            Assert.Equal("p.job", file.Name);
            Assert.Equal(JobImage, file.Image);

            Assert.False(adapter.DeactivateProgram(out _).IsError());
            Assert.Null(Active(2).Path);
        }

        [Fact]
        public void GetActiveFileInfo_JobWithNothingUnpacked_IsFileNotFound()
        {
            // Marking the active program as a job without having unpacked one leaves no main.cnc
            // to read, so a not-found code is expected.
            Nc.ProgramType = PROGRAM_TYPE_ENUM.JOB;
            Assert.Equal(Constants.FILE_NOT_FOUND_ERROR.errorCode, adapter.GetActiveFileInfo("p.job", out _).errorCode);
        }

        [Fact]
        public void Upload()
        {
            Nc.SelectedProcess = 2;
            // Uploads are copied under /upload/ keeping their file name; the returned path can
            // then be read back through GetFileInfo.
            Assert.False(adapter.UploadPartProgram(dir, Local("a.cnc", "G0 X1"), out string path).IsError());
            Assert.Equal("/upload/a.cnc", path);
            Assert.False(adapter.GetFileInfo(path, out InfoFile info).IsError());
            Assert.Equal(new[] { "G0 X1" }, info.Content);

            Nc.SelectedProcess = 2;
            Assert.False(adapter.UploadPartProgramAndActivate(dir, Local("b.cnc", "G1 Y2"), out ActiveProgramDataModel active).IsError());
            Assert.Equal("/upload/b.cnc", active.Path);
            Assert.Equal(new[] { "G1 Y2" }, active.IsoLines);
            Assert.Equal("/upload/b.cnc", Active(2).Path);

            Nc.SelectedProcess = 2;
            Assert.False(adapter.UploadPartProgramAndActivate(dir, Job("p.job", "G2 Z3"), out _).IsError());
            // For a job the active program is the unpacked main.cnc, not the archive, so only the
            // end of the path is checked.
            Assert.EndsWith("main.cnc", Active(2).Path);
            Assert.Equal(new[] { "G2 Z3" }, Active(2).IsoLines);
            Assert.Null(Active(1).Path);
        }

        [Fact]
        public void Uploads_RefuseNamesThatAreNotPlain()
        {
            // It exists, so only the name check stops it.
            File.WriteAllText(root + "x.cnc", "G0");
            // A relative climb out of dir and an empty name are both refused by all three upload
            // routes.
            foreach (string name in new[] { "../x.cnc", "" })
            {
                Assert.Equal(BadArgs, adapter.UploadPartProgram(dir, name, out _).errorCode);
                Assert.Equal(BadArgs, adapter.UploadPartProgramAndActivate(dir, name, out _).errorCode);
                Assert.Equal(BadArgs, adapter.UploadPartProgramAndAddToQueue(dir, name, 1, out _).errorCode);
            }
            // After the refusals no file, active program, in-memory queue item or stored row was
            // created.
            Assert.Empty(Nc.Files);
            Assert.Null(Active(1).Path);
            Assert.Empty(Queue(1));
            Assert.Empty(StoredQueue(1));
        }

        [Fact]
        public void PartProgramQueue()
        {
            // Queued items keep the local path they were uploaded from, get ids 1, 2… in order,
            // and start READY with remaining reps equal to reps.
            Assert.False(adapter.UploadPartProgramAndAddToQueue(dir, Local("a.cnc", "G0 X1"), 2, out DTOQueueModel first).IsError());
            Assert.False(adapter.UploadPartProgramAndAddToQueue(dir, Local("b.cnc", "G0 X2"), 1, out DTOQueueModel second).IsError());
            Assert.Equal(dir + "a.cnc", first.AbsolutePath);
            Assert.Equal(new[] { "1:a.cnc:2/2:READY", "2:b.cnc:1/1:READY" }, new[] { Item(first), Item(second) });
            Assert.Equal(new[] { "1:a.cnc:2/2:READY", "2:b.cnc:1/1:READY" }, Queue(1));
            Assert.Equal(new[] { "1:a.cnc:2/2", "2:b.cnc:1/1" }, StoredQueue(1));
            Assert.Empty(Queue(2));

            // Starting only sets the queue status; the first item's reps are not counted until
            // UpdateQueue runs with LoadNextProgram set.
            Assert.False(adapter.StartWorkingQueue(1).IsError());
            Assert.Equal(QUEUE_STATUS.RUNNING, Nc.Queues[1].Status);
            // With the flag set, UpdateQueue takes item 1 from 2/2 to 1/2 and marks it RUNNING.
            Nc.Queues[1].LoadNextProgram = true;
            Assert.False(adapter.UpdateQueue().IsError());
            Assert.Equal(new[] { "1:a.cnc:1/2:RUNNING", "2:b.cnc:1/1:READY" }, Queue(1));

            // Arguments are process 1, item id 2 and target index 0; items are renumbered by their
            // new place, so b.cnc becomes id 1.
            Assert.False(adapter.MoveQueueItems(1, 2, 0, out List<DTOQueueModel> moved).IsError());
            Assert.Equal(new[] { "1:b.cnc:1/1:READY", "2:a.cnc:1/2:RUNNING" }, moved.Select(Item));
            // Editing reps sets both the remaining and total count, here 3/3.
            Assert.False(adapter.EditQueueItemReps(1, 1, 3, out DTOQueueModel edited).IsError());
            Assert.Equal("1:b.cnc:3/3:READY", Item(edited));
            // Removing id 2, the running a.cnc, is allowed here because the queue is RUNNING? No
            // check of that is made; the result is simply b.cnc alone.
            Assert.False(adapter.RemoveFromQueue(1, 2).IsError());
            Assert.Equal(new[] { "1:b.cnc:3/3:READY" }, Queue(1));

            Assert.False(adapter.StopWorkingQueue(1).IsError());
            Assert.Equal(QUEUE_STATUS.STOPPED, Nc.Queues[1].Status);
            Assert.False(adapter.EmptyQueue(1).IsError());
            Assert.Empty(Queue(1));
            Assert.Empty(StoredQueue(1));

            Assert.False(adapter.UploadPartProgram(dir, Local("c.cnc", "G0"), out string uploaded).IsError());
            // After cleaning, the uploaded file can no longer be read, so GetFileInfo reports an
            // error.
            Assert.False(adapter.CleanUploadFolder().IsError());
            Assert.True(adapter.GetFileInfo(uploaded, out _).IsError());
        }

        [Fact]
        public void UpdateQueue_CountsRepsDown_ThenStopsTheItemAndLoadsTheNextPartProgramOrJob()
        {
            // Return values are ignored in this setup; the queue contents asserted below show that
            // each call worked.
            adapter.UploadPartProgramAndAddToQueue(dir, Local("a.cnc", "G0 X1"), 2, out _);
            adapter.UploadPartProgramAndAddToQueue(dir, Local("b.cnc", "G0 X2"), 1, out _);
            adapter.UploadPartProgramAndAddToQueue(dir, Job("p.job", "G2 Z3"), 1, out _);
            Nc.SelectedProcess = 2;
            // With process 2 selected, this upload is queued on process 2, so the queue method
            // uses the selected process.
            adapter.UploadPartProgramAndAddToQueue(dir, Local("c.cnc", "G0"), 1, out _);
            // Queue 1 is running and asked to load; queue 2 is paused, and its item shows PAUSED
            // after the update.
            Nc.Queues[1] = new QueueStatusModel { Status = QUEUE_STATUS.RUNNING, LoadNextProgram = true };
            Nc.Queues[2] = new QueueStatusModel { Status = QUEUE_STATUS.PAUSED };

            Assert.False(adapter.UpdateQueue().IsError());
            Assert.Equal(new[] { "1:a.cnc:1/2:RUNNING", "2:b.cnc:1/1:READY", "3:p.job:1/1:READY" }, Queue(1));
            Assert.Equal(new[] { "1:c.cnc:1/1:PAUSED" }, Queue(2));
            // The first pass counts a.cnc down to 1/2 but loads nothing as the active program.
            Assert.Null(Active(1).Path);

            // No flag is set again before this call, yet a.cnc reaches 0/2 and stops, and b.cnc is
            // loaded and runs.
            Assert.False(adapter.UpdateQueue().IsError());
            Assert.Equal(new[] { "1:a.cnc:0/2:STOPPED", "2:b.cnc:1/1:RUNNING", "3:p.job:1/1:READY" }, Queue(1));
            // A plain program from the queue is activated under the fixed queue file name in
            // /upload, with the queued file's lines.
            Assert.Equal("/upload/" + Constants.QUEUE_FILE_NAME, Active(1).Path);
            Assert.Equal(new[] { "G0 X2" }, Active(1).IsoLines);

            Nc.Queues[1].LoadNextProgram = true;
            Assert.False(adapter.UpdateQueue().IsError());
            Assert.Equal("2:b.cnc:0/1:STOPPED", Queue(1)[1]);
            // A job from the queue is unpacked into the process's job folder and its main.cnc
            // becomes active.
            Assert.Equal(JobFolder(1) + "main.cnc", Active(1).Path);
            Assert.Equal(new[] { "G2 Z3" }, Active(1).IsoLines);
            Assert.False(adapter.GetActiveFileInfo("p.job", out DTOActiveImageAndNameDataModel file).IsError());
            Assert.Equal(JobImage, file.Image);

            // The last item finished: nothing is loaded again.
            Assert.False(adapter.DeactivateProgram(out _).IsError());
            Nc.Queues[1].LoadNextProgram = true;
            // p.job was the last item, so after it stops nothing follows and the active path stays
            // empty.
            Assert.False(adapter.UpdateQueue().IsError());
            Assert.Equal("3:p.job:0/1:STOPPED", Queue(1)[2]);
            Assert.Null(Active(1).Path);
        }

        [Fact]
        public void MoveQueueItems_RenumbersAndKeepsTheRunningItem()
        {
            foreach (string name in new[] { "a.cnc", "b.cnc", "c.cnc" })
                adapter.UploadPartProgramAndAddToQueue(dir, Local(name, "G0"), 1, out _);
            // Moving item 1 to index 0 leaves the order unchanged and is still accepted.
            Assert.False(adapter.MoveQueueItems(1, 1, 0, out _).IsError());
            Nc.Queues[1] = new QueueStatusModel { Status = QUEUE_STATUS.RUNNING, LoadNextProgram = true };
            // a.cnc has one rep, so this single update takes it to 0/1, stops it and starts b.cnc.
            adapter.UpdateQueue();
            Assert.Equal(new[] { "1:a.cnc:0/1:STOPPED", "2:b.cnc:1/1:RUNNING", "3:c.cnc:1/1:READY" }, Queue(1));

            // The running item's status follows the queue's status, so after the next update b.cnc
            // shows PAUSED.
            Nc.Queues[1].Status = QUEUE_STATUS.PAUSED;
            // c.cnc (id 3) goes to the front; b.cnc keeps its paused state at its new id 3, and
            // the stored rows follow the new order.
            Assert.False(adapter.MoveQueueItems(1, 3, 0, out _).IsError());
            adapter.UpdateQueue();
            Assert.Equal(new[] { "1:c.cnc:1/1:READY", "2:a.cnc:0/1:STOPPED", "3:b.cnc:1/1:PAUSED" }, Queue(1));
            Assert.Equal(new[] { "1:c.cnc:1/1", "2:a.cnc:0/1", "3:b.cnc:1/1" }, StoredQueue(1));

            Nc.Queues[1].Status = QUEUE_STATUS.RUNNING;
            // Item 1 (now c.cnc) goes to index 2, giving a, b, c again, with b.cnc still the
            // running item.
            Assert.False(adapter.MoveQueueItems(1, 1, 2, out _).IsError());
            adapter.UpdateQueue();
            Assert.Equal(new[] { "1:a.cnc:0/1:STOPPED", "2:b.cnc:1/1:RUNNING", "3:c.cnc:1/1:READY" }, Queue(1));

            // Id 9 does not exist, and index 3 is past the last index of a three-item queue; both
            // are refused.
            Assert.Equal(BadArgs, adapter.MoveQueueItems(1, 9, 0, out _).errorCode);
            Assert.Equal(BadArgs, adapter.MoveQueueItems(1, 3, 3, out _).errorCode);
            Nc.Queues[1].Status = QUEUE_STATUS.PAUSED;
            Assert.False(adapter.MoveQueueItems(1, 2, 0, out _).IsError());
            adapter.UpdateQueue();
            Assert.Equal(new[] { "1:b.cnc:1/1:PAUSED", "2:a.cnc:0/1:STOPPED", "3:c.cnc:1/1:READY" }, Queue(1));
        }

        [Fact]
        public void EditAndRemoveQueueItems_RefuseTheRunningItemAndUnknownPlaces()
        {
            // Reps 1, 2 and 3 give the three items distinct counts to check after editing.
            adapter.UploadPartProgramAndAddToQueue(dir, Local("a.cnc", "G0"), 1, out _);
            adapter.UploadPartProgramAndAddToQueue(dir, Local("b.cnc", "G0"), 2, out _);
            adapter.UploadPartProgramAndAddToQueue(dir, Local("c.cnc", "G0"), 3, out _);
            adapter.StartWorkingQueue(1);
            // Start plus one update without LoadNextProgram makes a.cnc RUNNING at 1/1 without
            // counting it down.
            adapter.UpdateQueue();

            // The running item, an id past the end, and an id in process 2's empty queue are each
            // refused.
            Assert.Equal(BadArgs, adapter.EditQueueItemReps(1, 1, 5, out _).errorCode);
            Assert.Equal(BadArgs, adapter.EditQueueItemReps(1, 4, 5, out _).errorCode);
            Assert.Equal(BadArgs, adapter.EditQueueItemReps(2, 1, 5, out _).errorCode);
            Assert.False(adapter.EditQueueItemReps(1, 3, 5, out _).IsError());
            Assert.Equal(new[] { "1:a.cnc:1/1", "2:b.cnc:2/2", "3:c.cnc:5/5" }, StoredQueue(1));

            // Removing an item also deletes its uploaded local file, and the remaining items are
            // renumbered.
            Assert.False(adapter.RemoveFromQueue(1, 2).IsError());
            Assert.False(File.Exists(dir + "b.cnc"));
            Assert.Equal(new[] { "1:a.cnc:1/1:RUNNING", "2:c.cnc:5/5:READY" }, Queue(1));
            Assert.Equal(new[] { "1:a.cnc:1/1", "2:c.cnc:5/5" }, StoredQueue(1));

            Nc.Queues[1].LoadNextProgram = true;
            // This update finishes a.cnc and makes c.cnc the current item, so a.cnc can be removed
            // once the queue is paused.
            adapter.UpdateQueue();
            Nc.Queues[1].Status = QUEUE_STATUS.PAUSED;
            Assert.False(adapter.RemoveFromQueue(1, 1).IsError());
            adapter.UpdateQueue();
            Assert.Equal(new[] { "1:c.cnc:5/5:PAUSED" }, Queue(1));
        }
    }
}
