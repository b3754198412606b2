/*
 * Request body holding the list of image strings to upload.
 */
namespace Lanvirex.Application;

public class QmInspectDeskUploadImageInput
{
    public List<string> ImageList { get; set; }
}
