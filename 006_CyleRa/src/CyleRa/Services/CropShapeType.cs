/*
 * Crop shape enum whose only value, Rectangle, is zero.
 */
namespace CyleRa.Services
{
    public enum CropShapeType
    {
        Rectangle = 0,
    }
}
