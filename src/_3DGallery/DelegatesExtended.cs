/*
 * Declares two parameterless delegate types: one returns nothing, one returns a Thumbnail.
 */
namespace _3DGallery
{
    public delegate void dlgNoParam();
    public delegate Thumbnail dlgNoParamRetThumbnail();
}
