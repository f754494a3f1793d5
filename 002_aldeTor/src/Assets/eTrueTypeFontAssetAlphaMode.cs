/*
 * Three TrueType font alpha modes; Keep is 0, the default.
 */
namespace aldeTor.Assets
{
    public enum eTrueTypeFontAssetAlphaMode
    {
        Keep = 0,
        Smooth,
        Step
    }
}
