using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using FbZipToBluesky.Models;

namespace FbZipToBluesky.Services
{
    /// <summary>
    /// Holds the settings and is serialized itself. Current loads once, on first use of the type.
    /// </summary>
    public class SettingsManager
    {
        private static readonly string SettingsPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "FbZipToBluesky", "settings.json");

        public static SettingsManager Current { get; private set; } = Load();

        // Valores sensibles (en memoria, no se serializan directamente)
        [JsonIgnore]
        public string BlueskyHandle { get; set; } = "";

        [JsonIgnore]
        public string BlueskyAppPassword { get; set; } = "";

        // En disco guardamos versiones cifradas
        public string EncryptedHandle { get; set; } = "";
        public string EncryptedPassword { get; set; } = "";

        public string Language { get; set; } = "en";
        public PostingMode PostingMode { get; set; }
        public AlbumPostingMode DefaultAlbumPostingMode { get; set; }
        public AlbumRootStyle DefaultAlbumRootStyle { get; set; }
        public bool AutoApproveAlbums { get; set; }
        public bool PauseBeforeAlbum { get; set; }
        public bool FallbackMultiImageToThreadOnVideo { get; set; } = true;
        public int MaxUploadsPerSession { get; set; } = 20;
        public bool HasCompletedWizard { get; set; }
        public bool IncludePosts { get; set; } = true;
        public bool IncludePhotos { get; set; } = true;
        public bool IncludeVideos { get; set; } = true;

        public bool LicenseApproved { get; set; }
        /// <summary>SHA256(hex) of the key used for final approval.</summary>
        public string ApprovedKeyHash { get; set; } = "";
        /// <summary>If true, the Bluesky login is saved encrypted (Windows DPAPI).</summary>
        public bool SaveCredentials { get; set; }
        /// <summary>Whether to include location/check-in (places) in uploads when the catalog or rules provide it.</summary>
        public bool IncludePlaces { get; set; }
        /// <summary>Bluesky server address; blank means BlueskyClient's own default.</summary>
        public string BlueskyServiceUrl { get; set; } = "";

        public void Save()
        {
            try
            {
                // SettingsPath always has a directory part, so the null-forgiving operator holds.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);

                // Si el usuario marcó guardar credenciales, guardamos en DPAPI.
                // Si no, vaciamos cifrados para no dejarlos en el JSON.
                if (SaveCredentials)
                {
                    EncryptedHandle = CredentialProtection.Encrypt(BlueskyHandle ?? "");
                    EncryptedPassword = CredentialProtection.Encrypt(BlueskyAppPassword ?? "");
                }
                else
                {
                    EncryptedHandle = "";
                    EncryptedPassword = "";
                }

                var opts = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(this, opts);
                // All exceptions are swallowed, so a failed save leaves no sign beyond the file
                // staying as it was.
                File.WriteAllText(SettingsPath, json);
            }
            catch
            {
                // ignorar errores de IO de momento
            }
        }

        private static SettingsManager Load()
        {
            try
            {
                if (File.Exists(SettingsPath))
                {
                    string json = File.ReadAllText(SettingsPath);
                    var s = JsonSerializer.Deserialize<SettingsManager>(json);
                    if (s != null)
                    {
                        // Si tenemos cifrados, los descifro en memoria.
                        if (!string.IsNullOrEmpty(s.EncryptedHandle) &&
                            !string.IsNullOrEmpty(s.EncryptedPassword))
                        {
                            s.BlueskyHandle = CredentialProtection.Decrypt(s.EncryptedHandle);
                            s.BlueskyAppPassword = CredentialProtection.Decrypt(s.EncryptedPassword);
                        }
                        else
                        {
                            // Migracion: si antes se guardaron en texto plano dentro de la misma key,
                            // mantenemos compatibilidad y reciframos al primer guardado.
                            try
                            {
                                using var doc = JsonDocument.Parse(json);
                                // JsonIgnore stops these properties being read, so older plaintext
                                // fields are read from the raw JSON instead.
                                if (doc.RootElement.TryGetProperty("BlueskyHandle", out var legacyH) &&
                                    doc.RootElement.TryGetProperty("BlueskyAppPassword", out var legacyP))
                                {
                                    string legacyHandle = legacyH.GetString() ?? "";
                                    string legacyPass = legacyP.GetString() ?? "";
                                    if (!string.IsNullOrEmpty(legacyHandle) || !string.IsNullOrEmpty(legacyPass))
                                    {
                                        s.BlueskyHandle = legacyHandle;
                                        s.BlueskyAppPassword = legacyPass;
                                        // The plaintext is re-saved encrypted right away. Save
                                        // runs while Current is still being set up, but it only
                                        // uses this instance.
                                        s.SaveCredentials = true; // mantiene comportamiento previo
                                        s.Save(); // re-escribe en formato seguro
                                    }
                                }
                            }
                            catch
                            {
                                // ignorar migracion fallida
                            }
                        }

                        return s;
                    }
                }
            }
            catch
            {
                // ignorar y usar valores por defecto
            }

            // Any failure, including a decrypt exception, throws away the whole file and falls
            // back to defaults.
            return new SettingsManager();
        }
    }
}
