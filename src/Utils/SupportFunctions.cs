using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using CMS_CORE_Library.Models.DataStructures;
using Step.Model.DTOModels.JobModels;

namespace Step.Utils
{
    public static class SupportFunctions
    {
        // Where jobs are unpacked, one folder per process (the adapters' own paths).
        private const string JOB_FOLDER = "C:\\CMS\\Active\\TMP\\pp\\job\\";
        private const string JOB_MAIN_FILE = "main.cnc";
        private const string JOB_METADATA_FILE = "metadata.json";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static string GetSoftwareVersionAndBuildDate()
        {
            Assembly assembly = typeof(SupportFunctions).Assembly;
            string version = assembly.GetName().Version.ToString();
            if (string.IsNullOrEmpty(assembly.Location))
                return version;
            return version + " (" + File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd") + ")";
        }

        // Minutes in one unit of a maintenance interval; a month is taken as 30 days.
        private static double MinutesPerUnit(Constants.MAINTENANCE_UNIT unit)
        {
            switch (unit)
            {
                case Constants.MAINTENANCE_UNIT.HOURS: return 60;
                case Constants.MAINTENANCE_UNIT.DAYS: return 60 * 24;
                case Constants.MAINTENANCE_UNIT.WEEKS: return 60 * 24 * 7;
                case Constants.MAINTENANCE_UNIT.MONTHS: return 60 * 24 * 30;
                default: return 1;
            }
        }

        public static double ConvertInMinutes(int interval, Constants.MAINTENANCE_UNIT unit)
        {
            return interval * MinutesPerUnit(unit);
        }

        public static double ConvertInUmeas(uint minutes, Constants.MAINTENANCE_UNIT unit)
        {
            return minutes / MinutesPerUnit(unit);
        }

        // A SCADA_MEM_TYPE by name, any case. Unknown text reads a single bit (Bool), the narrowest
        // read: the callers have no error path for it.
        public static SCADA_MEM_TYPE GetMemTypeFromString(string type)
        {
            foreach (SCADA_MEM_TYPE memType in Enum.GetValues(typeof(SCADA_MEM_TYPE)))
            {
                if (string.Equals(memType.ToString(), type?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return memType;
            }
            return SCADA_MEM_TYPE.Bool;
        }

        // Digits only: the decimal number. With letters, hasLetters is set and the text is read as a
        // base-36 number (0-9 are 0 to 9, A-Z are 10 to 35, any case), e.g. "A1" = 361.
        // Answers false, with number 0, for empty text, other characters, or a value beyond int.
        public static bool ConvertStringMachineNumberIntoNumber(string machineNumber, ref bool hasLetters, ref int number)
        {
            string text = (machineNumber ?? "").Trim().ToUpperInvariant();
            hasLetters = text.Any(c => c >= 'A' && c <= 'Z');
            number = 0;
            int radix = hasLetters ? 36 : 10;
            long value = 0;
            foreach (char c in text)
            {
                int digit = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : -1;
                if (digit < 0)
                    return false;
                value = value * radix + digit;
                if (value > int.MaxValue)
                    return false;
            }
            if (text.Length == 0)
                return false;
            number = (int)value;
            return true;
        }

        // The preview of a program as a data URI: the image named as the program's file (last path
        // segment) plus one of Constants.VALID_IMAGE_EXTENSIONS, in that order; "" when there is none.
        public static string GetImageBase64String(string folder, string fileName)
        {
            string name = (fileName ?? "").Split('/', '\\').Last();
            if (name.Length == 0)
                return "";
            foreach (string extension in Constants.VALID_IMAGE_EXTENSIONS)
            {
                string imagePath = Path.Combine(folder, name + extension);
                if (File.Exists(imagePath))
                {
                    string subtype = extension.TrimStart('.').ToLowerInvariant();
                    if (subtype == "jpg")
                        subtype = "jpeg";
                    return "data:image/" + subtype + ";base64," + Convert.ToBase64String(File.ReadAllBytes(imagePath));
                }
            }
            return "";
        }

        private static string JobFolder(int processId)
        {
            return JOB_FOLDER + "\\" + processId + "\\";
        }

        // Unpacks a job archive into its process's job folder (replacing what was there) and reads its
        // metadata.
        public static DTOJobModel UnpackJobAndReadMetadata(string jobFilePath, int processId)
        {
            string folder = JobFolder(processId);
            EmptyFolder(folder);
            Directory.CreateDirectory(folder);
            ZipFile.ExtractToDirectory(jobFilePath, folder, true);
            return ReadExtractedJobMetadata(processId);
        }

        // The metadata of the job unpacked for this process; null when nothing is unpacked there.
        public static DTOJobModel ReadExtractedJobMetadata(int processId)
        {
            string metadataPath = Path.Combine(JobFolder(processId), JOB_METADATA_FILE);
            if (!File.Exists(metadataPath))
                return null;
            return JsonSerializer.Deserialize<DTOJobModel>(File.ReadAllText(metadataPath), JsonOptions);
        }

        // A job is a file with a job extension that is a zip archive holding main.cnc.
        public static bool IsValidJob(string path)
        {
            if (!Constants.JOB_EXTENSIONS.Contains(Path.GetExtension(path)) || !File.Exists(path))
                return false;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    return archive.Entries.Any(x => x.FullName == JOB_MAIN_FILE);
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        public static int GetNextId(IEnumerable<int> ids)
        {
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        // Deletes the folder's files and subfolders; a missing folder is left alone.
        public static void EmptyFolder(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder))
                File.Delete(file);
            foreach (string directory in Directory.GetDirectories(folder))
                Directory.Delete(directory, true);
        }

        // Copies the public properties of source into the same-named public properties of target,
        // where the target's type accepts the value; the others are left as they are.
        public static void CopyProperties(object source, object target)
        {
            foreach (PropertyInfo sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                    continue;
                PropertyInfo targetProperty = target.GetType().GetProperty(sourceProperty.Name, BindingFlags.Public | BindingFlags.Instance);
                if (targetProperty == null || !targetProperty.CanWrite || targetProperty.GetIndexParameters().Length > 0
                    || !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    continue;
                targetProperty.SetValue(target, sourceProperty.GetValue(source));
            }
        }
    }
}
