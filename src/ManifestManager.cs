/*
 * Reads a manifest text file into a list of UploadRecord entries and works out which upload,
 * email, confirm and remove tasks the UI should queue. ReadManifest first calls ReadManifestHeader
 * to consume the leading '#' lines, which set properties such as Revision and Destination and fill
 * UploadTaskDefinition. It then parses each later line using the header's Destination and
 * Revision. The candidate lists and counts are rebuilt from UploadRecords on every read, and the
 * Can… flags combine them with UploadTaskDefinition to choose what QueueTasks returns.
 * StatusModelDictionary holds one shared TaskViewModel per TaskType, so the same tile object comes
 * back each time a task is queued.
 */
using PublishingManager5.Tool;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace PublishingManager5
{
    public class ManifestManager
    {
        /// <summary>
        /// Pack URI prefix for images in the PublishingManager5 assembly; CreateStatusViewModel
        /// appends an image file name to it.
        /// </summary>
        private const string ImageBase = "/PublishingManager5;component/Images/";
        #region Manifest property

        public bool IsAlphaTest { get; set; }

        public int Protocol { get; set; }

        public int Revision { get; set; }

        public string Source { get; set; }

        public string Version { get; set; }

        public string Destination { get; set; }



        #endregion

        #region UI Status

        /// <summary>
        /// Filled once by the StatusModelDictionary getter and not replaced afterwards, so every
        /// caller shares the same TaskViewModel instances.
        /// </summary>
        private Dictionary<TaskType, TaskViewModel> _StatusModelDictionary;

        public List<UploadRecord> SystemFileCandidates
        {
            get
            {
                return UploadRecords.Where(s=>s.IsSystemFile && s.IsHero).ToList();
            }
        }
        /// <summary>
        /// Counts system files whether or not Hero is defined, unlike DocumentNumber, which is 0
        /// unless Hero is set to Run.
        /// </summary>
        public int SytemFileNumber
        {
            get
            {
                if(SystemFileCandidates != null)
                {
                    return SystemFileCandidates.Count;
                }
                return 0;
            }
        }

        public List<UploadRecord> DocumentCandidates
        {
            get
            {
                return UploadRecords.Where(s=>s.IsHero && s.IsSystemFile == false).ToList();
            }
        }
        public int DocumentNumber
        {
            get
            {
                // Documents count only when the header, or the fallback in ReadManifest, has set
                // Hero to Run; otherwise this returns 0 even when DocumentCandidates is not empty.
                if (IsDefineRunTaskAtManifest(UploadAction.Hero))
                {
                
                    if (DocumentCandidates != null)
                    {
                        return DocumentCandidates.Count;
                    }
                }
                return 0;
            }
        }
        public List<UploadRecord> EmailCandidates
        {
            get
            {
                return UploadRecords.Where(s => s.CanEmail && s.MailTo != string.Empty).ToList();
            }
        }
        /// <summary>
        /// This count ignores UploadTaskDefinition; CanEmail adds the check that Email is set to
        /// Run.
        /// </summary>
        public int EmailNumber
        {
            get
            {
                return EmailCandidates.Count;
            }
        }
        public int TotalHeroFiles
        {
            get
            {
                // Example: 2 system files and 5 documents with Hero set to Run give 7. With Hero
                // not set to Run the documents count 0 and the total is 2.
                return SytemFileNumber + DocumentNumber;
            }
        }
        public List<UploadRecord> ConfirmCandidates
        {
            get
            {
                // Unlike DocumentCandidates, this also drops records whose UploadServerCode is 1,
                // so the confirm count can be smaller than the document count.
                return UploadRecords.Where(s => s.UploadServerCode != 1 && s.IsSystemFile == false && s.IsHero).ToList();
            }
        }
        /// <summary>
        /// Returns a new list of every record for which IsExtensionFileExist(removeExtension) is
        /// true, in UploadRecords order. The list may be empty.
        /// </summary>
        public List<UploadRecord> RemoveCandidates(string removeExtension)
        {
            List<UploadRecord> removeList = new List<UploadRecord>();

            foreach(var item in UploadRecords)
            {
                if (item.IsExtensionFileExist(removeExtension))
                {
                    removeList.Add(item);
                }
            }
            return removeList;
        }
        public int TotalConfirmNumber
        {
            get
            {
                if (ConfirmCandidates != null)
                {
                    return ConfirmCandidates.Count;
                }
                return 0;
            }
        }
        public bool CanConfirmHero
        {
            get
            {

                if (ConfirmCandidates != null && ConfirmCandidates.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Dictionary<TaskType, TaskViewModel> StatusModelDictionary
        {
            get
            {
                // Keys are added once here, and QueueTasks indexes this dictionary directly, so
                // any TaskType it looks up must be added in this block or the lookup throws
                // KeyNotFoundException.
                if (_StatusModelDictionary == null)
                {
                    _StatusModelDictionary = new Dictionary<TaskType, TaskViewModel>();
                    // Each entry takes an image name from the Images folder and an RGB tile
                    // colour. Hero, SystemFile and Confirm share the same image and colour, and so
                    // do the three remove tasks.
                    _StatusModelDictionary.Add(TaskType.Manifest, CreateStatusViewModel("System.jpg", 237, 157, 0, TaskType.Manifest));
                    _StatusModelDictionary.Add(TaskType.Hero, CreateStatusViewModel("FTP.png", 41, 57, 85, TaskType.Hero));
                    _StatusModelDictionary.Add(TaskType.SystemFile, CreateStatusViewModel("FTP.png", 41, 57, 85, TaskType.SystemFile));
                    _StatusModelDictionary.Add(TaskType.Email, CreateStatusViewModel("Email.png", 27, 161, 226, TaskType.Email));
                    _StatusModelDictionary.Add(TaskType.Confirm, CreateStatusViewModel("FTP.png", 41, 57, 85, TaskType.Confirm));
                    _StatusModelDictionary.Add(TaskType.RemoveConfirm, CreateStatusViewModel("trash.png", 153, 0, 0, TaskType.RemoveConfirm));

                    _StatusModelDictionary.Add(TaskType.RemoveEmail, CreateStatusViewModel("trash.png", 153, 0, 0, TaskType.RemoveEmail));
                    _StatusModelDictionary.Add(TaskType.RemoveHero, CreateStatusViewModel("trash.png", 153, 0, 0, TaskType.RemoveHero));
                    _StatusModelDictionary.Add(TaskType.Waiting, CreateStatusViewModel("clock.png", 210, 105, 30, TaskType.Waiting));
                    _StatusModelDictionary.Add(TaskType.Error, CreateStatusViewModel("stop.png", 0, 102, 0, TaskType.Error));
                    _StatusModelDictionary.Add(TaskType.Complete, CreateStatusViewModel("Check.png", 0, 102, 0, TaskType.Complete));
                }
                return _StatusModelDictionary;
            }
        }

        #endregion

        #region Manfiest Setting

        private Dictionary<UploadAction, UploadTaskAction> _UploadTaskDefinition;

        public Dictionary<UploadAction, UploadTaskAction> UploadTaskDefinition
        {
            get
            {
                // The first read creates the dictionary with Confirm set to Run, so Confirm is
                // defined before any header line is read. A dictionary given through the setter
                // does not get that default.
                if (_UploadTaskDefinition == null)
                {
                    _UploadTaskDefinition = new Dictionary<UploadAction, UploadTaskAction>();

                    SetupDefaultUploadAction();
                }
                return _UploadTaskDefinition;
            }
            set
            {
                _UploadTaskDefinition = value;
            }
        }



        #endregion

        #region Upload Records

        private List<UploadRecord> _UploadRecords;

        public string FilePath { get; set; }

        public bool HasReadingError
        {
            get
            {
                if(!string.IsNullOrEmpty(ErrorMessage))
                {
                    return true;
                }
                return false;
            }
        }

        public string ErrorMessage { get; set; }
        public LogHelper LogHelper { get; set; }
        public List<UploadRecord> UploadRecords
        {
            get
            {
                if (_UploadRecords == null)
                {
                    _UploadRecords = new List<UploadRecord>();
                }

                return _UploadRecords;
            }
        }

        /// <summary>
        /// Records are appended to UploadRecords, and this method does not clear it, so two calls
        /// on one instance hold the records of both files.
        /// </summary>
        public List<UploadRecord> ReadManifest(string filePath)
        {
            FilePath = filePath;
            if (System.IO.File.Exists(filePath))
            {
                // The reader is closed explicitly before each rethrow below and after the record
                // loop.
                System.IO.TextReader textReader = new System.IO.StreamReader(filePath);

                #region Skip header
                string dataText;
                try
                {
                    dataText = ReadManifestHeader(textReader);
                }
                catch
                {
                    textReader.Close();
                    throw;
                }

                #endregion


                // ReadManifestHeader returns the first line that does not start with '#', so that
                // line is the first record. Reading stops at the first empty line or at end of
                // file, so lines after a blank line are not read.
                while (!string.IsNullOrEmpty(dataText))
                {
                    UploadRecord record = new UploadRecord();

                    try
                    {
                        // Parsing uses the header's Destination and Revision, so the header must
                        // be read before this loop.
                        record.Parse(dataText, Destination, Revision, ApplicationParameters.UserName);
                    }
                    catch (Exception ex)
                    {
                        textReader.Close();
                        throw ex;
                    }
                    // Raised only after a successful Parse. Starting from 1, it is 3 after two
                    // good lines, so if the third line fails it names that failing data line.
                    ErrorRowIndicator++;

                    if (ApplicationParameters.IsStandAlone)
                    {
                        // In stand-alone mode each record is given the folder that holds the
                        // manifest.
                        record.UpdateFilePath(System.IO.Path.GetDirectoryName (filePath));
                    }
                    // Ignore records are parsed and counted in ErrorRowIndicator but are not kept,
                    // so they appear in no candidate list.
                    if (record.Action != UploadAction.Ignore)
                    {
                        UploadRecords.Add(record);
                    }

                    dataText = textReader.ReadLine();
                }

                // When the header defined neither Hero nor Email, Hero is set to Run. If either
                // one is present, even with a value other than Run, nothing is added.
                if (!UploadTaskDefinition.ContainsKey(UploadAction.Hero) && !UploadTaskDefinition.ContainsKey(UploadAction.Email))
                {
                    UploadTaskDefinition.Add(UploadAction.Hero, UploadTaskAction.Run);
                }

                textReader.Close();


                // Copies each record's file, when it exists, into Backup under the manifest's
                // folder, inside a subfolder named by the current time in yyyy-MM-dd HH-mm-ss
                // form. Only the file name is kept, so two records whose files share a name
                // overwrite each other there.
                if (Properties.Settings.Default.BackupUpload)
                {
                    string lastFolder = System.IO.Path.GetDirectoryName(filePath);
                    string backupFolder = lastFolder + @"\Backup";
                    string backupFolderWithTime = backupFolder + @"\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

                    if (!System.IO.Directory.Exists(backupFolder))
                    {
                        System.IO.Directory.CreateDirectory(backupFolder);
                    }

                    if (!System.IO.Directory.Exists(backupFolderWithTime))
                    {
                        System.IO.Directory.CreateDirectory(backupFolderWithTime);
                    }
                    string fileFolder;
                    string backupPathFile;
                    foreach (var item in UploadRecords)
                    {
                        fileFolder = item.FilePath;

                        backupPathFile = backupFolderWithTime + @"\" + System.IO.Path.GetFileName(fileFolder);
                        if (System.IO.File.Exists(fileFolder))
                        {
                            System.IO.File.Copy(fileFolder, backupPathFile, true);
                        }
                    }
                }
            }
            else
            {
                // A missing file sets ErrorMessage, which HasReadingError and HasReadManifest
                // report, then logs it and throws. LogHelper must be assigned before this point.
                // An empty path gives a different message from a path that does not exist.
                if (string.IsNullOrEmpty(filePath))
                {
                    ErrorMessage = "Expected manifest path parameter";
                }
                else
                {
                    ErrorMessage = "System.Manifest.txt was not found " + filePath;
                }
                LogHelper.WriteFullLog(ErrorMessage);
                throw new Exception(ErrorMessage);
            }

            return UploadRecords;
        }

        /// <summary>
        /// Public and not reset by ReadManifest, so a second read on the same instance continues
        /// counting from where the first read stopped.
        /// </summary>
        public int ErrorRowIndicator = 1;

        private void SetupDefaultUploadAction()
        {
            _UploadTaskDefinition.Add(UploadAction.Confirm, UploadTaskAction.Run);
        }


        /// <summary>
        /// Applies each leading '#' line as a header setting and returns the first line that does
        /// not start with '#', or null at end of file. A null reader is replaced by a new reader on
        /// FilePath.
        /// </summary>
        public string ReadManifestHeader(System.IO.TextReader textReader)
        {
            if (textReader == null)
            {
                textReader = new System.IO.StreamReader(FilePath);
            }
            string dataText = textReader.ReadLine();

            #region Skip header


            while (dataText != null && dataText.StartsWith("#"))
            {
                // Every '#' and '-' in the whole line is removed before splitting on '|'. For
                // example, "#Revision|3" gives ["Revision","3"], and "#Source|a-b" gives
                // ["Source","ab"]. A line without a key or a value, such as a plain comment, reads
                // null in their place.
                string[] manifestSetting = dataText.Replace("#", "").Replace("-", "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // Padding to two entries lets manifestSetting[1] be read for every line. Resize
                // fills the missing entries with null, and a line with three or more parts keeps
                // all of them.
                Array.Resize(ref manifestSetting, Math.Max(manifestSetting.Length, 2));
                // A line made only of '#', '-' or '|' leaves manifestSetting[0] null. A null
                // string matches no case, so the line goes to default.
                switch (manifestSetting[0])
                {
                    // AlphaTest needs no value: the key alone sets the flag.
                    case "AlphaTest":
                        IsAlphaTest = true;
                        break;
                    case "Revision":
                        int value = 0;
                        // A missing or non-numeric value leaves Revision unchanged.
                        if (int.TryParse(manifestSetting[1], out value))
                        {
                            Revision = value;
                        }
                        break;
                    case "Version":
                        Version = manifestSetting[1];
                        break;
                    case "Source":
                        Source = manifestSetting[1];
                        break;
                    case "Destination":
                        // Because of the padding, this branch runs only for lines with exactly one
                        // value. For example, '#Destination|Hero' sets Destination to Hero and, if
                        // Hero is not yet defined, adds Hero as Run. A value that is not a Hero or
                        // Email name still sets Destination. Numeric text accepted by
                        // Enum.TryParse is filtered out by the inner switch.
                        if(manifestSetting.Count() == 2)
                        {
                            Destination = manifestSetting[1];
                          UploadAction  action = UploadAction.Hero;
                         UploadTaskAction   task = UploadTaskAction.Run;
                            if (Enum.TryParse(manifestSetting[1], out action))
                            {
                                if (UploadTaskDefinition.ContainsKey(action) == false)
                                {
                                    switch (manifestSetting[1])
                                    {
                                        case "Hero":
                                        case "Email":
                                            UploadTaskDefinition.Add(action, task);
                                            break;
                                    }

                                }
                            }
                        }
                        break;
                    case "Protocol":
                        string protocolText = manifestSetting[1];
                        int protocolSetting = 0;
                        // A missing or non-numeric value sets Protocol to 1 instead of leaving it
                        // unchanged: '#Protocol|x' gives 1 and '#Protocol|2' gives 2.
                        if (!int.TryParse(protocolText, out protocolSetting))
                        {
                            protocolSetting = 1;
                        }
                        Protocol = protocolSetting;
                        break;
                    default:
                        // Any other key is treated as an UploadAction name with an
                        // UploadTaskAction value.
                        ReadUploadProcess(manifestSetting[0], manifestSetting[1]);
                        break;
                }

                dataText = textReader.ReadLine();
            }
            #endregion
            return dataText;
        }


        /// <summary>
        /// Both texts must parse as enum members, or the line is ignored. An action that is already
        /// defined throws, and only Hero and Email are stored. Example: a second '#Email|Run'
        /// throws. Because Confirm is preset, '#Confirm|Run' throws too, and '#Hero|Run' after a
        /// '#Destination|Hero' line also throws.
        /// </summary>
        private void ReadUploadProcess(string task, string value)
        {
            UploadAction action = UploadAction.Hero;
            UploadTaskAction setting = UploadTaskAction.Run;
            if (Enum.TryParse(task, out action))
            {
                if (Enum.TryParse(value, out setting))
                {
                    if (UploadTaskDefinition.ContainsKey(action) == true)
                    {
                        throw new Exception(action + "defines twice");
                    }
                    else
                    {

                        switch (task)
                        {
                            case "Hero":
                            case "Email":
                                UploadTaskDefinition.Add(action, setting);
                                break;
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Returns false when ErrorMessage is set or no record was kept, so a manifest whose lines
        /// are all Ignore counts as not read.
        /// </summary>
        public bool HasReadManifest()
        {
            if (HasReadingError)
            {
                return false;
            }
            else if (UploadRecords == null || UploadRecords.Count == 0)
            {
                return false;
            }

            return true;
        }
        public bool CanUploadToHero
        {
            get
            {

                // Needs Hero set to Run and at least one system file or document.
                if (IsDefineRunTaskAtManifest(UploadAction.Hero))
                {
                    if (TotalHeroFiles > 0)
                    {
                        return true;
                    }
                    else return false;

                    
                }
                else
                {
                    return false;
                }
            }
        }

        public bool CanEmail
        {
            get
            {

                if (IsDefineRunTaskAtManifest(UploadAction.Email))
                {
                    if (EmailNumber > 0)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }
        private bool IsDefineRunTaskAtManifest(UploadAction action)
        {

            // An action missing from the dictionary is treated the same as one set to a value
            // other than Run.
            return UploadTaskDefinition.ContainsKey(action) && UploadTaskDefinition[action] == UploadTaskAction.Run;
        }


        /// <summary>
        /// Order is system files, documents, hero removal, email, email removal, confirm, confirm
        /// removal. The email pair is added only when CanEmail is true, and the other five only
        /// when CanUploadToHero is true. Confirm follows CanUploadToHero and does not consult
        /// CanConfirmHero or the Confirm entry. Every returned collection holds the same shared
        /// TaskViewModel objects.
        /// </summary>
        public ObservableCollection<TaskViewModel> QueueTasks()
        {
            ObservableCollection<TaskViewModel> Tasks = new ObservableCollection<TaskViewModel>();
            if (CanUploadToHero)
            {
                    Tasks.Add(StatusModelDictionary[TaskType.SystemFile]);
                    Tasks.Add(StatusModelDictionary[TaskType.Hero]);
                    Tasks.Add(StatusModelDictionary[TaskType.RemoveHero]);
            }
            if (CanEmail)
            {
                Tasks.Add(StatusModelDictionary[TaskType.Email]);
                //RemoveEmail
                Tasks.Add(StatusModelDictionary[TaskType.RemoveEmail]);
            }
            if (CanUploadToHero)
            {
                Tasks.Add(StatusModelDictionary[TaskType.Confirm]);
                
                  Tasks.Add(StatusModelDictionary[TaskType.RemoveConfirm]);
            }
            
            return Tasks;
        }

        #endregion
        private TileStatusViewModel CreateTileViewModel(string imageName, byte red, byte green, byte blue)
        {

            TileStatusViewModel tileStatusViewModel = new TileStatusViewModel()
            {
                ImagePath = ImageBase + imageName,
                TileColor = System.Windows.Media.Color.FromRgb(red, green, blue)
            };
            return tileStatusViewModel;
        }

        private TaskViewModel CreateStatusViewModel(string imageName, byte red, byte green, byte blue, TaskType taskType)
        {
        
            TaskViewModel statusThumbViewModel = new TaskViewModel()
            {
                TaskType = taskType,
                ImagePath = ImageBase + imageName,
                TileMessage = StringTool.SplitUpperCaseText ( taskType.ToString()),
                TileColor = System.Windows.Media.Color.FromRgb(red, green, blue)
            };
            return statusThumbViewModel;
        }

        /// <summary>
        /// Counts are read when this is called. Remove tasks get only a label and no SetSummary, so
        /// their TotalNumber stays 0 and GetPercentage reports 100. Types without a case, such as
        /// Manifest or Waiting, get a report with only Task set.
        /// </summary>
        public SummaryReport CreateSummary(TaskType task)
        {
            SummaryReport result = new SummaryReport();
            result.Task = task;

            switch (task)
            {
                case TaskType.SystemFile:
                    result.Label = "Hero Sync";
                    result.SetSummary(SystemFileCandidates.Count);
                    break;
                case TaskType.Hero:
                    result.Label = "Hero Documents";
                    result.SetSummary(DocumentCandidates.Count);
                    break;
                case TaskType.Email:
                    result.Label = "Email Documents";
                    result.SetSummary(EmailCandidates.Count);
                    break;
                case TaskType.Confirm:
                    result.Label = "Hero Documents Confirmed";
                    result.SetSummary(ConfirmCandidates.Count);
                    break;
                case TaskType.RemoveHero:
                case TaskType.RemoveEmail:
                case TaskType.RemoveConfirm:
                    result.Label = "Removed Documents";
                    break;
            }
            return result;
        }
    }
}
