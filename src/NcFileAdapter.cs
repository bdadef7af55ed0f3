/*
 * Wraps the inherited numericalControl for file and part-program work: listing and inspecting
 * files, reading or changing the active program, uploading programs or jobs, and running a
 * part-program queue for each process. Queue state lives in two static dictionaries on
 * QueueController, keyed by process id: PartProgramQueue holds each process's ordered items, and
 * QueueRunningIndexes holds the position of that process's current item. The queue-editing methods
 * change these in-memory lists first and then persist them through a short-lived QueueController
 * instance. UpdateQueue polls the NC's queue status, counts down repetitions, and loads the next
 * program or job when the NC asks for one. Many methods first ask the NC for the selected process
 * and use it as the dictionary key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using Step.Database.Controllers;
using Step.Model.DTOModels;
using Step.Config;
using Step.Utils;
using Step.Model.DTOModels.JobModels;

namespace Step.NC
{
    public class NcFileAdapter : NcAdapter
    {
        /// <summary>
        /// Starts with an empty list and lets the NC fill it by reference, so the caller gets a
        /// non-null list even when an error is returned.
        /// </summary>
        public CmsError GetFileList(string path, out List<PreviewFileModel> fileList)
        {
            fileList = new List<PreviewFileModel>();
            return numericalControl.FILES_RGetFileList(path, ref fileList);
        }

        /// <summary>
        /// Reads file metadata from the NC and, on success, adds a Base64 preview image found in
        /// the local preview folder by the bare file name.
        /// </summary>
        public CmsError GetFileInfo(string path, out InfoFile fileInfo)
        {
            fileInfo = new InfoFile();
            CmsError err = numericalControl.FILES_RGetFileInfo(path, ref fileInfo);
            if (err.IsError())
                return err;

            // The NC name may include directories separated by '/', for example
            // "dir/sub/part.cnc", and only the last segment, "part.cnc", is used for the preview
            // lookup; a name ending in '/' gives an empty last segment, so no preview is attached.
            string[] fileParts = fileInfo.Name.Split(new [] { '/' });
            // If there is a list of directories that contain the file name, only consider the file name
            if (fileParts.Length > 0)
            {
                string fileNameText = fileParts.Last();
                if (!string.IsNullOrWhiteSpace(fileNameText))
                {
                    fileInfo.PreviewBase64 = SupportFunctions.GetImageBase64String("C:\\CMS\\Active\\TMP\\pp_img\\", fileNameText);
                }
            }
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// For SIEMENS and FANUC controls, a path starting with "//" is reported as missing without
        /// touching the disk; every other path, and every path on other vendors, is checked with
        /// File.Exists.
        /// </summary>
        public bool FileExistWithNc(string path)
        {
            if (ServerConfig.NcConfig.NcVendor != "SIEMENS" && ServerConfig.NcConfig.NcVendor != "FANUC")
            {
                return File.Exists(path);
            }
            else
            {
                if (path.StartsWith("//")) return false;
                else return File.Exists(path);
            }
        }

        /// <summary>
        /// Builds the name and preview image of the running program, reading the program type and
        /// the selected process from the NC first; an error from either call is returned before
        /// anything else is read.
        /// </summary>
        public CmsError GetActiveFileInfo(string path, out DTOActiveImageAndNameDataModel fileInfo)
        {
            fileInfo = new DTOActiveImageAndNameDataModel();
            PROGRAM_TYPE_ENUM pType = 0;
            CmsError err = numericalControl.FILES_RGetProgramType(ref pType);
            if (err.IsError()) return err;
            ushort processId = 0;
            err = numericalControl.PROC_RSelectedProcess(ref processId);
            if (err.IsError()) return err;
            // A job takes its image from metadata already extracted for this process, and its name
            // comes from the path argument rather than from the NC.
            if (pType == PROGRAM_TYPE_ENUM.JOB)
            {
                // Get Extracted active job metadata
                DTOJobModel jobModel = SupportFunctions.ReadExtractedJobMetadata(processId);
                if (jobModel == null) return Constants.FILE_NOT_FOUND_ERROR;
                // Uses the first image in the job metadata, or an empty string when the metadata
                // lists no images.
                string image = jobModel.Metadata.Generics.Images.Count() > 0 ? jobModel.Metadata.Generics.Images[0].Base64: "";
                fileInfo = new DTOActiveImageAndNameDataModel { Image = image, Name = Path.GetFileName(path) };
                return Constants.NO_ERROR;
            }
            else
            {
                // For a plain part program, the NC supplies the absolute path, and both the
                // preview lookup and the returned name come from that path, not from the path
                // argument.
                string absolutePath = "";
                err = numericalControl.PROC_RSelectedPPName(processId, ref absolutePath);
                if (err.IsError()) return err;
                fileInfo = new DTOActiveImageAndNameDataModel
                {
                    Image = SupportFunctions.GetImageBase64String("C:\\CMS\\Active\\TMP\\pp_img\\", absolutePath),
                    Name = Path.GetFileName(absolutePath)
                };
                return Constants.NO_ERROR;
            }
        }

        /// <summary>
        /// Reads local file dates and up to the first 10 lines of content, so large programs are
        /// not loaded whole; the reader is disposed when the method returns.
        /// </summary>
        public CmsError LocalPartProgramFileInfo(string path, out InfoFile fileInfo)
        {
            FileInfo f = new FileInfo(path);
            using StreamReader reader = new StreamReader(path);
            int lineCnt = 0;
            string line = "";
            fileInfo = new InfoFile
            {
                Name = f.Name,
                CreationDate = f.CreationTime,
                LastModDate = f.LastWriteTime,
                AbsolutePath = path,
            };
            fileInfo.Content = new List<string>();
            while ((line = reader.ReadLine()) != null && lineCnt < 10)
            {
                fileInfo.Content.Add(line);
                lineCnt++;
            }

            // Preview
            foreach (string validImage in Constants.VALID_IMAGE_EXTENSIONS)
            {
                string testImagePath = "C:\\CMS\\Active\\TMP\\pp_img\\" + "/" + fileInfo.Name + validImage;
                if (File.Exists(testImagePath))
                {
                    fileInfo.PreviewBase64 = "data:image/" + validImage.TrimStart('.') + ";base64," + Convert.ToBase64String(File.ReadAllBytes(testImagePath));
                    break;
                }
            }

            return Constants.NO_ERROR;
        }

        /// <summary>
        /// The DTO is filled from the data model even when the NC read fails, and that NC error is
        /// what the method returns.
        /// </summary>
        public CmsError GetActiveProgramInfo(out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();
            ushort processId = 0;
            CmsError err = numericalControl.PROC_RSelectedProcess(ref processId);
            if (err.IsError()) return err;
            ActiveProgramDataModel data = new ActiveProgramDataModel();
            err = numericalControl.FILES_RActiveProgramData(processId, ref data);
            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = data.IsoLines,
                Path = data.Path,
                TimeLeft = data.TimeLeft
            };
            return err;
        }

        /// <summary>
        /// The starting processId is overwritten by the NC call; the chosen program is activated on
        /// the selected process and the NC's resulting program data is returned.
        /// </summary>
        public CmsError SetActiveProgramInfo(string path, out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();
            ushort processId = 1;
            CmsError err = numericalControl.PROC_RSelectedProcess(ref processId);
            if (err.IsError()) return err;
            ActiveProgramDataModel data = new ActiveProgramDataModel();
            err = numericalControl.FILES_WSetActiveProgram(processId, path, ref data);
            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = data.IsoLines,
                Path = data.Path,
                TimeLeft = data.TimeLeft
            };
            return err;
        }

        /// <summary>
        /// The NC call receives only the process id, so the returned DTO holds the field values of
        /// a newly constructed ActiveProgramDataModel.
        /// </summary>
        public CmsError DeactivateProgram(out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();
            ushort processId = 0;
            CmsError err = numericalControl.PROC_RSelectedProcess(ref processId);
            if (err.IsError()) return err;
            ActiveProgramDataModel data = new ActiveProgramDataModel();
            err = numericalControl.FILES_WDeactivateProgram(processId);
            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = data.IsoLines,
                Path = data.Path,
                TimeLeft = data.TimeLeft
            };
            return err;
        }

        /// <summary>
        /// The name is checked before any NC call so it cannot point outside localPath; after a
        /// successful upload the local copy, localPath + "\\" + fileName, is deleted.
        /// </summary>
        public CmsError UploadPartProgram(string localPath, string fileName, out string newFilePath)
        {
            newFilePath = "";
            if (!IsPlainFileName(fileName)) return Constants.INCORRECT_PARAMETERS_ERROR;
            CmsError err = numericalControl.FILES_UploadPartProgram(localPath, fileName, ref newFilePath);
            if (!err.IsError())
            {
                //delete file in local
                File.Delete(localPath + "\\" + fileName);
            }
            return err;
        }

        /// <summary>
        /// Plain programs are uploaded and then activated by the path the NC returns; files with a
        /// job extension are unpacked and their main program is activated instead.
        /// </summary>
        public CmsError UploadPartProgramAndActivate(string localPath, string fileName, out ActiveProgramDataModel programData)
        {
            programData = new ActiveProgramDataModel();
            if (!IsPlainFileName(fileName)) return Constants.INCORRECT_PARAMETERS_ERROR;
            ushort processId = 0;
            CmsError errTmp = numericalControl.PROC_RSelectedProcess(ref processId);
            if (errTmp.IsError()) return errTmp;
            // Here localPath and fileName are joined with no separator in the job branch, so
            // localPath is expected to end with one for that path.
            if (!Constants.JOB_EXTENSIONS.Contains(Path.GetExtension(fileName)))
            {
                string newFilePath;
                errTmp = UploadPartProgram(localPath, fileName
                    , out newFilePath);
                if (errTmp.IsError()) return errTmp;
                return numericalControl.FILES_WSetActiveProgram(processId, newFilePath, ref programData);
            }
            else
            {
                // Unpack the job and upload it from the process's job directory
                SupportFunctions.UnpackJobAndReadMetadata(localPath+fileName, processId);
                // Each process unpacks jobs into its own subfolder named by process id, and
                // "main.cnc" inside that folder is the entry program handed to the NC.
                return numericalControl.FILES_WUploadJobFilesAndActivate(processId, "C:\\CMS\\Active\\TMP\\pp\\job\\\\" + processId + "\\",
                    "main.cnc");
            }
        }

        /// <summary>
        /// Only records the item in the selected process's queue; nothing is sent to the NC here,
        /// and the file stays at localPath + fileName until UpdateQueue loads it or RemoveFromQueue
        /// deletes it.
        /// </summary>
        public CmsError UploadPartProgramAndAddToQueue(string localPath, string fileName, int reps, out DTOQueueModel queueItem)
        {
            queueItem = new DTOQueueModel();
            if (!IsPlainFileName(fileName)) return Constants.INCORRECT_PARAMETERS_ERROR;
            ushort processId = 0;
            CmsError errTmp = numericalControl.PROC_RSelectedProcess(ref processId);
            if (errTmp.IsError()) return errTmp;

            queueItem = new DTOQueueModel
            {
                PartProgramName = fileName,
                Reps = reps,
                RemainingReps = reps,
                AbsolutePath = localPath + fileName,
                Status = Constants.QUEUE_ITEM_STATUS.READY
            };
            // Available queues list
            if (!QueueController.PartProgramQueue.ContainsKey(processId))
                QueueController.PartProgramQueue.Add(processId, new List<DTOQueueModel>());
            // Takes a new id from the ids already in the list, so an existing queue's numbering is
            // continued rather than restarted.
            queueItem.Id = SupportFunctions.GetNextId(QueueController.PartProgramQueue[processId].Select(x => x.Id));
            QueueController.PartProgramQueue[processId].Add(queueItem);
            using (var queueController = new QueueController())
            {
                queueController.UpdateQueue();
            }
            return errTmp;
        }

        /// <summary>
        /// Runs once per NC queue status entry: when the NC asks for the next program, it counts
        /// down the current item's repetitions or moves to the next item, and then it mirrors the
        /// NC status onto the current item.
        /// </summary>
        public CmsError UpdateQueue()
        {
            List<QueueStatusModel> queues = new List<QueueStatusModel>();
            CmsError err = numericalControl.FILES_RQueueData(ref queues);
            if (err.IsError()) return err;
            foreach (var queue in queues)
            {
                // Makes sure every process reported by the NC has a running index, starting at
                // position 0.
                if (!QueueController.QueueRunningIndexes.ContainsKey(queue.ProcessId))
                    QueueController.QueueRunningIndexes.Add(queue.ProcessId, 0);

                if (queue.LoadNextProgram)
                {
                    if (QueueController.PartProgramQueue.ContainsKey(queue.ProcessId))
                    {
                        if (QueueController.PartProgramQueue[queue.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queue.ProcessId]) != null)
                        {
                            DTOQueueModel currentQueueItem = QueueController.PartProgramQueue[queue.ProcessId][QueueController.QueueRunningIndexes[queue.ProcessId]];
                            // Each load request uses up one repetition; with RemainingReps 3, the
                            // first two requests bring it to 2 and then 1, and the third marks the
                            // item STOPPED with 0 and moves on.
                            if (currentQueueItem.RemainingReps > 1)
                                currentQueueItem.RemainingReps -= 1;
                            else
                            {
                                currentQueueItem.RemainingReps = 0;
                                currentQueueItem.Status = Constants.QUEUE_ITEM_STATUS.STOPPED;
                                // When no item follows the finished one, the index stays put and
                                // continue skips the status mirroring below for this process.
                                if (QueueController.PartProgramQueue[queue.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queue.ProcessId] +
                                                                                                         1) != null)
                                    QueueController.QueueRunningIndexes[queue.ProcessId] += 1;
                                else continue;
                                // Get if part program or job
                                if (SupportFunctions.IsValidJob(QueueController.PartProgramQueue[queue.ProcessId][QueueController.QueueRunningIndexes[queue.ProcessId]]
                                        .AbsolutePath)
                                ) {
                                    // Run job
                                    SupportFunctions.UnpackJobAndReadMetadata(
                                            QueueController.PartProgramQueue[queue.ProcessId][
                                                QueueController.QueueRunningIndexes[queue.ProcessId]].AbsolutePath,
                                            queue.ProcessId);
                                    // Activating a job returns at once, so processes later in the
                                    // status list are not handled in this call.
                                    return numericalControl.FILES_WUploadJobFilesAndActivate(queue.ProcessId,
                                        "C:\\CMS\\Active\\TMP\\pp\\job\\\\" + queue.ProcessId + "\\",
                                        "main.cnc");

                                }
                                else
                                {
                                    // A plain program is loaded from its stored path under the
                                    // fixed queue file name, and an NC error stops the whole
                                    // update.
                                    err = numericalControl.FILES_WLoadNextPartProgram(QueueController.PartProgramQueue[queue.ProcessId]
                                            [QueueController.QueueRunningIndexes[queue.ProcessId]].AbsolutePath,
                                        Constants.QUEUE_FILE_NAME);
                                    if (err.IsError()) return err;
                                }
                            }
                        }
                    }
                }

                if (QueueController.PartProgramQueue.ContainsKey(queue.ProcessId) && QueueController.PartProgramQueue[queue.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queue.ProcessId])
                    != null)
                {
                    // The NC's RUNNING and STOPPED both show as RUNNING on the item, READY maps to
                    // READY, and PAUSED maps to PAUSED; any other status leaves the item
                    // unchanged.
                    if (queue.Status == QUEUE_STATUS.RUNNING || queue.Status == QUEUE_STATUS.STOPPED)
                        QueueController.PartProgramQueue[queue.ProcessId][QueueController.QueueRunningIndexes[queue.ProcessId]].Status = Constants.QUEUE_ITEM_STATUS.RUNNING;
                    if (queue.Status == QUEUE_STATUS.READY)
                        QueueController.PartProgramQueue[queue.ProcessId][QueueController.QueueRunningIndexes[queue.ProcessId]].Status = Constants.QUEUE_ITEM_STATUS.READY;
                    if (queue.Status == QUEUE_STATUS.PAUSED)
                        QueueController.PartProgramQueue[queue.ProcessId][QueueController.QueueRunningIndexes[queue.ProcessId]].Status = Constants.QUEUE_ITEM_STATUS.PAUSED;
                }
            }
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// Returns the same list object kept in PartProgramQueue, not a copy, or an empty list when
        /// the selected process has no queue.
        /// </summary>
        public CmsError GetSelectedProcessQueue(out List<DTOQueueModel> queueList)
        {
            queueList = new List<DTOQueueModel>();
            ushort processId = 0;
            CmsError errTmp = numericalControl.PROC_RSelectedProcess(ref processId);
            if (errTmp.IsError()) return errTmp;
            if (QueueController.PartProgramQueue.ContainsKey(processId)) queueList = QueueController.PartProgramQueue[processId];
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// The item position is itemId - 1, which only holds while ids equal positions plus one;
        /// the renumbering loop below keeps that true after each move.
        /// </summary>
        public CmsError MoveQueueItems(int processId, int itemId, int newIndex, out List<DTOQueueModel> queue)
        {
            itemId--; // Remove one, because queues start at id = 1
            queue = new List<DTOQueueModel>();
            if (!QueueController.PartProgramQueue.ContainsKey(processId)) return Constants.INCORRECT_PARAMETERS_ERROR;
            if (QueueController.PartProgramQueue[processId].ElementAtOrDefault(itemId) == null
                || newIndex < 0 || newIndex >= QueueController.PartProgramQueue[processId].Count)
                return Constants.INCORRECT_PARAMETERS_ERROR;
            if (!QueueController.QueueRunningIndexes.ContainsKey(processId))
                QueueController.QueueRunningIndexes.Add(processId, 0);
            // The running index is adjusted so it keeps pointing at the same item after the move;
            // with items [A,B,C,D] and C running at index 2, moving A (index 0) to 3 lowers it to
            // 1, moving D (3) to 0 raises it to 3, and moving C itself to 0 sets it to 0.
            int runningIdx = QueueController.QueueRunningIndexes[processId];
            if (itemId < QueueController.QueueRunningIndexes[processId] && newIndex >= QueueController.QueueRunningIndexes[processId])
                QueueController.QueueRunningIndexes[processId] -= 1;
            if (newIndex <= QueueController.QueueRunningIndexes[processId] && itemId > QueueController.QueueRunningIndexes[processId])
                QueueController.QueueRunningIndexes[processId] += 1;
            // Compared against the saved runningIdx because the two checks above may already have
            // changed the stored index.
            if (itemId == runningIdx)
                QueueController.QueueRunningIndexes[processId] = newIndex;
            DTOQueueModel toMove = QueueController.PartProgramQueue[processId][itemId];
            QueueController.PartProgramQueue[processId].RemoveAt(itemId);
            QueueController.PartProgramQueue[processId].Insert(newIndex, toMove);
            // Ids are rewritten to 1..Count in list order before saving, so the persisted order
            // matches the new positions.
            for (int i = 0; i < QueueController.PartProgramQueue[processId].Count; i++)
                QueueController.PartProgramQueue[processId][i].Id = i + 1;
            using (var queueController = new QueueController())
            {
                queueController.UpdateQueueIdsAndSave(processId);
            }

            queue = QueueController.PartProgramQueue[processId];
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// Like MoveQueueItems, the 1-based itemIndex becomes a list position; a running item
        /// cannot be edited, and a new reps value also resets RemainingReps.
        /// </summary>
        public CmsError EditQueueItemReps(int processId, int itemIndex, int reps, out DTOQueueModel model)
        {
            model = new DTOQueueModel();
            itemIndex--; // Remove one, because queues start at id = 1
            if (!QueueController.PartProgramQueue.ContainsKey(processId)) return Constants.INCORRECT_PARAMETERS_ERROR;
            if (QueueController.PartProgramQueue[processId].ElementAtOrDefault(itemIndex) == null)
                return Constants.INCORRECT_PARAMETERS_ERROR;
            if (QueueController.PartProgramQueue[processId][itemIndex].Status == Constants.QUEUE_ITEM_STATUS.RUNNING) 
                return Constants.INCORRECT_PARAMETERS_ERROR;
            QueueController.PartProgramQueue[processId][itemIndex].Reps = reps;
            QueueController.PartProgramQueue[processId][itemIndex].RemainingReps = reps;
            model = QueueController.PartProgramQueue[processId][itemIndex];
            using (var queueController = new QueueController())
            {
                // The persistence call receives the 0-based position after the decrement, not the
                // original 1-based value.
                queueController.UpdateReps(processId, itemIndex, reps);
            }
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// Removes by Id rather than by position; when the id is not found, nothing changes and
        /// NO_ERROR is still returned.
        /// </summary>
        public CmsError RemoveFromQueue(int processId, int id)
        {
            if (QueueController.PartProgramQueue.ContainsKey(processId))
            {
                DTOQueueModel toRemove = QueueController.PartProgramQueue[processId].FirstOrDefault(x => x.Id == id);
                if (toRemove != null)
                {
                    int removedIdx = QueueController.PartProgramQueue[processId].IndexOf(toRemove);
                    QueueController.PartProgramQueue[processId].Remove(toRemove);
                    // Removing an item before the running one shifts the list left, so the running
                    // index is lowered to keep pointing at the same item.
                    if (QueueController.QueueRunningIndexes.ContainsKey(processId) && removedIdx < QueueController.QueueRunningIndexes[processId])
                        QueueController.QueueRunningIndexes[processId] -= 1;
                    // Remove uploaded file
                    if (File.Exists(toRemove.AbsolutePath))
                        File.Delete(toRemove.AbsolutePath);
                }
            }
            // Persists ids and order even when the process had no queue or nothing was removed.
            using (var queueController = new QueueController())
            {
                queueController.UpdateQueueIdsAndSave(processId);
            }
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// Clears the process's queue, then empties the whole job folder, which holds every
        /// process's job subfolder, and resets the running index.
        /// </summary>
        public CmsError EmptyQueue(int processId)
        {
            if (QueueController.PartProgramQueue.ContainsKey(processId)) QueueController.PartProgramQueue[processId] = new List<DTOQueueModel>();
            using (var queueController = new QueueController())
            {
                queueController.UpdateQueue();
            }

            SupportFunctions.EmptyFolder("C:\\CMS\\Active\\TMP\\pp\\job\\");
            // The indexer assignment also adds the entry when the process had no running index
            // yet.
            QueueController.QueueRunningIndexes[processId] = 0;
            return Constants.NO_ERROR;
        }

        /// <summary>
        /// The processId argument is not passed on; the NC call takes no process.
        /// </summary>
        public CmsError StartWorkingQueue(int processId)
        {
            return numericalControl.FILES_WStartQueue();
        }

        public CmsError StopWorkingQueue(int processId)
        {
            return numericalControl.FILES_WStopQueue();
        }

        /// <summary>
        /// Delegates entirely to the NC, which defines which upload folder is cleaned.
        /// </summary>
        public CmsError CleanUploadFolder()
        {
            return numericalControl.FILES_WCleanUploadFolder();
        }

        /// <summary>
        /// Accepts a bare file name only: "part.cnc" passes, while null, empty, "sub/part.cnc",
        /// names containing invalid characters or a volume separator, and the names "." and ".."
        /// are rejected.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
            if (fileName.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) >= 0) return false;
            return fileName != "." && fileName != "..";
        }
    }
}
