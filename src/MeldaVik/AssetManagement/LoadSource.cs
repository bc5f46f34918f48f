/*
 * Names where an asset is loaded from: project resources or an asset bundle.
 */
namespace MeldaVik.AssetManagement
{
    public enum LoadSource
    {
        Resource,
        AssetBundle,
    }
}
