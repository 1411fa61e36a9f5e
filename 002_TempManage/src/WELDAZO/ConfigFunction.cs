/*
 * Reads the mod's JSON settings and pushes the slot-locking values into static fields on
 * LockesSlotsPatches. If settings.json is missing, defaults are written first and then read back.
 * Load parses the file first and only then starts the FileSystemWatcher, so later creates, edits
 * or deletes of the file trigger a full re-parse. Errors raised by the watcher go to ClsLog, which
 * appends timestamped entries to per-channel text files in a folder for the current date.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Diagnostics;
using UnityEngine;

namespace WELDAZO
{
    /// <summary>
    /// Appends messages to one text file per channel, inside a date-named folder under the user
    /// game data directory.
    /// </summary>
    public class ClsLog
    {
        private string ruta;

        public ClsLog()
        {
            // The folder is fixed when the object is built, as logs/TM/yyyy/MM/dd. Because
            // ConfigFunction holds a single static instance, every entry goes into the folder for
            // the day that instance was created.
            ruta = GameIO.GetUserGameDataDir() + Path.DirectorySeparatorChar + "logs" + Path.DirectorySeparatorChar +
                   "TM" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyy") + Path.DirectorySeparatorChar + DateTime.Now.ToString("MM") + Path.DirectorySeparatorChar + DateTime.Now.ToString("dd");
        }

        public void Log(string Message, string Channel)
        {
            // Slashes are swapped for dashes so a channel cannot reach into subfolders, e.g.
            // "Net/Sync" becomes "Net-Sync.txt".
            Channel = Channel.Replace("/", "-");
            DirectoryInfo info = new DirectoryInfo(this.ruta);
            try
            {
                // DirectoryInfo.Create also makes any missing parent folders, so the whole
                // year/month/day chain appears on first use.
                if (!info.Exists)
                {
                    info.Create();
                }

                // Any failure while creating the folder or writing is swallowed, so logging never
                // throws into the caller.
                this.WriteLog(Message, Channel);
            }
            catch (Exception)
            {
            }
        }

        private void WriteLog(string Message, string Channel)
        {
            string path = this.ruta + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + Channel + ".txt";
            try
            {
                lock (path)
                {
                    StreamWriter w;
                    // An existing file is appended to; otherwise a new one is created.
                    if (File.Exists(path))
                    {
                        w = new StreamWriter(path, append: true);
                    }
                    else
                    {
                        w = new StreamWriter(path);
                    }

                    // Each entry is a separator line, then the time of day, then the message.
                    w.WriteLine("***********************************************************************************");
                    w.WriteLine("Hora: " + string.Format("{0:HH:mm:ss}", DateTime.Now));
                    w.WriteLine("Mensaje: " + Message);
                    w.Close();
                }
            }
            catch (Exception)
            {
            }
        }


    }

    public class ConfigFunction
    {
        private static readonly string ConfigFile = "settings.json";
        /// <summary>
        /// Static fields are initialized in textual order, so FilePath must come before
        /// ConfigFilePath and before FileWatcher, which both use it.
        /// </summary>
        private static readonly string FilePath = DirectoryService.FixFolderPathSeparators(Path.Combine(GetGamePath(), "Mods/TM Storage"));
        private static readonly string ConfigFilePath = DirectoryService.FixFolderPathSeparators(Path.Combine(FilePath, ConfigFile));

        public static string Name = "[TM - Storage]";

        public static Config config;
        /// <summary>
        /// Watches only the file named by ConfigFile inside FilePath.
        /// </summary>
        private static readonly FileSystemWatcher FileWatcher = new FileSystemWatcher(FilePath, ConfigFile);

        private static ClsLog clsLog = new ClsLog();

        /// <summary>
        /// Uses the working directory when it contains Mods/TM Storage/TM.dll; otherwise it falls
        /// back to the user game data directory.
        /// </summary>
        public static string GetGamePath()
        {
            string gamepath;
            string gamePath = Directory.GetCurrentDirectory();


            if (Directory.Exists(gamePath + "/Mods/TM Storage") && File.Exists(gamePath + "/Mods/TM Storage/TM.dll"))
            {
                gamepath = gamePath;
            }
            else
            {
                gamepath = GameIO.GetUserGameDataDir();
            }

            return gamepath;
        }

        /// <summary>
        /// Parsing happens before the watcher is enabled, so no reload can run ahead of the first
        /// load.
        /// </summary>
        public static void Load()
        {
            LoadJson();
            InitFileWatcher();
        }

        private static void LoadJson()
        {
            // On first run the defaults are saved and then read back below, so a fresh file goes
            // through the same parsing as a user-edited one.
            if (!File.Exists(ConfigFilePath))
            {
                Create();
                Log.Out($"{Name} - The configuration file, created and saved");
            }

            using (var SR = new StreamReader(ConfigFilePath))
            {
                config = new Config();
                // The deserialized object replaces the one just created.
                config = JsonConvert.DeserializeObject<Config>(SR.ReadToEnd());
            }

            
            //LockSlots
            string[] lockButtons = config.lockesSlots.LockButtons.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // LockButtons holds space-separated integer KeyCode values, e.g. "308" gives a single
            // hotkey, (KeyCode)308. A non-numeric entry makes int.Parse throw, which stops the
            // load before the colours are applied.
            LockesSlotsPatches.quickLockHotkeys = new KeyCode[lockButtons.Length];

            for (int i0 = 0; i0 < lockButtons.Length; i0++)
            {
                LockesSlotsPatches.quickLockHotkeys[i0] = 
                    (KeyCode)int.Parse(lockButtons[i0]);
            }

            // A colour is four space-separated bytes in R G B A order, e.g. "212 196 0 255" gives
            // Color32(212,196,0,255). Fewer than four parts, or a value above 255, throws.
            string[] lockIconColor = config.lockesSlots.LockedSlotsIconColor.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            LockesSlotsPatches.lockIconColor = new Color32(
                        byte.Parse(lockIconColor[0]),
                        byte.Parse(lockIconColor[1]),
                        byte.Parse(lockIconColor[2]),
                        byte.Parse(lockIconColor[3]));

            string[] lockBorderColor = config.lockesSlots.LockedSlotsBorderColor.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            LockesSlotsPatches.lockBorderColor = new Color32(
                        byte.Parse(lockBorderColor[0]),
                        byte.Parse(lockBorderColor[1]),
                        byte.Parse(lockBorderColor[2]),
                        byte.Parse(lockBorderColor[3]));

            LockesSlotsPatches.ShowIconColor = config.lockesSlots.ShowIconColor;
            LockesSlotsPatches.ShowBorderColor = config.lockesSlots.ShowBorderColor;
            LockesSlotsPatches.lockModeIconVisible = config.lockesSlots.lockModeIconVisible;
            LockesSlotsPatches.Enabled = config.lockesSlots.Enabled;

            // The three UI refresh calls run only when locking is enabled.
            if (config.lockesSlots.Enabled)
            {
                LockesSlotsPatches.UpdateUI();
                LockesSlotsPatches.UpdateUIV();
                LockesSlotsPatches.UpdateUIL();
            }
        }

        /// <summary>
        /// Serializes the whole config and overwrites the file. Once the watcher is active, this
        /// write raises a change event, which re-runs LoadJson.
        /// </summary>
        public static void Save()
        {
            try
            {
                var json = JsonConvert.SerializeObject(config, Formatting.Indented);
                File.WriteAllText(DirectoryService.FixFolderPathSeparators(ConfigFilePath), json);
            }
            catch (Exception ex)
            {
                Log.Error($"{Name} - {ex.Message}");
            }
        }

        private static void Create()
        {
            // Distances are stored as strings, and AdvancedRecipes and BlockUpgradeRepair are only
            // written here and never applied in LoadJson.
            config = new Config()
            {
                lockesSlots = new LockesSlots()
                {
                    LockButtons = "308", //308, LeftAlt
                    LockedSlotsIconColor = "212 196 0 255",
                    LockedSlotsBorderColor = "0 255 0 255",
                    lockModeIconVisible = true,
                    ShowBorderColor = false,
                    ShowIconColor = true
                },
                advancedRecipes = new AdvancedRecipes()
                {
                    ReadFromContainers = true,
                    BroadcastManage = true,
                    Distance = "10",
                    DisableSender = "",
                    BindToWorkstation = "",
                    EnforceBindToWorkstation = false  
                },
                blockUpgradeRepair = new BlockUpgradeRepair()
                {
                    ReadFromContainers = true,
                    Distance = "40",
                    BlockOnNearbyEnemies = false,
                    DistanceEnemy = "30"
                }
            };

            // During the first Load this save runs before the watcher is enabled, so it triggers
            // no reload.
            Save();
        }

        private static void InitFileWatcher()
        {
            FileWatcher.NotifyFilter = NotifyFilters.LastWrite
                                     | NotifyFilters.FileName
                                     | NotifyFilters.DirectoryName
                                     | NotifyFilters.Attributes
                                     | NotifyFilters.CreationTime
                                     | NotifyFilters.Security
                                     | NotifyFilters.Size;

            // Create, change and delete events all call LoadJson; after a delete, LoadJson finds
            // no file and writes the defaults again.
            FileWatcher.Changed += OnFileChanged;
            FileWatcher.Created += OnFileChanged;
            FileWatcher.Deleted += OnFileChanged;
            FileWatcher.Error += OnError;

            FileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// FileSystemWatcher raises its events on thread-pool threads, so this reload runs off the
        /// thread that called Load.
        /// </summary>
        private static void OnFileChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                LoadJson();
            }
            catch (Exception ex)
            {
                PrintException(ex);
            }
        }

        /// <summary>
        /// Watcher errors are written to the "Error" channel of the dated log.
        /// </summary>
        private static void OnError(object sender, ErrorEventArgs e) =>
            PrintException(e.GetException());

        private static void PrintException(Exception ex)
        {
            if (ex != null)
            {
                clsLog.Log("Message: " + ex.Message + " - Stacktrace: " + ex.StackTrace, "Error");
            }

        }
    }
}
