/*
 * Declares a check of whether an image with the given name exists.
 */
namespace CarRadar.Services
{
    public interface IFileService
    {
        bool ImageExsist(string name);
    }
}
