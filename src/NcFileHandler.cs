/*
 * Wraps the numerical control's file and program operations and keeps a per-process part-program
 * queue in memory. Most methods first ask the control for the selected process id and then act on
 * that process, turning the control's results into DTOs and returning its CmsError unchanged. The
 * queue lives in the static QueueController.PartProgramQueue lists, keyed by process id, with
 * QueueController.QueueRunningIndexes marking the position of the item now running. Every method
 * that changes the queue also keeps that running index in step and saves the change through a
 * short-lived QueueController instance. UpdateQueue is the step that moves the queue forward from
 * the status the control reports.
 */
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using Step.Config;
using Step.Database.Controllers;
using Step.Model;
using Step.Model.Constants;
using Step.Model.DTOModels;
using Step.Model.DTOModels.JobModels;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace Step.NC
{
    public class NcFileHandler : NcHandler
    {
        public CmsError GetFileList(string path, out List<PreviewFileModel> fileList)
        {
            fileList = new List<PreviewFileModel>();
            // The list is created empty before the call so the control fills an existing instance,
            // and the out value is never null, even on error.
            return numericalControl.FILES_RGetFileList(path, ref fileList);
        }

        /// <summary>
        /// GetFileInfo
        /// </summary>
        /// <param name="path">NC path always with / at the end (windows it is changed)</param>

        public CmsError GetFileInfo(string path, out InfoFile fileInfo)
        {
            fileInfo = new InfoFile();
            CmsError err = numericalControl.FILES_RGetFileInfo(path, ref fileInfo);
            if (err.IsError())
            {
                return err;
            }

            // The preview image is looked up by the last '/'-separated segment of the name the
            // control returns, e.g. "/prog/part1.nc" gives "part1.nc"; a name ending in '/' gives
            // an empty segment, and no preview is loaded.
            string[] fNameSplit = fileInfo.Name.Split('/');
            if(fNameSplit.Length > 0) {
                string fName = fNameSplit.Last();
                if (!string.IsNullOrWhiteSpace(fName))
                {
                    fileInfo.PreviewBase64 = SupportFunctions.GetImageBase64String(@"C:\CMS\Active\TMP\pp_img\", fName);
                }
            }
            return Constants.NO_ERROR;
        }

        public bool FileExistWithNc(string path)
        {
            // For these two vendor values, a path starting with "//" is reported as missing
            // without touching the local file system; every other path, and every other vendor,
            // goes straight to File.Exists.
            if (ServerConfig.NcConfig.NcVendor == "SIEMENS" || ServerConfig.NcConfig.NcVendor == "FANUC")
            {
                if (path.StartsWith("//"))
                {
                    return false;
                }
                return File.Exists(path);
            }
            else
            {
                return File.Exists(path);
            }
        }

        /// <summary>
        /// GetActiveFileInfo
        /// </summary>
        /// <param name="path">Path to read file in CMS (CAN BE INCREMENTALLY CHANGED)</param>
        public CmsError GetActiveFileInfo(string path, out DTOActiveImageAndNameDataModel fileInfo)
        {
            fileInfo = new DTOActiveImageAndNameDataModel();

            // The program type decides the source of the name and image: a job's preview comes
            // from its extracted metadata, and any other program's preview comes from the preview
            // image folder.
            PROGRAM_TYPE_ENUM filesType = 0;
            CmsError err = numericalControl.FILES_RGetProgramType(ref filesType);
            if (err.IsError())
            {
                return err;
            }

            UInt16 id = 0; // SELECTED PROCESS
            err = numericalControl.PROC_RSelectedProcess(ref id);

            if (err.IsError())
            {
                return err;
            }

            if (filesType == PROGRAM_TYPE_ENUM.ISO_JOB)
            {
                // Job metadata is read per process id, so it has to have been unpacked for this
                // process earlier by UnpackJobAndReadMetadata; if none is found, the result is
                // FILE_NOT_FOUND_ERROR.
                DTOJobModel jobData = SupportFunctions.ReadExtractedJobMetadata(id);
                if (jobData == null)
                {
                    return Constants.FILE_NOT_FOUND_ERROR;
                }
                // Only the first metadata image is used; a job with no images gets an empty string
                // rather than null.
                string previewImage = jobData.Metadata.Generics.Images.Count() > 0 ? jobData.Metadata.Generics.Images[0].Base64 : "";
                // In the job case the displayed name comes from the caller's path argument, not
                // from the control.
                fileInfo = new DTOActiveImageAndNameDataModel { Image = previewImage, Name = Path.GetFileName(path) };
                return Constants.NO_ERROR;
            }
            string filePath = "";


            // Outside the job case the path argument is not used; the name and the image key both
            // come from the part program the control reports as selected for this process.
            err = numericalControl.PROC_RSelectedPPName(id, ref filePath);
            if (err.IsError())
            {
                return err;
            }
            fileInfo = new DTOActiveImageAndNameDataModel { Image = SupportFunctions.GetImageBase64String(@"C:\CMS\Active\TMP\pp_img\", filePath), Name = Path.GetFileName(filePath) };

            return Constants.NO_ERROR;
        }

        public CmsError LocalPartProgramFileInfo(string path, out InfoFile fileInfo)
        {
            FileInfo tmp = new FileInfo(path);
            using StreamReader file = new StreamReader(path);

            int counter = 0;
            string line;
            fileInfo = new InfoFile
            {
                Name = tmp.Name,
                CreationDate = tmp.CreationTime,
                LastModDate = tmp.LastWriteTime,
                AbsolutePath = path,
            };
            fileInfo.Content = new List<string>();
            // Only the first ten lines are kept as a content preview, so large part programs are
            // not read into memory.
            while ((line = file.ReadLine()) != null && counter < 10)
            {
                fileInfo.Content.Add(line);
                counter++;
            }

            file.Close();

            // Extensions are tried in the order of VALID_IMAGE_EXTENSIONS and the first existing
            // image wins, giving a data URI such as "data:image/png;base64,..." for ".png".
            foreach (string extension in Constants.VALID_IMAGE_EXTENSIONS)
            {
                string imageFilePath = @"C:\CMS\Active\TMP\pp_img\" + "/" + fileInfo.Name + extension;
                if (File.Exists(imageFilePath))
                {
                    fileInfo.PreviewBase64 = @"data:image/" + extension.TrimStart('.') + ";base64," + Convert.ToBase64String(File.ReadAllBytes(imageFilePath)); ;
                    break;
                }
            }

            return Constants.NO_ERROR;
        }


        public CmsError GetActiveProgramInfo(out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();

            UInt16 id = 0; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);

            if (err.IsError())
            {
                return err;
            }

            ActiveProgramDataModel tmp = new ActiveProgramDataModel();
            // The DTO below is built even when this read fails, so callers must check the returned
            // error before trusting the fields.
            err = numericalControl.FILES_RActiveProgramData(id, ref tmp);

            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = tmp.IsoLines,
                Path = tmp.Path,
                TimeLeft = tmp.TimeLeft
            };
            return err;
        }

        public CmsError SetActiveProgramInfo(string path, out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();

            UInt16 id = 1; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);
            if (err.IsError())
            {
                return err;
            }

            ActiveProgramDataModel tmp = new ActiveProgramDataModel();
            // Unlike the read method, this call hands the new path to the control and copies the
            // activated program's data it returns into the DTO.
            err = numericalControl.FILES_WSetActiveProgram(id, path, ref tmp);

            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = tmp.IsoLines,
                Path = tmp.Path,
                TimeLeft = tmp.TimeLeft
            };
            return err;
        }

        public CmsError DeactivateProgram(out DTOActiveProgramDataModel dtoData)
        {
            dtoData = new DTOActiveProgramDataModel();

            UInt16 id = 0; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);
            if (err.IsError())
            {
                return err;
            }

            ActiveProgramDataModel tmp = new ActiveProgramDataModel();
            // The control is only told to deactivate; the DTO is filled from a freshly created
            // model, not from anything the control returns.
            err = numericalControl.FILES_WDeactivateProgram(id);

            dtoData = new DTOActiveProgramDataModel
            {
                IsoLines = tmp.IsoLines,
                Path = tmp.Path,
                TimeLeft = tmp.TimeLeft
            };
            return err;
        }

        public CmsError UploadPartProgram(string localPath, string fileName, out string newFilePath)
        {
            newFilePath = "";
            // The name is checked before anything reaches the control, so a name carrying
            // directory parts cannot point the upload or the later delete outside localPath.
            if (!IsPlainFileName(fileName))
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }
            CmsError err = numericalControl.FILES_UploadPartProgram(localPath, fileName, ref newFilePath);
            if (err.IsError())
            {
                return err;
            }

            // The local copy is deleted only after a successful upload; here the folder and name
            // are joined with a backslash.
            File.Delete(localPath + "\\" + fileName);
            return err;
        }

        public CmsError UploadPartProgramAndActivate(string localPath, string fileName, out ActiveProgramDataModel programData)
        {
            programData = new ActiveProgramDataModel();
            if (!IsPlainFileName(fileName))
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }
            UInt16 id = 0; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);
            if (err.IsError())
            {
                return err;
            }

            // Files whose extension is not in JOB_EXTENSIONS take the plain upload path, which
            // also deletes the local copy, and are then activated on the selected process.
            if (!Constants.JOB_EXTENSIONS.Contains(Path.GetExtension(fileName)))
            {

                string newPath;
                err = UploadPartProgram(localPath, fileName, out newPath);
                if (err.IsError())
                {
                    return err;
                }

                return numericalControl.FILES_WSetActiveProgram(id, newPath, ref programData);
            }

            // Here localPath and fileName are joined with no separator, so localPath must already
            // end with one; the job is unpacked into a folder per process, and its "main.cnc" is
            // uploaded and activated.
            SupportFunctions.UnpackJobAndReadMetadata(localPath + fileName, id);

            return numericalControl.FILES_WUploadJobFilesAndActivate(id, @"C:\CMS\Active\TMP\pp\job\" + "\\" + id + "\\", "main.cnc");
        }

        public CmsError UploadPartProgramAndAddToQueue(string localPath, string fileName, int reps, out DTOQueueModel queueItem)
        {
            queueItem = new DTOQueueModel();
            if (!IsPlainFileName(fileName))
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }

            UInt16 id = 0; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);
            if (err.IsError())
            {
                return err;
            }

            // Nothing is sent to the control here; the file stays at AbsolutePath (localPath +
            // fileName, so localPath must end with a separator) until UpdateQueue loads it.
            queueItem = new DTOQueueModel
            {
                PartProgramName = fileName,
                Reps = reps,
                RemainingReps = reps,
                AbsolutePath = localPath + fileName,
                Status = QUEUE_ITEM_STATUS.InQueue
            };
            if (!QueueController.PartProgramQueue.ContainsKey(id))
            {
                QueueController.PartProgramQueue.Add(id, new List<DTOQueueModel>());
            }

            // The new Id comes from the ids already in this process's queue, and the item is
            // appended, so it runs after everything queued before it.
            queueItem.Id = SupportFunctions.GetNextId(QueueController.PartProgramQueue[id].Select(x => x.Id));
            QueueController.PartProgramQueue[id].Add(queueItem);
            // The in-memory queue is changed first and then saved through a new QueueController
            // that is disposed right away.
            using (QueueController queueController = new QueueController())
            {
                queueController.UpdateQueue();
            }

            return err;
        }

        public CmsError UpdateQueue()
        {
            List<QueueStatusModel> queueStatus = new List<QueueStatusModel>();
            CmsError err = numericalControl.FILES_RQueueData(ref queueStatus);
            if (err.IsError())
            {
                return err;
            }

            foreach (QueueStatusModel queueStatusModel in queueStatus)
            {
                // A process seen for the first time starts at running index 0, the first queue
                // item.
                if (!QueueController.QueueRunningIndexes.ContainsKey(queueStatusModel.ProcessId))
                {
                    QueueController.QueueRunningIndexes.Add(queueStatusModel.ProcessId, 0); // 0 is the default, when is ran reset it to 0, because is at the beggining
                }
                // Moving forward happens only when the control asks for the next program and an
                // item exists at the running index; processes with no queue are skipped here.
                if (queueStatusModel.LoadNextProgram &&
                    QueueController.PartProgramQueue.ContainsKey(queueStatusModel.ProcessId) &&
                    QueueController.PartProgramQueue[queueStatusModel.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]) != null)
                {
                    DTOQueueModel runningQueueitem = QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]];
                    // Repetitions are counted down one per request: with Reps 3, the requests
                    // leave 2, then 1, and on the third the item becomes Done with 0 left.
                    if (runningQueueitem.RemainingReps > 1)
                    {
                        runningQueueitem.RemainingReps--;
                    }
                    else
                    {
                        runningQueueitem.RemainingReps = 0;
                        runningQueueitem.Status = QUEUE_ITEM_STATUS.Done;
                        // The index moves forward only when a next item exists; on the last item
                        // the loop continues to the next process, so the finished item stays Done
                        // and the status mapping below is skipped.
                        if (QueueController.PartProgramQueue[queueStatusModel.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queueStatusModel.ProcessId] + 1) != null)
                        {
                            QueueController.QueueRunningIndexes[queueStatusModel.ProcessId] ++;
                        }
                        else
                        {
                            continue;
                        }

                        // A job entry is unpacked and activated straight away, and the method
                        // returns at once, so processes later in queueStatus are not updated in
                        // this call.
                        if (SupportFunctions.IsValidJob(QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].AbsolutePath))
                        {
                            SupportFunctions.UnpackJobAndReadMetadata(QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].AbsolutePath, queueStatusModel.ProcessId);
                            return numericalControl.FILES_WUploadJobFilesAndActivate(queueStatusModel.ProcessId, @"C:\CMS\Active\TMP\pp\job\" + "\\" + queueStatusModel.ProcessId + "\\", "main.cnc");
                        }
                        // Non-job entries are loaded as the next program under the fixed
                        // QUEUE_FILE_NAME; an error stops the loop and is returned.
                        err = numericalControl.FILES_WLoadNextPartProgram(QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].AbsolutePath, Constants.QUEUE_FILE_NAME);
                        if (err.IsError())
                        {
                            return err;
                        }
                    }
                }
                if (QueueController.PartProgramQueue.ContainsKey(queueStatusModel.ProcessId) &&
                    QueueController.PartProgramQueue[queueStatusModel.ProcessId].ElementAtOrDefault(QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]) != null)
                {
                    // The control's status is copied onto the item at the running index: Running
                    // and Done both show as Running, Idle puts it back to InQueue, and Error marks
                    // it Error.
                    if (queueStatusModel.Status == QUEUE_STATUS.Running || queueStatusModel.Status == QUEUE_STATUS.Done)
                    {
                        QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].Status = QUEUE_ITEM_STATUS.Running;
                    }
                    if(queueStatusModel.Status == QUEUE_STATUS.Idle)
                    {
                        QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].Status = QUEUE_ITEM_STATUS.InQueue;
                    }
                    if (queueStatusModel.Status == QUEUE_STATUS.Error)
                    {
                        QueueController.PartProgramQueue[queueStatusModel.ProcessId][QueueController.QueueRunningIndexes[queueStatusModel.ProcessId]].Status = QUEUE_ITEM_STATUS.Error;
                    }
                }
            }

            return Constants.NO_ERROR;
        }

        public CmsError GetSelectedProcessQueue(out List<DTOQueueModel> queueList)
        {
            queueList = new List<DTOQueueModel>();
            UInt16 id = 0; // SELECTED PROCESS
            CmsError err = numericalControl.PROC_RSelectedProcess(ref id);
            if (err.IsError())
            {
                return err;
            }

            queueList = new List<DTOQueueModel>();
            if (QueueController.PartProgramQueue.ContainsKey(id))
            {
                // The shared queue list itself is returned, so changes the caller makes to it
                // change the live queue.
                queueList = QueueController.PartProgramQueue[id];
            }

            return Constants.NO_ERROR;
        }

        /// <summary>
        /// itemId is treated as a 1-based position while newIndex is already 0-based and must lie
        /// in 0..Count-1.
        /// </summary>
        public CmsError MoveQueueItems(int processId, int itemId, int newIndex ,out List<DTOQueueModel> queue)
        {
            // DataStructures are works with indexes at 0;
            itemId--;

            queue = new List<DTOQueueModel>();
            if (!QueueController.PartProgramQueue.ContainsKey(processId))
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }

            if(QueueController.PartProgramQueue[processId].ElementAtOrDefault(itemId) == null
               || newIndex < 0 || newIndex >= QueueController.PartProgramQueue[processId].Count)
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }
            if (!QueueController.QueueRunningIndexes.ContainsKey(processId))
            {
                QueueController.QueueRunningIndexes.Add(processId, 0);
            }

            int runningIndex = QueueController.QueueRunningIndexes[processId];
            // The running index follows the running item: with the running item at 2, moving item
            // 0 to 3 shifts it to 1, and moving item 4 to 1 shifts it to 3.
            if(itemId < QueueController.QueueRunningIndexes[processId] && newIndex >= QueueController.QueueRunningIndexes[processId])
            {
                QueueController.QueueRunningIndexes[processId] -= 1;
            }
            if(newIndex <= QueueController.QueueRunningIndexes[processId] && itemId > QueueController.QueueRunningIndexes[processId])
            {
                QueueController.QueueRunningIndexes[processId] += 1;
            }
            // Both checks above use strict inequalities against the running index, so they never
            // apply when the running item itself is moved; in that case the index takes newIndex.
            if (itemId == runningIndex)
            {
                QueueController.QueueRunningIndexes[processId] = newIndex;
            }
            DTOQueueModel queueItem = QueueController.PartProgramQueue[processId][itemId];
            QueueController.PartProgramQueue[processId].RemoveAt(itemId);
            QueueController.PartProgramQueue[processId].Insert(newIndex, queueItem);

            // Ids are renumbered 1..Count after every move, so afterwards Id and 1-based position
            // match.
            for (int i = 0; i < QueueController.PartProgramQueue[processId].Count(); i++)
            {
                QueueController.PartProgramQueue[processId][i].Id = i + 1;
            }

            using (QueueController queueController = new QueueController())
            {
                queueController.UpdateQueueIdsAndSave(processId);
            }
            queue = QueueController.PartProgramQueue[processId];
            return Constants.NO_ERROR;
        }

        public CmsError EditQueueItemReps(int processId, int itemIndex, int reps, out DTOQueueModel model)
        {
            model = new DTOQueueModel();
            // DataStructures are works with indexes at 0;
            itemIndex--;

            if (!QueueController.PartProgramQueue.ContainsKey(processId))
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }

            if (QueueController.PartProgramQueue[processId].ElementAtOrDefault(itemIndex) == null)
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }

            // A running item cannot be edited; Reps and RemainingReps are both reset, so any
            // repetitions already done on the item are counted again.
            if(QueueController.PartProgramQueue[processId][itemIndex].Status == QUEUE_ITEM_STATUS.Running)
            {
                return Constants.INCORRECT_PARAMETERS_ERROR;
            }

            QueueController.PartProgramQueue[processId][itemIndex].Reps = reps;
            QueueController.PartProgramQueue[processId][itemIndex].RemainingReps = reps;
            model = QueueController.PartProgramQueue[processId][itemIndex];
            using (QueueController queueController = new QueueController())
            {
                // The already 0-based index is passed on for saving.
                queueController.UpdateReps(processId, itemIndex, reps);
            }
            return Constants.NO_ERROR;
        }

        public CmsError RemoveFromQueue(int processId, int id)
        {
            if (QueueController.PartProgramQueue.ContainsKey(processId))
            {
                // Here the item is found by Id, not by position, and an unknown Id or process
                // leaves the queue unchanged while the method still saves and returns NO_ERROR.
                DTOQueueModel itemToRemove = QueueController.PartProgramQueue[processId].FirstOrDefault(x => x.Id == id);
                if (itemToRemove != null)
                {
                    int removedIndex = QueueController.PartProgramQueue[processId].IndexOf(itemToRemove);
                    QueueController.PartProgramQueue[processId].Remove(itemToRemove);
                    // Removing an item before the running one moves the running index back by one,
                    // so it keeps pointing at the same item.
                    if (QueueController.QueueRunningIndexes.ContainsKey(processId) && removedIndex < QueueController.QueueRunningIndexes[processId])
                    {
                        QueueController.QueueRunningIndexes[processId] -= 1;
                    }
                    // The queued file on local disk is deleted along with its entry.
                    if (File.Exists(itemToRemove.AbsolutePath))
                    {
                        File.Delete(itemToRemove.AbsolutePath);
                    }
                }

            }
            using (QueueController controller = new QueueController())
            {
                controller.UpdateQueueIdsAndSave(processId);
            }
            return Constants.NO_ERROR;
        }
        public CmsError EmptyQueue(int processId)
        {
            if (QueueController.PartProgramQueue.ContainsKey(processId))
            {
                // The list is replaced, not cleared, so a list a caller got earlier from
                // GetSelectedProcessQueue keeps its old items.
                QueueController.PartProgramQueue[processId] = new List<DTOQueueModel>();
            }

            using (QueueController controller = new QueueController())
            {
                controller.UpdateQueue();
            }
            // The whole job folder is emptied, and it holds the per-process job subfolders, so
            // unpacked jobs of every process are removed, not only this one's.
            SupportFunctions.EmptyFolder(@"C:\CMS\Active\TMP\pp\job\");
            // The indexer assignment adds the key if it is missing, so the running index is 0
            // afterwards in every case.
            QueueController.QueueRunningIndexes[processId] = 0;
            return Constants.NO_ERROR;
        }

        public CmsError StartWorkingQueue(int processId)
        {
            // processId is not passed on; start and stop go to the control as a single call
            // without a process id.
            return numericalControl.FILES_WStartQueue();
        }
        public CmsError StopWorkingQueue(int processId)
        {
          return numericalControl.FILES_WStopQueue();
        }

        public CmsError CleanUploadFolder()
        {
            return numericalControl.FILES_WCleanUploadFolder();
        }

        private static bool IsPlainFileName(string fileName)
        {
            // Rejects empty names, "." and "..", and any character invalid in a file name, which
            // includes the directory separator, so only a bare name inside the upload folder is
            // accepted.
            return !string.IsNullOrEmpty(fileName)
                && fileName != "."
                && fileName != ".."
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
