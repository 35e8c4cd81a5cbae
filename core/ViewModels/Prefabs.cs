/*
 * Builds the prefab library from the folder tree under LibraryDir: each subfolder is a category,
 * each drawing file in it a prefab. Making, duplicating and dropping prefabs all funnel through
 * AddPrefab. AddPrefab checks the licence limit, writes the object as a one-object drawing under a
 * free name in the user category, and recounts the user's prefabs into the licence limits.
 * Serialize stores the chosen category's name in library.json, and a reload restores it.
 * PrefabViewModel reads its file when constructed, so a bad file fails there, and the reload
 * catches that per file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Serialization;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// The prefab library, kept in the data folder's prefabs folder: one folder per category, one
    /// drawing file (.vex) per prefab. Prefabs the person makes go to the category "My Prefabs";
    /// an unregistered copy may make only a few.
    /// </summary>
    public class PrefabLibraryViewModel : ObservableObject
    {
        public const string UserCategoryName = "My Prefabs";
        private const string StateFileName = "library.json";

        private PrefabCategoryViewModel selectedCategory;
        private bool isReloading;
        private bool isProcessing;
        /// <summary>
        /// Starts at 0 of 1, so the total is never zero before the first reload.
        /// </summary>
        private Tuple<double, double> processingProgress = Tuple.Create(0.0, 1.0);

        public static string LibraryDir => System.IO.Path.Combine(GlobalServices.ApplicationInfo.DataDir, "prefabs");

        public Action<PrefabViewModel> EditPrefabCallback { get; set; }
        public Action<PrefabLibraryViewModel> MakePrefabFromSelectionCallback { get; set; }

        public ObservableCollection<PrefabCategoryViewModel> PrefabsByCategory { get; } = new ObservableCollection<PrefabCategoryViewModel>();

        public PrefabCategoryViewModel SelectedCategory
        {
            get => selectedCategory;
            set => SetAlways(ref selectedCategory, value);
        }

        public bool IsReloading
        {
            get => isReloading;
            private set => Set(ref isReloading, value);
        }

        public bool IsProcessing
        {
            get => isProcessing;
            private set => Set(ref isProcessing, value);
        }

        /// <summary>Files read so far, and of how many.</summary>
        public Tuple<double, double> ProcessingProgress
        {
            get => processingProgress;
            private set => SetAlways(ref processingProgress, value);
        }

        /// <summary>Reads the library folder again, category by category.</summary>
        public void StartReloadInBackground()
        {
            IsReloading = IsProcessing = true;
            // Categories are rebuilt from scratch, and the selected category is chosen again at
            // the end.
            PrefabsByCategory.Clear();
            Directory.CreateDirectory(LibraryDir);
            // Folders and their files are sorted by path, and all files are listed up front so the
            // total is known before progress starts.
            var folders = Directory.GetDirectories(LibraryDir).OrderBy(f => f)
                .Select(f => (folder: f, files: Directory.GetFiles(f, "*" + SupportedFileFormatsHelpers.EvbevelExtension).OrderBy(p => p).ToList())).ToList();
            var files = folders.Sum(f => f.files.Count);
            var done = 0;
            foreach (var (folder, folderFiles) in folders)
            {
                var category = new PrefabCategoryViewModel(this, folder);
                foreach (var file in folderFiles)
                {
                    try
                    {
                        category.Prefabs.Add(new PrefabViewModel(category, file));
                    }
                    catch (Exception e)
                    {
                        // An unreadable file is logged and skipped; its category is still added.
                        Console.Error.WriteLine($"Prefab {file} could not be read: {e.Message}");
                    }
                    // Progress counts every file, read or not, so it ends at total of total, e.g.
                    // 3 of 10 after the third file.
                    ProcessingProgress = Tuple.Create((double)++done, (double)Math.Max(files, 1));
                }
                PrefabsByCategory.Add(category);
            }
            CountUserPrefabs();
            var remembered = ReadState();
            // Picks the category remembered by name, else the first one, else null when the
            // library is empty.
            SelectedCategory = PrefabsByCategory.FirstOrDefault(c => c.CategoryName == remembered) ?? PrefabsByCategory.FirstOrDefault();
            IsReloading = IsProcessing = false;
        }

        private void CountUserPrefabs()
        {
            // Only prefabs in "My Prefabs" count towards the licence limit; other categories never
            // do.
            GlobalServices.LicenseManager.ApplicationLicenseLimits.PrefabCount =
                PrefabsByCategory.Where(c => c.CategoryName == UserCategoryName).Sum(c => c.Prefabs.Count);
        }

        private PrefabCategoryViewModel UserCategory()
        {
            // Creates the user category's folder on the first prefab; the new category is appended
            // at the end of the list rather than in sorted order.
            var category = PrefabsByCategory.FirstOrDefault(c => c.CategoryName == UserCategoryName);
            if (category == null)
            {
                var folder = System.IO.Path.Combine(LibraryDir, UserCategoryName);
                Directory.CreateDirectory(folder);
                category = new PrefabCategoryViewModel(this, folder);
                PrefabsByCategory.Add(category);
            }
            return category;
        }

        public void CreatePrefabFromDrawingSelection() => MakePrefabFromSelectionCallback?.Invoke(this);

        /// <summary>
        /// Saves the object as a new prefab of "My Prefabs"; an unregistered copy past its limit
        /// says so instead.
        /// </summary>
        public PrefabViewModel AddPrefab(DrawableTreeNode obj, string name = "Prefab")
        {
            // Checked before anything is written, so a refused prefab leaves no file behind.
            if (!GlobalServices.LicenseManager.ApplicationLicenseLimits.CanAddPrefab)
            {
                GlobalServices.DialogOpener.ShowWarningDialog($"The trial version allows only {ApplicationLicenseLimits.MaxPrefabs} prefabs of your own.");
                return null;
            }
            var category = UserCategory();
            var drawing = new Drawing.Drawing();
            // The object goes into a fresh drawing's active layer, so the file is an ordinary
            // drawing that ReadFile can load.
            drawing.ActiveLayer.AddChild(obj);
            var path = UniquePath(category.Folder, name);
            File.WriteAllText(path, drawing.ToJson());
            // The new PrefabViewModel reads back the file just written, so its PrefabObj is the
            // loaded copy, not obj itself.
            var prefab = new PrefabViewModel(category, path);
            category.Prefabs.Add(prefab);
            // Recounted after adding, so the licence limits hold the new count.
            CountUserPrefabs();
            SelectedCategory = category;
            category.SelectedPrefab = prefab;
            return prefab;
        }

        private static string UniquePath(string folder, string name)
        {
            var path = System.IO.Path.Combine(folder, name + SupportedFileFormatsHelpers.EvbevelExtension);
            // When "Prefab" with the extension exists, this tries "Prefab 2", then "Prefab 3", and
            // so on until a name is free.
            for (int i = 2; File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(folder, $"{name} {i}{SupportedFileFormatsHelpers.EvbevelExtension}");
            }
            return path;
        }

        public void DeletePrefab(PrefabViewModel prefab)
        {
            // A null prefab, or one whose file is missing or read-only, is left alone.
            if (prefab == null || !prefab.CanEdit)
            {
                return;
            }
            // The file is deleted first; if that throws, the list is left unchanged.
            File.Delete(prefab.Path);
            prefab.Category.Prefabs.Remove(prefab);
            if (prefab.Category.SelectedPrefab == prefab)
            {
                prefab.Category.SelectedPrefab = null;
            }
            CountUserPrefabs();
        }

        public Task DuplicatePrefabAsync(PrefabViewModel prefab)
        {
            if (prefab != null)
            {
                // Cloned so the copy shares no objects with the original. It goes through
                // AddPrefab, so the licence limit applies and the copy lands in "My Prefabs"
                // whatever its source category. The work is synchronous and the task is already
                // complete.
                AddPrefab(prefab.PrefabObj.Clone(), prefab.FilenameWithoutExtension + " copy");
            }
            return Task.CompletedTask;
        }

        /// <summary>Each dropped drawing file becomes a prefab; false when any of them could not.</summary>
        public Task<bool> FileDropAsync(string[] paths)
        {
            bool allImported = true;
            foreach (var path in paths)
            {
                try
                {
                    var drawing = DrawingSerializer.ReadFile(path);
                    var objects = drawing.AllObjects.ToList();
                    // A drawing with no objects adds nothing and counts as a failure.
                    if (objects.Count == 0)
                    {
                        allImported = false;
                        continue;
                    }
                    // AddPrefab returns null at the licence limit, which marks this file as not
                    // imported; each further file shows the warning again.
                    allImported &= AddPrefab(PrefabViewModel.AsOneObject(objects), System.IO.Path.GetFileNameWithoutExtension(path)) != null;
                }
                catch (Exception)
                {
                    // A file that cannot be read marks a failure, and the remaining paths are
                    // still tried.
                    allImported = false;
                }
            }
            return Task.FromResult(allImported);
        }

        /// <summary>Keeps the chosen category for the next time the library opens.</summary>
        public void Serialize()
        {
            Directory.CreateDirectory(LibraryDir);
            // The name is stored as a JSON string, or an empty string when nothing is selected; an
            // empty string matches no category, so the next reload picks the first one.
            File.WriteAllText(System.IO.Path.Combine(LibraryDir, StateFileName), System.Text.Json.JsonSerializer.Serialize(SelectedCategory?.CategoryName ?? ""));
        }

        private static string ReadState()
        {
            var file = System.IO.Path.Combine(LibraryDir, StateFileName);
            try
            {
                // A missing or malformed state file gives null, and the reload then selects the
                // first category.
                return File.Exists(file) ? System.Text.Json.JsonSerializer.Deserialize<string>(File.ReadAllText(file)) : null;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }
    }

    public class PrefabCategoryViewModel : ObservableObject
    {
        private PrefabViewModel selectedPrefab;

        public PrefabCategoryViewModel(PrefabLibraryViewModel library, string folder)
        {
            ParentLibraryViewModel = library;
            Folder = folder;
        }

        public PrefabLibraryViewModel ParentLibraryViewModel { get; }
        public string Folder { get; }
        /// <summary>
        /// The category name is the last segment of the folder path.
        /// </summary>
        public string CategoryName => System.IO.Path.GetFileName(Folder);
        public ObservableCollection<PrefabViewModel> Prefabs { get; } = new ObservableCollection<PrefabViewModel>();

        public PrefabViewModel SelectedPrefab
        {
            get => selectedPrefab;
            set
            {
                SetAlways(ref selectedPrefab, value);
                // Raised as well because CanEditSelectedPrefab depends on the selection.
                RaisePropertyChanged(nameof(CanEditSelectedPrefab));
            }
        }

        /// <summary>
        /// A null selection counts as not editable.
        /// </summary>
        public bool CanEditSelectedPrefab => selectedPrefab?.CanEdit == true;
    }

    /// <summary>A prefab: the objects of one drawing file, as one object.</summary>
    public class PrefabViewModel
    {
        public PrefabViewModel(PrefabCategoryViewModel category, string path)
        {
            Category = category;
            Path = path;
            // Reading happens in the constructor, so a missing or unreadable file throws to
            // whoever creates the prefab.
            PrefabObj = AsOneObject(DrawingSerializer.ReadFile(path).AllObjects.ToList());
        }

        /// <summary>The one object, or a group of them when there are several.</summary>
        internal static DrawableTreeNode AsOneObject(List<DrawableTreeNode> objects) => objects.Count == 1 ? objects[0] : new DrawableGroup { Children = objects };

        public PrefabCategoryViewModel Category { get; }
        public string Path { get; private set; }
        public DrawableTreeNode PrefabObj { get; }

        /// <summary>The person may change prefabs whose file they may write.</summary>
        public bool CanEdit => File.Exists(Path) && !new FileInfo(Path).IsReadOnly;

        /// <summary>Setting it renames the file, unless the name is empty or taken.</summary>
        public string FilenameWithoutExtension
        {
            get => System.IO.Path.GetFileNameWithoutExtension(Path);
            set
            {
                // Blank names, names with characters invalid in a file name, and prefabs that
                // cannot be edited are ignored.
                if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || !CanEdit)
                {
                    return;
                }
                // The folder and extension stay the same; only the base name changes.
                var newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), value + System.IO.Path.GetExtension(Path));
                // An unchanged name, or one whose target file already exists, leaves the file
                // alone. If File.Move throws, Path keeps its old value.
                if (newPath != Path && !File.Exists(newPath))
                {
                    File.Move(Path, newPath);
                    Path = newPath;
                }
            }
        }
    }
}
