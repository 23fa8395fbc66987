/*
 * Checks the inputs in order (empty path, missing file, a file that will not open with the
 * password, a certificate without a private key) and stops at the first failure with a message for
 * the user. Only when every check passes is errorMessage empty and the result true.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Checks that a certificate file for the secure server opens with its password and holds a private key.
/// </summary>
public static class CertificateValidator
{
    public static bool IsCertificateValid(string path, string password, out string errorMessage)
    {
        if (string.IsNullOrEmpty(path))
        {
            errorMessage = "No certificate file was given.";
            return false;
        }
        if (!File.Exists(path))
        {
            errorMessage = "The certificate file was not found: " + path;
            return false;
        }
        try
        {
            // A null password is tried as an empty string. The using block disposes the loaded
            // certificate even when the key check returns early.
            using (var certificate = new X509Certificate2(path, password ?? ""))
            {
                if (!certificate.HasPrivateKey)
                {
                    errorMessage = "The certificate has no private key.";
                    return false;
                }
            }
        }
        catch (CryptographicException e)
        {
            // Only CryptographicException becomes a message. Any other exception from opening the
            // file reaches the caller.
            errorMessage = "The certificate could not be opened: the password is wrong or the file is not a certificate (" + e.Message + ").";
            return false;
        }
        errorMessage = "";
        return true;
    }
}
