using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VectorEditor.Core.Service;
using VectorEditor.Core.Service.EvbevelWebApi;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// The activation window: sends the name and key to the web service. The copy is registered
    /// only when the service's answer carries a signature the licence manager accepts.
    /// </summary>
    public class ActivationKeyWindowViewModel
    {
        public bool RegistrationSuccessful { get; private set; }
        public string NameString { get; private set; } = "";
        public string FormattedKeyString { get; private set; } = "";

        /// <summary>A refused key, or no answer, leaves the copy as it was.</summary>
        public async Task RegisterAsync(string name, string[] keySegments, CancellationToken ct)
        {
            RegistrationSuccessful = false;
            NameString = name ?? "";
            FormattedKeyString = string.Join("-", keySegments.Select(s => (s ?? "").Trim().ToUpperInvariant()));
            try
            {
                var answer = await GlobalServices.WebApi.PostNonEncryptedAsync(ApiEndpoint.Activate,
                    new Dictionary<string, string> { ["name"] = NameString, ["key"] = FormattedKeyString }, ct);
                RegistrationSuccessful = GlobalServices.LicenseManager.TryActivate(NameString, FormattedKeyString, answer);
            }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException || e is OperationCanceledException || e is System.Text.Json.JsonException)
            {
                RegistrationSuccessful = false;
            }
        }
    }
}
