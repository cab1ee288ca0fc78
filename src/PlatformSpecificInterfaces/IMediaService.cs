/*
 * Platform hook that resizes image bytes to a given width and height.
 */
namespace fenrator.PlatformSpecificInterfaces
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
