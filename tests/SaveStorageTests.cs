using System;
using System.IO;
using System.Linq;
using BELLERO.Managers.BTM;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The game's SaveManager writing and reading slot saves through the storage stand-in, whose
    /// root points at a temp folder.
    /// </summary>
    [Collection("Game")]
    public class SaveStorageTests : IDisposable
    {
        /// <summary>
        /// A SaveManager of its own (not the singleton) that lets the test select the device and
        /// call the save routine with which the game writes the current slot.
        /// </summary>
        class SlotSaveManager : SaveManager
        {
            public void selectDevice()
            {
                _checkStorageDevice();
            }

            public void saveCurrentSlot(string _containerName, string _content)
            {
                _saveData(_containerName, _content, _getStorageDevice(), "BTMsave");
            }
        }

        const string SaveXml = "<Save saveVersion=\"1\"><Player /><LevelsGroups><LevelsGroup id=\"Main\" /></LevelsGroups></Save>";

        readonly string m_root = Path.Combine(Path.GetTempPath(), "bellero-storage-" + Guid.NewGuid().ToString("N"));
        readonly string m_gameRoot = StorageDevice.RootPath;

        public SaveStorageTests()
        {
            StorageDevice.RootPath = m_root;
        }

        public void Dispose()
        {
            StorageDevice.RootPath = m_gameRoot;
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
        }

        /// <summary>
        /// Runs the launcher's first storage step, which opens the save container (a folder under
        /// the root), and returns the container's name as the game gave it.
        /// </summary>
        string openContainer(SlotSaveManager _manager)
        {
            _manager.checkOldSave();
            return Path.GetFileName(Directory.GetDirectories(m_root).Single());
        }

        [Fact]
        public void SaveWrittenForASlotIsReadBack()
        {
            SlotSaveManager writer = new SlotSaveManager();
            string container = openContainer(writer);
            Assert.Null(writer.getSaveContent(-1));

            writer.saveCurrentSlot(container, SaveXml);

            Assert.Equal(SaveXml, writer.getSaveContent(-1));
            Assert.Equal(SaveXml, File.ReadAllText(Directory.GetFiles(Path.Combine(m_root, container), "*", SearchOption.AllDirectories).Single()));

            // A new manager, as on the next start, finds it in exactly one of the four slots.
            SlotSaveManager reader = new SlotSaveManager();
            reader.selectDevice();
            Assert.Equal(SaveXml, reader.getSaveContent(-1));
            Assert.Equal(1, Enumerable.Range(0, 4).Count(slot => reader.getSaveContent(slot) == SaveXml));
            Assert.Equal(3, Enumerable.Range(0, 4).Count(slot => reader.getSaveContent(slot) == null));
        }

        [Fact]
        public void SlotWithNoFileYetAnswersNull()
        {
            SlotSaveManager manager = new SlotSaveManager();
            manager.selectDevice();
            Assert.True(manager.isStorageModeExists());

            // A missing file reads as null (_loadGameData then resets progress, LoginManager counts
            // the slot as 0% complete), and reading it writes no file.
            for (int slot = 0; slot < 4; slot++)
            {
                Assert.Null(manager.getSaveContent(slot));
            }
            Assert.Empty(Directory.GetFiles(m_root, "*", SearchOption.AllDirectories));
        }
    }
}
