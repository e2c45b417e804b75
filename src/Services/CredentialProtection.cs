/*
 * Encrypts and decrypts short strings with Windows DPAPI in the current-user scope and stores the
 * ciphertext as Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FbZipToBluesky.Services;

internal static class CredentialProtection
{
    /// <summary>
    /// The same bytes must reach both Protect and Unprotect; changing this string makes values
    /// stored earlier undecryptable, and Decrypt then returns an empty string.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("FbZipToBluesky-Credentials-v1");

    /// <summary>Encrypt a string for safe storage on disk. Uses Windows DPAPI (user-specific).</summary>
    public static string Encrypt(string plainText)
    {
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;
        try
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] encrypted = ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }
        catch
        {
            // Any failure returns an empty string, which callers cannot tell apart from empty
            // input.
            return string.Empty;
        }
    }

    /// <summary>Decrypt a string that was previously encrypted with Encrypt.</summary>
    public static string Decrypt(string encryptedBase64)
    {
        if (string.IsNullOrEmpty(encryptedBase64))
            return string.Empty;
        try
        {
            byte[] encrypted = Convert.FromBase64String(encryptedBase64);
            // Only data protected under the same Windows user account decrypts; otherwise
            // Unprotect throws and the empty string below is returned.
            byte[] decrypted = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }
        catch
        {
            return string.Empty;
        }
    }
}
