namespace MuLauncher.Core.Models
{
    /// <summary>
    /// The content of manifest.json: the manifest and ManifestSecurity's signature over its
    /// compact JSON.
    /// </summary>
    public class SignedUpdateManifest
    {
        public UpdateManifest Manifest { get; set; } = new UpdateManifest();
        public string Signature { get; set; } = "";
        public string Algorithm { get; set; } = "";
    }
}
