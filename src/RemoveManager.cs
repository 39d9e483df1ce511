/*
 * Selects processed upload records for cleanup and deletes their files. SetRemoveCandidateFiles
 * must run after AllCandidates is set; it fills RemoveCandidates according to the task type.
 * TryRemoveConfirmedFile then deletes one record's file together with its completion marker files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PublishingManager5.Tool;

namespace PublishingManager5
{
    public class RemoveManager
    {
        #region Fields

        private RemoveLog _RemoveLog;

        public RemoveLog RemoveLog
        {
            get
            {
                if (_RemoveLog == null)
                {
                    _RemoveLog = new RemoveLog();
                }
                return _RemoveLog;
            }
        }
        private List<UploadRecord> _AllCandidates;

        public List<UploadRecord> AllCandidates
        {
            get { return _AllCandidates; }
            set { _AllCandidates = value; }
        }

        private List<UploadRecord> _RemoveCandidates;

        public List<UploadRecord> RemoveCandidates
        {
            get { return _RemoveCandidates; }
            set { _RemoveCandidates = value; }
        }

        #endregion

        #region Filesets

        /// <summary>
        /// A null AllCandidates throws for the three listed tasks, and any other task type leaves
        /// RemoveCandidates empty. For RemoveConfirm, both clauses require UploadServerCode 1 and a
        /// non-system file, so CanEmail does not widen the selection beyond the RemoveHero set.
        /// </summary>
        public void SetRemoveCandidateFiles(TaskType removeCondition)
        {
            List<UploadRecord> candidates = new List<UploadRecord>();
            switch (removeCondition)
            {
                case TaskType.RemoveHero:
                    candidates = AllCandidates.Where(s => s.UploadServerCode == 1 && !s.IsSystemFile).ToList();
                    break;                
                case TaskType.RemoveEmail:
                    candidates = AllCandidates.Where(s => s.CanEmail && s.Action == UploadAction.Email && !s.IsSystemFile).ToList();
                    break;
                case TaskType.RemoveConfirm:
                    candidates = AllCandidates.Where(s => (s.UploadServerCode == 1 && !s.IsSystemFile) ||(s.CanEmail && s.UploadServerCode == 1 && !s.IsSystemFile)).ToList();
                    break;
                default:
                    break;
            }
            RemoveCandidates = candidates;
        }

        #endregion Filesets

        #region RemoveActions

        /// <summary>
        /// Checks every expected marker before deleting anything, so one missing marker leaves all
        /// files in place. Markers are deleted first and the source file last; if a deletion
        /// throws, files already deleted stay deleted. A record that is neither Hero nor email has
        /// no markers, so its file is deleted straight away.
        /// </summary>
        public bool TryRemoveConfirmedFile(UploadRecord record, out string warningMessage)
        {
            warningMessage = "";
            // Holds the marker values passed to the record's IsExtensionFileExist and
            // GetExtensionFilePath.
            List<String> extensionList = new List<String>();
            if (record.IsHero)
            {
                extensionList.Add(ApplicationParameters.HeroCompleteFilePrefix);
            }
            if (record.CanEmail)
            {
                extensionList.Add(ApplicationParameters.EmailCompleteFilePrefix);
            }
            foreach (String extension in extensionList)
            {
                Boolean cleaned = record.IsExtensionFileExist(extension);
                if (!cleaned) //check if file has upload complete file
                {
                    warningMessage = "File not fully processed (" + record.GetExtensionFilePath(extension) + ")";
                    return false;
                }
            }

            // for actual deletion
            try
            {
                foreach (String extension in extensionList)
                {
                    String cleanedFilePath = record.GetExtensionFilePath(extension);
                    File.Delete(cleanedFilePath);
                }
                File.Delete(record.FilePath);
                return true;
            }
            catch (Exception e)
            {
                warningMessage = e.Message;
                return false;
            }
        }

        #endregion
    }
}
