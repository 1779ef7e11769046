using System.Text.Json;
using System.Text.Json.Serialization;

namespace MuLauncher.Admin.Services;

/// <summary>
/// Contenido mínimo del JSON de manifiesto del propio Administrador: la versión
/// y la URL de descarga.
/// </summary>
public sealed class AdminUpdateMeta
{
    /// <summary>
    /// Empty defaults keep the properties non-null when the JSON omits a field.
    /// </summary>
    public string Version { get; init; } = "";
    public string Url { get; init; } = "";
}
