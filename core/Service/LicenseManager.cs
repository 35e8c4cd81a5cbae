using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using SkiaSharp;

namespace VectorEditor.Core.Service
{
    /// <summary>
    /// The copy's registration state. It becomes registered only through a successful activation
    /// answer from the web service; until then the trial limits apply.
    /// </summary>
    public class LicenseManager
    {
        public bool IsRegistered { get; private set; }
        public string RegistrationName { get; private set; }
        public ApplicationLicenseLimits ApplicationLicenseLimits { get; }

        /// <summary>
        /// The product's public key, which an activation answer must be signed for. It is not
        /// part of this repository, so no answer verifies here and every copy stays unregistered.
        /// </summary>
        private const string ActivationPublicKeyXml = null;

        public LicenseManager()
        {
            ApplicationLicenseLimits = new ApplicationLicenseLimits(this);
        }

        /// <summary>The verified activation answer, kept in the data folder for later starts.</summary>
        public const string ActivationFileName = "activation.json";

        private static string ActivationFilePath => Path.Combine(GlobalServices.ApplicationInfo.DataDir, ActivationFileName);

        /// <summary>
        /// Registers the copy when the web service's answer carries a valid signature of the name
        /// and key, and keeps the answer for later starts; false otherwise.
        /// </summary>
        public bool TryActivate(string name, string key, Dictionary<string, string> answer)
        {
            if (!Register(name, key, answer))
            {
                return false;
            }
            File.WriteAllText(ActivationFilePath, JsonSerializer.Serialize(new Dictionary<string, string>(answer) { ["name"] = name, ["key"] = key }));
            return true;
        }

        /// <summary>Registers the copy again from the kept activation answer, when it still verifies.</summary>
        public void LoadActivation()
        {
            try
            {
                var kept = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ActivationFilePath));
                if (kept != null && kept.TryGetValue("name", out var name) && kept.TryGetValue("key", out var key))
                {
                    Register(name, key, kept);
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
            }
        }

        /// <summary>Registers the copy when the answer carries a valid signature of the name and key.</summary>
        private bool Register(string name, string key, Dictionary<string, string> answer)
        {
            if (ActivationPublicKeyXml == null || answer == null || !answer.TryGetValue("signature", out var signature))
            {
                return false;
            }
            if (!GlobalServices.Crypto.VerifySignature(Encoding.UTF8.GetBytes(name + "|" + key), Convert.FromBase64String(signature), ActivationPublicKeyXml))
            {
                return false;
            }
            IsRegistered = true;
            RegistrationName = name;
            return true;
        }
    }

    /// <summary>
    /// Limits of an unregistered copy: objects per drawing and prefabs in the library.
    /// </summary>
    public class ApplicationLicenseLimits
    {
        public const int MaxObjectsPerDrawing = 50;
        public const int MaxPrefabs = 10;

        private readonly LicenseManager licenseManager;

        public ApplicationLicenseLimits(LicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
        }

        public ApplicationLicenseLimitsViewModel ViewModel { get; } = new ApplicationLicenseLimitsViewModel();

        /// <summary>
        /// Counts the prefabs the copy has made and refreshes the remaining count.
        /// </summary>
        public int PrefabCount
        {
            get => ViewModel.PrefabCount;
            set => ViewModel.PrefabCount = value;
        }

        public bool CanAddObjects(int currentCount, int adding) => licenseManager.IsRegistered || currentCount + adding <= MaxObjectsPerDrawing;

        public bool CanAddPrefab => licenseManager.IsRegistered || ViewModel.NumberPrefabsRemaining > 0;

        public void TouchPrefabCount() => ViewModel.Touch();
    }

    public class ApplicationLicenseLimitsViewModel : ObservableObject
    {
        private int prefabCount;

        internal int PrefabCount
        {
            get => prefabCount;
            set
            {
                prefabCount = value;
                Touch();
            }
        }

        public int NumberPrefabsRemaining => System.Math.Max(0, ApplicationLicenseLimits.MaxPrefabs - prefabCount);

        public SKColor PrefabsRemainingDisplayColor => RemainingColor(NumberPrefabsRemaining, ApplicationLicenseLimits.MaxPrefabs);

        internal void Touch()
        {
            RaisePropertyChanged(nameof(NumberPrefabsRemaining));
            RaisePropertyChanged(nameof(PrefabsRemainingDisplayColor));
        }

        /// <summary>
        /// Green while more than half remains, amber down to a fifth, red below.
        /// </summary>
        internal static SKColor RemainingColor(int remaining, int max)
        {
            if (remaining * 2 > max)
            {
                return new SKColor(0xC8, 0xE6, 0xC9);
            }
            return remaining * 5 > max ? new SKColor(0xFF, 0xE0, 0xB2) : new SKColor(0xFF, 0xCD, 0xD2);
        }
    }
}
