/*
 * Persists game progress and small raw text files to an XNA storage device, through one
 * process-wide SaveManager reached by Instance. Loads and saves can run on a worker thread that
 * takes Util.Utility.DefaultCulture. When such a thread finishes, it calls a one-shot callback
 * held in a field, and the field is cleared before the callback is invoked. Every operation first
 * resolves the device through _checkStorageDevice, then opens a container, builds a file path for
 * the slot and reads or writes bytes converted from strings. The Save object carries state both
 * ways: createFromLevelDataBase and getSaveContent turn level state into save text, and
 * createFromData turns loaded text back into state.
 */
using System.IO;
using System;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;


namespace BELLERO.Managers.BTM
{
    public class SaveManager
    {
        /// <summary>
        /// Threshold in bytes for isStorageModeLookLikeHDD: a device reporting exactly
        /// 1,000,000,000 bytes or less, such as a 512 MB unit, is not treated as a hard drive.
        /// </summary>
        const float Gigabyte = 1000000000.0f;

        /// <summary>
        /// Describes the current storage device to save data to and load from.
        /// </summary>
        StorageDevice m_storageDevice;

        /// <summary>
        /// Set while a save runs; saves are serialised through m_saveLock.
        /// </summary>
        bool m_bSavingInProgress = false;
        private readonly object m_saveLock = new object();
        /// <summary>
        /// Reused for every load and save: it is filled from the level database before a save and
        /// from file text after a load.
        /// </summary>
        Save m_save;
        protected static SaveManager m_Instance;

        /// <summary>
        /// Holds the most recently started worker; each threaded call replaces it without waiting
        /// for the previous thread.
        /// </summary>
        private Thread m_thread;
        private IAsyncResult m_result;
        /// <summary>
        /// One-shot callbacks, cleared just before they are invoked. Each fires once, and the
        /// callback itself may register a new one, as LoginManager does when it chains a load from
        /// a save callback.
        /// </summary>
        private EventHandler<EventArgs> m_callBackSaveDone;
        private EventHandler<EventArgs> m_callBackLoadDone;
        /// <summary>
        /// When true, the next threaded load writes the last-session info before it loads.
        /// </summary>
        private bool m_bSaveSession = false;

        public static SaveManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new SaveManager();
                }
                return m_Instance;
            }
        }

        protected SaveManager()
        {
            m_save = new Save();
        }

        public void loadGameDataNotThreaded()
        {
            _loadGameData();
        }

        /// <summary>
        /// Returns at once; the load runs on a new thread. loadComplete is called on that thread,
        /// not the caller's, with null event args.
        /// </summary>
        public void loadGameDataThreaded(EventHandler<EventArgs> loadComplete,bool saveSession)
        {
            m_callBackLoadDone = loadComplete;
            m_bSaveSession = saveSession;
            m_thread = new Thread(new ThreadStart(threadDelegateLoad));
            // Gives the worker the program's default culture instead of the system culture, so
            // culture-dependent formatting or parsing of save data is consistent.
            m_thread.CurrentCulture = Util.Utility.DefaultCulture;
            m_thread.CurrentUICulture = Util.Utility.DefaultCulture;
            m_thread.Start();
        }

        protected void threadDelegateLoad()
        {
            // Writing session info first records the slot chosen in LoginManager before that
            // slot's save is read, which changeSlot relies on.
            if (m_bSaveSession == true)
            {
                this.saveLastUserName();
            }
            
            this.loadGameDataNotThreaded();
            if (m_callBackLoadDone != null)
            {
                // Copying and clearing before the call lets the callback start another threaded
                // operation that sets a fresh callback, without this method erasing it afterwards.
                EventHandler<EventArgs> cb = m_callBackLoadDone;
                m_callBackLoadDone = null;
                cb(this,null);
            }
        }

        protected void _checkStorageDevice()
        {
            // A connected device is kept and no selector is shown. When there is no device or it
            // has been unplugged, the selector is retried up to three times. After three null
            // results m_storageDevice stays null, and callers skip their work.
            int nbTries = 3;
            if (m_storageDevice == null || !m_storageDevice.IsConnected)
            {
                for (int nb = 0; nb < nbTries; nb++)
                {
                    m_storageDevice = _getStorageDevice();
                    if (m_storageDevice != null)
                    {
                        break;
                    }
                }
            }
        }

        public void deleteGameData()
        {
            _checkStorageDevice();
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                // Deletes only the current slot's main save file, because _deleteData builds the
                // path with slot -1; raw files such as LastSession are untouched.
                _deleteData("Blocks That Matter Save", m_storageDevice, "BTMsave");
            }
        }

        public bool isStorageModeExists()
        {
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                return true;
            }

            return false;
        }

        public bool isStorageModeLookLikeHDD()
        {
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                // Any exception from reading TotalSpace makes the method return false.
                try
                {
                    if (m_storageDevice.TotalSpace > Gigabyte)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        public void resetGameData()
        {
            // Skipped entirely while a save holds the lock. Otherwise it resets levels, player
            // variables, rendering parameters and music volume, then writes that default state.
            // _loadGameData also calls it when no save file exists, so a fresh slot gets a default
            // file.
            if (!m_bSavingInProgress)
            {
                LevelDataBase.Instance.reloadLevelUniverse();
                BELLERO.BTM.GameVars.ResetPlayerGameVars();
                org.flixel.FlxG.ResetRenderingParams();
                MusicManager.Instance.defaultVolume();
                // Runs the save body directly on the calling thread, not on a new one; it also
                // fires and clears any pending save callback.
                threadDelegateSave();
            }
        }

        public void saveGameDataThreaded(EventHandler<EventArgs> saveComplete)
        {
            m_callBackSaveDone = saveComplete;
            // Drops any pending load callback, so a load that is still running finishes without
            // notifying anyone.
            m_callBackLoadDone = null;
            m_thread = new Thread(new ThreadStart(threadDelegateSave));
            m_thread.CurrentCulture = Util.Utility.DefaultCulture;
            m_thread.CurrentUICulture = Util.Utility.DefaultCulture;
            m_thread.Start();
        }

        protected void threadDelegateSave()
        {

            // The lock makes concurrent saves run one after another; loads do not take it.
            lock (m_saveLock)
            {
                m_bSavingInProgress = true;
                this._saveGameData();
                m_bSavingInProgress = false;
            }
            // The callback runs after this save, which first waits for any save already running.
            if (m_callBackSaveDone != null)
            {
                EventHandler<EventArgs> cb = m_callBackSaveDone;
                m_callBackSaveDone = null;
                cb(this,null);
            }
        }
        
        protected void _endsThread()
        {
            m_thread.Join();
            m_thread = null;
        }

        protected void _loadGameData()
        {
            
            _checkStorageDevice();
            
            // Three outcomes are possible. A found file is parsed into m_save. A null result leads
            // to resetGameData, because _loadData returns null both for a missing file and for a
            // container that cannot be opened. A null device shows a warning. A device that exists
            // but is disconnected gets neither a reset nor a warning.
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                string strSaveData = _loadData("Blocks That Matter Save", m_storageDevice, "BTMsave", -1);
                if (strSaveData != null)
                {
                    m_save.createFromData(strSaveData);
                }
                else
                {
                    resetGameData();
                }
            }
            else
            {
                if (m_storageDevice == null)
                {
                    _showNoLoadMessageBox();
                }
            }

        }

        /**
         * slot01, slot02, etc...
         * 
         * -1 for current
         */
        public string getSaveContent(int _slotOrNegForCurrentSlot)
        {
            // LoginManager uses this to read other slots: 0 to 3 select a slot by index through
            // getSlotName, and -1 selects the current slot. A null device makes BeginOpenContainer
            // throw inside _getStorageContainer, which returns null, so this also returns null.
            return _loadData("Blocks That Matter Save", m_storageDevice, "BTMsave", _slotOrNegForCurrentSlot);
        }

        public void recoverLastUserName()
        {
            _checkStorageDevice();
            // Reads the LastSession file as is, without a slot directory or extension, and hands
            // its text to LoginManager to restore the slot id, user names and slot names. A
            // missing file leaves LoginManager unchanged.
            string lastUser = this._loadDataRaw("Blocks That Matter Save", m_storageDevice, "LastSession");
            if (lastUser != null)
            {
                BELLERO.Managers.LoginManager.Instance.setLastSessionInfos(lastUser);
            }
        }

        public void checkOldSave()
        {
            this._checkStorageDevice();
            // Moves a save written before slots existed from the container root into Slot01,
            // keeping a .bak copy.
            this._checkOldSaveAndSlot1("Blocks That Matter Save", m_storageDevice);
        }

        public void saveLastUserName()
        {            
            _checkStorageDevice();
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                // The text comes from getLastSessionInfos, as slotId$user@slot#user@slot..., and
                // recoverLastUserName reads it back.
                this._saveDataRaw("Blocks That Matter Save", BELLERO.Managers.LoginManager.Instance.getLastSessionInfos(), m_storageDevice, "LastSession");
            }
        }

        protected void _showNoLoadMessageBox()
        {
            // Spins until no guide is shown, because the guide displays one dialog at a time and
            // BeginShowMessageBox throws while another is visible.
            while (Util.Utility.GuideIsVisible)
            {
            }

            try
            {
                string sMessage = "No storage mode";
                string sCaption = "The game will ask you a storage each time a save or load operation will be needed, until you choose one. Else the game will not save anything";

                String[] buttons = { "Ok" };
                // Shown asynchronously with no callback. The method returns without waiting for
                // Ok, and any exception from the guide is ignored.
                Guide.BeginShowMessageBox(sMessage, sCaption, buttons, 0,
                    MessageBoxIcon.Warning,
                    null,
                    null);
            }
            catch (Exception)
            {
            }
        }

        protected void _showSignInGuide()
        {
            Util.Utility.ShowSignInGuideIfneeded();
        }

        protected void _saveGameData() 
        {
            // While the guide is visible nothing is saved and no retry is scheduled.
            if (!Util.Utility.GuideIsVisible) //here test is not anecdotal because save check needs more time than load check
            {
                this._checkStorageDevice();
                if (m_storageDevice != null && m_storageDevice.IsConnected)
                {
                    // Refreshes m_save from the live level database before serialising, so the
                    // file reflects current progress.
                    m_save.createFromLevelDataBase();
                    string content = m_save.getSaveContent();
                    _saveData("Blocks That Matter Save", content, m_storageDevice, "BTMsave");
                }
            }
        }

        protected StorageDevice _getStorageDevice()
        {
            StorageDevice device = null;
            try
            {
                // Spins until the selector completes. Any exception from showing or ending it
                // leaves device null, which the caller treats as a failed try.
                m_result = StorageDevice.BeginShowSelector(null, null);
                do
                {
                }
                while (!m_result.IsCompleted);
                //While waiting for the selector to return a value
                device = StorageDevice.EndShowSelector(m_result);
            }

            catch (Exception)
            {
            }
            return device;
        }

        protected void _saveData(string _friendlyName, string _saveContent, StorageDevice device, string _saveName)
        {

            StorageContainer container = _getStorageContainer(_friendlyName, device);
            if (container == null) return;

            try
            {
                string saveFileName = this._buildSavefileName(_saveName, container, -1);

                // The new save is first written whole to a temporary file, and the old file is
                // replaced only once that worked, so a full or removed device keeps the old save.
                // Exceptions are swallowed.
                byte[] data = ConvertStringToBytes(_saveContent, false);
                Stream stream = container.CreateFile(saveFileName + ".tmp");
                stream.Write(data, 0, data.Length);
                stream.Close();
                if (container.FileExists(saveFileName))
                    container.DeleteFile(saveFileName);
                stream = container.CreateFile(saveFileName);
                stream.Write(data, 0, data.Length);
                stream.Close();
                // The temporary copy is removed only after the final file has been fully written,
                // so a leftover .tmp means the last save stopped partway.
                container.DeleteFile(saveFileName + ".tmp");
                container.Dispose();
            }
            catch (Exception)
            {
            }
        }

        protected void _saveDataRaw(string _friendlyName, string _saveContent, StorageDevice device, string _saveName)
        {

            StorageContainer container = _getStorageContainer(_friendlyName, device);
            if (container == null) return;

            try
            {

                // Raw files use the name exactly as given: no slot directory and no .sav or .dat
                // extension.
                string saveFileName = _saveName;

                byte[] data = ConvertStringToBytes(_saveContent, false);
                Stream stream = container.CreateFile(saveFileName + ".tmp");
                stream.Write(data, 0, data.Length);
                stream.Close();
                if (container.FileExists(saveFileName))
                    container.DeleteFile(saveFileName);
                stream = container.CreateFile(saveFileName);
                stream.Write(data, 0, data.Length);
                stream.Close();
                container.DeleteFile(saveFileName + ".tmp");
                container.Dispose();
            }
            catch (Exception)
            {
            }
        }

        //_slotOrNegForCurrentSlot [0:3] | -1

        protected string _buildSavefileName(string _loadName, StorageContainer container, int _slotOrNegForCurrentSlot)
        {

            // With both macros on, the current slot named Slot02 and _loadName BTMsave, the result
            // is Slot02/BTMsave.sav.dat. With both off it is BTMsave.sav.
            string saveFileName = _loadName + ".sav";

            if (precompiler.MACRO.USE_LOGIN_AND_SLOT)
            {
                // Slot indexes outside 0 to 3 fall back to the first slot name in getSlotName.
                // Names come from LoginManager's slot table, which session data can rename.
                string slot = _slotOrNegForCurrentSlot < 0 ? Managers.LoginManager.Instance.currentSlotName() : Managers.LoginManager.Instance.getSlotName(_slotOrNegForCurrentSlot);
                // Creates the slot directory on loads and deletes too, so a later write under that
                // path finds the directory in place.
                container.CreateDirectory(slot);
                saveFileName = slot + "/" + saveFileName;

            }

            if (precompiler.MACRO.USE_ENCRYPTED_SAVE)
            {
                saveFileName += ".dat";
            }

            return saveFileName;
        }

        private StorageContainer _getStorageContainer(string _friendlyName, StorageDevice device)
        {

            IAsyncResult container = null;
            try
            {
                container = device.BeginOpenContainer(_friendlyName, null, null);
            }
            catch (Exception)
            {
                return null;
            }
            try
            {
                // Blocks the calling thread until the open completes. Exceptions from waiting are
                // ignored, and EndOpenContainer below still decides success.
                container.AsyncWaitHandle.WaitOne();
            }
            catch (Exception)
            {
            }
            StorageContainer ret = null;
            try
            {
                // A failed open returns null, which every caller treats as nothing to read or
                // write.
                ret = device.EndOpenContainer(container);
            }
            catch (Exception)
            {
                return null;
            }
            if (container != null)
                container.AsyncWaitHandle.Close();
            return ret;
        }

        private string _loadDataRaw(string _friendlyName, StorageDevice device, string _loadName)
        {

            string ret = null;

            StorageContainer container = _getStorageContainer(_friendlyName, device);

            if (container == null) return null;

            string saveFileName = _loadName;

            if (container.FileExists(saveFileName))
            {
                Stream stream = container.OpenFile(saveFileName, FileMode.Open);
                // Reads the whole file in one call into a buffer of the file's length, then
                // decodes it as text.
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();
                ret = ConvertBytesToString(data, false);

            }
            container.Dispose();
            return ret;

        }

        private string _loadData(string _friendlyName, StorageDevice device, string _loadName, int _slotOrNegForCurrentSlot)
        {

            string ret = null;

            StorageContainer container = _getStorageContainer(_friendlyName, device);

            if (container == null) return null;

            string saveFileName = this._buildSavefileName(_loadName, container, _slotOrNegForCurrentSlot);
            if (container.FileExists(saveFileName))
            {
                Stream stream = container.OpenFile(saveFileName, FileMode.Open);
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();
                // Passes the encryption macro as the decrypt flag, matching the .dat suffix that
                // _buildSavefileName adds under the same macro.
                ret = ConvertBytesToString(data, precompiler.MACRO.USE_ENCRYPTED_SAVE);

            }
            container.Dispose();
            return ret;
        }

        protected void _checkOldSaveAndSlot1(string _friendlyName, StorageDevice device)
        {
            StorageContainer container = _getStorageContainer(_friendlyName, device);

            if (container == null)
            {
                return;
            }

            // Root-level save from before slots existed. Its presence triggers the migration, and
            // deleting it at the end keeps the migration from running again.
            string oldSaveName = "BTMsave.sav";
            if (container.FileExists(oldSaveName))
            {
                string backUpOldSaveName = "BTMsave.sav.bak";
                // The target is always Slot01, whatever the slot names in LoginManager currently
                // are.
                string newSaveName = "Slot01/BTMsave.sav";
                
                //store old save - copy BTMSave.sav -> BTMsave.sav.bak
                Stream streamR = container.OpenFile(oldSaveName, FileMode.Open);
                byte[] data = new byte[streamR.Length];
                streamR.Read(data, 0, data.Length);
                streamR.Close();
                // Both the backup and the slot copy are written before the original is deleted.
                Stream streamW = container.CreateFile(backUpOldSaveName);
                if (streamW != null)
                {
                    streamW.Write(data, 0, data.Length);
                    streamW.Close();
                }

                //create slot01
                if (!container.DirectoryExists("Slot01"))
                {
                    container.CreateDirectory("Slot01");
                }

                //import old save in slot01 - replace BTMSave.sav -> Slot01/BTMSave.sav
                Stream streamW2 = container.CreateFile(newSaveName);
                if (streamW2 != null)
                {
                    streamW2.Write(data, 0, data.Length);
                    streamW2.Close();
                }

                //remove old save
                container.DeleteFile(oldSaveName);
            }
           
            container.Dispose();
        }

        protected void _deleteData(string _friendlyName, StorageDevice device, string _loadName)
        {

            StorageContainer container = _getStorageContainer(_friendlyName, device);

            if (container == null) return;

            // Only the current slot's file is removed; the slot directory stays.
            string saveFileName = this._buildSavefileName(_loadName, container, -1);
            if (container.FileExists(saveFileName))
            {
               container.DeleteFile(saveFileName);
            }
            container.Dispose();
        }

        protected static byte[] ConvertStringToBytes(string input, bool encrypt)
        {
            // Encodes with StreamWriter's default UTF-8 encoding without a byte order mark.
            // Disposing the writer also closes the MemoryStream, and ToArray still works on a
            // closed MemoryStream.
            MemoryStream ms = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(ms))
            {
                sw.Write(input);
                sw.Flush();
            }
            return ms.ToArray();
        }

        protected static string ConvertBytesToString(byte[] bytes, bool decrypt)
        {
            string saveData = string.Empty;
            MemoryStream ms = new MemoryStream(bytes);
            ms.Position = 0;
            // StreamReader honours a byte order mark if present and otherwise decodes as UTF-8,
            // matching ConvertStringToBytes.
            using (StreamReader sr = new StreamReader(ms))
            {
                saveData = sr.ReadToEnd();

            }
            return saveData;
        }

        /// <summary>
        /// Writes only when a connected device is available; otherwise the content is dropped
        /// without notice.
        /// </summary>
        public void saveRawFile(string filename, string content)
        {
            _checkStorageDevice();
            
            if (m_storageDevice != null && m_storageDevice.IsConnected)
            {
                this._saveDataRaw("Blocks That Matter Save", content, m_storageDevice, filename);
            }
            
        }

        public string readRawFile(string filename)
        {
            _checkStorageDevice();
            // Returns null when the file is missing or the container cannot be opened, including
            // when no device was found.
            return this._loadDataRaw("Blocks That Matter Save", m_storageDevice, filename);
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; exceptions from DeleteFile are
        /// not caught here.
        /// </summary>
        public bool deleteRawFile(string filename)
        {
            _checkStorageDevice();
            StorageContainer container = _getStorageContainer("Blocks That Matter Save", m_storageDevice);

            if (container == null) return false;

            bool deleted = false;
            if (container.FileExists(filename))
            {
                container.DeleteFile(filename);
                deleted = true;
            }
            container.Dispose();
            return deleted;

        }
        
    }
}
